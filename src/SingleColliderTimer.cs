/*
 * Times one lap through a trigger volume. The first accepted entry of the target object starts a
 * stopwatch and replay recording. A later entry stops both, halts the vehicle and shows the finish
 * panel, but only after the must-target trigger reports it was passed. roadCount holds the phase:
 * 1 means waiting to start and 0 means started, and ResetTimer and initTimer return it to 1.
 * Update advances the elapsed time and redraws the text while running. A cooldown keeps repeated
 * Enter and Stay callbacks from acting more than once per interval.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;

public class SingleColliderTimer : MonoBehaviour
{
    [Header("UI References")]
    public TextMeshProUGUI timerText;

    [Header("Target Settings")]
    public GameObject targetObject;
    public GameObject MustTargetObject;
    public GameObject VehicleObject;

    [Header("Timer Settings")]
    public float cooldownBetweenPasses = 1f;

    public GameObject FinishPanel;

    [Header("Replay")]
    public GameObject replay; // Replay 오브젝트 직접 연결
    [Header("Count")]
    [SerializeField] private int roadCount = 1;
    // 타이머 상태
    private bool isTimerRunning = false;
    // 스톱워치 프로그램 개념
    private float elapsedTime = 0f;
    /// <summary>
    /// Holds the Time.time of the last accepted contact. Because it starts at 0, a contact within
    /// the first cooldownBetweenPasses seconds of play is ignored.
    /// </summary>
    private float lastPassTime = 0f;

    // Replay 컴포넌트 참조
    private ReplayMaker replayMaker;
    private MustTargetTrigger mustTargetTrigger;

    void Awake()
    {
        FinishPanel.SetActive(false);
        ResetTimer();
        if (timerText != null)
        {
            timerText.gameObject.SetActive(true);
            timerText.text = "00:00.00";
        }
    }

    void Start()
    {
        // 필수 컴포넌트 체크
        if (timerText == null)
        {
            Debug.LogWarning("Timer Text가 설정되지 않았습니다!");     // 에러 내지 않고 안내
        }

        if (targetObject == null)
        {
            Debug.LogWarning("타겟 오브젝트가 설정되지 않았습니다!");  // 에러 내지 않고 안내
        }

        // Collider 체크 및 설정
        if (GetComponent<Collider>() == null)
        {
            Debug.LogError("SingleColliderTimer에 Collider가 필요합니다!");
        }
        else if (!GetComponent<Collider>().isTrigger)
        {
            // The collider is forced to be a trigger so that OnTriggerEnter and OnTriggerStay are
            // called.
            GetComponent<Collider>().isTrigger = true;
            Debug.Log("Collider를 Trigger로 자동 설정했습니다.");
        }

        // Replay GameObject 체크
        if (replay == null)
        {
            Debug.LogWarning("Replay GameObject가 설정되지 않았습니다!");
        }
        else if (replay.GetComponent<ReplayMaker>() == null)
        {
            Debug.LogError("Replay GameObject에 ReplayMaker가 필요합니다!");
        }

        // Replay GameObject에서 ReplayMaker 컴포넌트 가져오기
        if (replay != null)
        {
            replayMaker = replay.GetComponent<ReplayMaker>();
        }

        if (MustTargetObject == null)
        {
            Debug.LogWarning("MustTargetObject가 설정되지 않았습니다!");
        }
        else if (MustTargetObject.GetComponent<MustTargetTrigger>() == null)
        {
            Debug.LogError("MustTargetObject에 MustTargetTrigger가 필요합니다!");
        }

        if (MustTargetObject != null)
        {
            mustTargetTrigger = MustTargetObject.GetComponent<MustTargetTrigger>();
        }
    }

    void Update()
    {
        if (isTimerRunning)
        {
            elapsedTime += Time.deltaTime;
            UpdateTimerDisplay();
        }
    }
    public void initTimer()
    {
        // 타이머 초기화
        isTimerRunning = false;
        elapsedTime = 0f;
        lastPassTime = 0f;

        // 카운트 초기화
        roadCount = 1;

        // 진행 중인 랩 녹화는 저장하지 않고 종료
        if (replayMaker != null)
        {
            replayMaker.isRecording = false;
        }

        ResetTimer();

        timerText.gameObject.SetActive(true);
        timerText.text = "00:00.00";
        FinishPanel.SetActive(false);
    }

    void UpdateTimerDisplay()
    {
        if (timerText != null)
        {
            // Minutes is the 0 to 59 component and Milliseconds / 10 gives hundredths, so hours
            // are dropped; for example, 75.456 s shows 01:15.45.
            TimeSpan timeSpan = TimeSpan.FromSeconds(elapsedTime);
            // 포맷: MM:SS.MS (분:초.밀리초)
            timerText.text = string.Format("{0:00}:{1:00}.{2:00}",
                timeSpan.Minutes, timeSpan.Seconds, timeSpan.Milliseconds / 10);
        }
    }

    void OnTriggerEnter(Collider other)
    {
        HandleCollision(other);
    }

    void OnTriggerStay(Collider other)
    {
        // Stay repeats while the target remains inside, so a vehicle parked in the volume still
        // starts or finishes once the cooldown has passed.
        HandleCollision(other);
    }

    void HandleCollision(Collider other)
    {
        if (targetObject != null && other.gameObject == targetObject)
        {
            // 쿨다운 체크
            if (Time.time - lastPassTime < cooldownBetweenPasses)
                return;

            // The cooldown restarts even when neither branch below acts, such as a finish attempt
            // made before the must target is passed.
            lastPassTime = Time.time;

            // Phase 1 starts the lap and moves to phase 0. Finishing needs phase 0, a running
            // timer and a passed must target. After it, roadCount stays 0 with the timer stopped,
            // so later contacts do nothing until a reset.
            if (roadCount == 1)
            {
                StartTimer();
                roadCount--;
                Debug.Log("타이머 시작됨!");
            }
            else if (roadCount == 0 && isTimerRunning && mustTargetTrigger.IsTargetPassed())
            {
                StopTimer();
                VehicleObject.GetComponent<VehicleController>().vehicleMove = false;
                FinishPanel.SetActive(true);
                Debug.Log("타이머 정지됨! 최종 시간: " + elapsedTime.ToString("F2") + "초");
            }
        }
    }

    void StartTimer()
    {
        isTimerRunning = true;
        // Elapsed time restarts from the accepted start contact.
        elapsedTime = 0f;

        // 랩 녹화 시작
        if (replayMaker != null)
        {
            replayMaker.StartRecording();
        }

        if (timerText != null)
        {
            timerText.gameObject.SetActive(true);
        }
    }

    void StopTimer()
    {
        isTimerRunning = false;

        // 랩 녹화 종료 (리플레이 파일 저장)
        if (replayMaker != null)
        {
            replayMaker.StopRecording();
        }
    }

    public void ResetTimer()
    {
        isTimerRunning = false;
        elapsedTime = 0f;
        roadCount = 1;
        UpdateTimerDisplay();
    }
}
