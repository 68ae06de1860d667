/*
 * Cycles a traffic light through its lights, green -> yellow -> red -> green, each shown for its
 * lightDuration (index 0 red, 1 yellow, 2 green). Only the current light's object is active.
 * SetManualLight shows one light and stops the cycle, as the replay does; initLights restores the
 * durations the light had at Awake, shows red and starts the cycle again.
 */
using UnityEngine;

public class TrafficLight : MonoBehaviour
{
    [Header("신호등 설정")]
    [SerializeField] private GameObject[] lights;                 // 0: 빨간불, 1: 노란불, 2: 초록불
    public float[] lightDuration = new float[] { 5f, 2f, 5f };    // 신호별 지속 시간(초)

    private float[] initialDurations;
    private int currentLightIndex = 0;
    private float timer = 0f;
    private bool isManual = false;

    void Awake()
    {
        // 처음 지속 시간 저장
        initialDurations = (float[])lightDuration.Clone();
        initLights();
    }

    void Update()
    {
        // 수동 모드(리플레이)에서는 자동 순환하지 않음
        if (isManual) return;

        timer += Time.deltaTime;
        if (timer >= lightDuration[currentLightIndex])
        {
            // 초록 -> 노랑 -> 빨강 -> 초록
            ShowLight((currentLightIndex + lightDuration.Length - 1) % lightDuration.Length);
        }
    }

    private void ShowLight(int index)
    {
        currentLightIndex = index;
        timer = 0f;
        for (int i = 0; i < lights.Length; i++)
        {
            if (lights[i] != null)
            {
                lights[i].SetActive(i == index);
            }
        }
    }

    public int GetCurrentLightIndex()
    {
        return currentLightIndex;
    }

    // 지정한 신호를 표시하고 자동 순환을 멈춤
    public void SetManualLight(int index)
    {
        isManual = true;
        ShowLight(index);
    }

    // 처음 지속 시간으로 되돌리고 빨간불부터 다시 순환
    public void initLights()
    {
        lightDuration = (float[])initialDurations.Clone();
        isManual = false;
        ShowLight(0);
    }
}
