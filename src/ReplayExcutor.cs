/*
 * Plays back a recorded replay file after the replay key is pressed and the popup is confirmed.
 * LoadReplayData reads the file from Application.dataPath, decodes it from Base64, decrypts it
 * with AES using a key built the same way as ReplayMaker's, and parses the JSON into a ReplayFile.
 * StartReplay applies the first frame and records the start time. Each Update then advances
 * currentFrameIndex by elapsed time and interpolates between the two frames that bracket that
 * time. Once elapsed time reaches recordingDuration, StopReplay asks the ObjectResetManager on the
 * object named Initialized to reset all objects.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

using static ReplayStructure;

public class ReplayExcutor : MonoBehaviour
{
    [Header("리플레이 설정")]
    [SerializeField] private string replayFileName = "replay.rpl";
    [SerializeField] private string encryptionKey = "REPLAY_ENCRYPTION_KEY";
    [SerializeField] private KeyCode replayKey = KeyCode.R; // 리플레이를 실행하는 키
    
    [Header("UI 설정")]
    [SerializeField] private GameObject popupPanel;
    [SerializeField] private Button yesButton;
    [SerializeField] private Button noButton;
    [SerializeField] private TextMeshProUGUI popupText;
    
    private ReplayFile loadedReplay;
    /// <summary>
    /// Blocks the popup from opening again during playback and drives per-frame updates in Update.
    /// </summary>
    private bool isReplaying = false;
    /// <summary>
    /// Only moves forward during playback, and StartReplay resets it to 0.
    /// </summary>
    private int currentFrameIndex = 0;
    private float replayStartTime;
    
    private void Start()
    {
        // 팝업 및 버튼 초기화
        if (popupPanel != null)
        {
            popupPanel.SetActive(false);
            
            if (yesButton != null)
            {
                // Listeners are added once here, so each click runs its handler once.
                yesButton.onClick.AddListener(OnYesButtonClicked);
            }
            
            if (noButton != null)
            {
                noButton.onClick.AddListener(OnNoButtonClicked);
            }
            
            if (popupText != null)
            {
                popupText.text = "Do you want to watch the replay?";
            }
        }
        else
        {
            Debug.LogWarning("팝업 패널이 설정되지 않았습니다. Inspector에서 설정해주세요.");
        }
    }
    
    private void Update()
    {
        // 리플레이 실행 키 입력 감지
        if (Input.GetKeyDown(replayKey) && !isReplaying && popupPanel != null)
        {
            ShowReplayPopup();
        }
        
        // 리플레이 중이면 현재 프레임에 맞게 게임 상태 업데이트
        if (isReplaying && loadedReplay != null)
        {
            UpdateReplayFrame();
        }
    }
    
    private void UpdateReplayFrame()
    {
        if (loadedReplay == null || loadedReplay.gameStateFrames.Length == 0)
        {
            StopReplay();
            return;
        }
        
        // 리플레이 시작 후 경과 시간 계산
        float elapsedTime = Time.time - replayStartTime;
        // 리플레이 총 시간 확인
        if (elapsedTime >= loadedReplay.recordingDuration)
        {
            Debug.Log("Replay completed");
            StopReplay();
            return;
        }
        // 경과 시간에 도달한 프레임까지 인덱스 진행
        while (currentFrameIndex < loadedReplay.gameStateFrames.Length - 1 &&
               loadedReplay.gameStateFrames[currentFrameIndex + 1].timestamp <= elapsedTime)
        {
            currentFrameIndex++;
        }
        ReplayStructure.GameStateFrame currentFrame = loadedReplay.gameStateFrames[currentFrameIndex];
        ReplayStructure.GameStateFrame nextFrame = currentFrame;
        if (currentFrameIndex < loadedReplay.gameStateFrames.Length - 1)
        {
            nextFrame = loadedReplay.gameStateFrames[currentFrameIndex + 1];
        }
        // 보간 계수 계산
        float lerpFactor = 0f;
        // 다음 프레임이 있다면 녹화된 타임스탬프로 보간 계산
        if (currentFrameIndex < loadedReplay.gameStateFrames.Length - 1)
        {
            float frameDuration = nextFrame.timestamp - currentFrame.timestamp;
            if (frameDuration > 0f)
            {
                lerpFactor = (elapsedTime - currentFrame.timestamp) / frameDuration;
                // 0~1 범위로 값 제한
                lerpFactor = Mathf.Clamp01(lerpFactor);
            }
        }
        // 보간된 상태로 게임 오브젝트 업데이트
        ApplyGameStateToObjects(currentFrame, nextFrame, lerpFactor);
    }
    
    // 오브젝트 이름으로 실제 게임 오브젝트 찾기
    private GameObject FindObjectByName(string objectName)
    {
        // GameObject.Find only returns active objects. With duplicate names it returns one of
        // them.
        return GameObject.Find(objectName);
    }
    
    // 특정 프레임에서 오브젝트 상태 찾기
    private ReplayStructure.ObjectState FindObjectStateInFrame(ReplayStructure.GameStateFrame frame, string objectName)
    {
        if (frame.objectStates == null)
        {
            // A default ObjectState has a null objectName, and callers read that as "not present
            // in this frame".
            return new ReplayStructure.ObjectState();
        }
        
        foreach (var state in frame.objectStates)
        {
            if (state.objectName == objectName)
            {
                return state;
            }
        }
        
        return new ReplayStructure.ObjectState();
    }
    
    // 게임 오브젝트에 상태 적용
    private void ApplyGameStateToObjects(ReplayStructure.GameStateFrame frame, float t = 0f)
    {
        if (frame.objectStates == null)
        {
            return;
        }
        
        foreach (var state in frame.objectStates)
        {
            GameObject obj = FindObjectByName(state.objectName);
            if (obj == null) continue;
            
            // 신호등인 경우 상태 설정
            TrafficLight trafficLight = obj.GetComponent<TrafficLight>();
            if (trafficLight != null)
            {
                trafficLight.SetManualLight(state.trafficLightIndex);
            }
            
            // 위치 및 회전 설정
            obj.transform.position = state.position;
            obj.transform.rotation = state.rotation;
        }
    }
    
    // 보간을 적용한 게임 오브젝트 상태 설정
    private void ApplyGameStateToObjects(ReplayStructure.GameStateFrame currentFrame, ReplayStructure.GameStateFrame nextFrame, float t)
    {
        if (currentFrame.objectStates == null)
        {
            return;
        }
        
        foreach (var currentState in currentFrame.objectStates)
        {
            // 다음 프레임에서 해당 오브젝트 상태 찾기
            ReplayStructure.ObjectState nextState = FindObjectStateInFrame(nextFrame, currentState.objectName);
            
            GameObject obj = FindObjectByName(currentState.objectName);
            if (obj == null) continue;
            
            // 신호등은 보간하지 않고 현재 프레임의 상태 사용
            TrafficLight trafficLight = obj.GetComponent<TrafficLight>();
            // Traffic lights take the current frame's light index and are never moved during
            // interpolation.
            if (trafficLight != null)
            {
                trafficLight.SetManualLight(currentState.trafficLightIndex);
                continue;
            }
            
            // 위치와 회전 보간
            if (nextState.objectName != null)
            {
                obj.transform.position = Vector3.Lerp(currentState.position, nextState.position, t);
                obj.transform.rotation = Quaternion.Slerp(currentState.rotation, nextState.rotation, t);
            }
            else
            {
                obj.transform.position = currentState.position;
                obj.transform.rotation = currentState.rotation;
            }
        }
    }
    
    private void ShowReplayPopup()
    {
        popupPanel.SetActive(true);
    }
    
    private void OnYesButtonClicked()
    {
        popupPanel.SetActive(false);
        StartReplay();
    }
    
    private void OnNoButtonClicked()
    {
        popupPanel.SetActive(false);
    }
    
    private void StartReplay()
    {
        if (!LoadReplayData())
        {
            return;
        }
        
        // 첫 프레임 적용
        if (loadedReplay != null && loadedReplay.gameStateFrames.Length > 0)
        {
            // Calls the one-frame overload, because only one argument is passed.
            ApplyGameStateToObjects(loadedReplay.gameStateFrames[0]);
        }
        
        // 리플레이 시작
        isReplaying = true;
        // The index and start time are reset together, so the first UpdateReplayFrame begins at
        // frame 0 with an elapsed time near zero.
        currentFrameIndex = 0;
        replayStartTime = Time.time;
    }
    
    private void StopReplay()
    {
        // Guards against a second reset when both the empty-frame and completion paths call this.
        if (!isReplaying) return;
        
        isReplaying = false;

        // Depends on an active object named Initialized that carries an ObjectResetManager.
        ObjectResetManager manager = FindObjectByName("Initialized").GetComponent<ObjectResetManager>();
        manager.ResetAllObjects();
    }
    
    private bool LoadReplayData()
    {
        try
        {
            string filePath = Path.Combine(Application.dataPath, replayFileName);
            
            if (!File.Exists(filePath))
            {
                Debug.LogError("Replay file not found at: " + filePath);
                return false;
            }

            string encryptedReplayData = File.ReadAllText(filePath);
            string replayData = DecryptString(encryptedReplayData, encryptionKey);

            // JsonUtility fills the public fields of the serializable ReplayFile, including the
            // nested frame and state arrays.
            loadedReplay = JsonUtility.FromJson<ReplayFile>(replayData);
            if (loadedReplay == null || loadedReplay.gameStateFrames == null || loadedReplay.gameStateFrames.Length == 0)
            {
                return false;
            }

            return true;
        }
        catch (Exception e)
        {
            Debug.LogError("Error loading replay data: " + e.Message);
            return false;
        }
    }

    // AES에서 사용할 32바이트 키 생성
    private string GenerateKey(string input, int length)
    {
        StringBuilder keyBuilder = new StringBuilder();
        while (keyBuilder.Length < length)
        {
            keyBuilder.Append(input);
        }
        return keyBuilder.ToString().Substring(0, length);
    }
    private string DecryptString(string cipherText, string key)
    {
        // A fixed 16-byte IV, the same one ReplayMaker encrypts with, so decryption needs only the
        // key.
        byte[] iv = new byte[16];
        byte[] cipherBytes = Convert.FromBase64String(cipherText);

        using (Aes aes = Aes.Create())
        {
            // A 32-character key of single-byte characters gives 32 bytes, which is an AES-256
            // key. Multi-byte characters give a different byte count, which Aes rejects.
            aes.Key = Encoding.UTF8.GetBytes(GenerateKey(key, 32));
            aes.IV = iv;

            // 복호화 객체
            ICryptoTransform decryptor = aes.CreateDecryptor(aes.Key, aes.IV);

            using (MemoryStream ms = new MemoryStream(cipherBytes))
            using (CryptoStream cs = new CryptoStream(ms, decryptor, CryptoStreamMode.Read))
            using (StreamReader sr = new StreamReader(cs))
            {
                // Reading to the end also removes the padding. A wrong key usually throws here,
                // and LoadReplayData catches it.
                return sr.ReadToEnd();
            }
        }
    }
}
