/*
 * Records the pose of every object listed by AllObjectList, plus the light index of traffic
 * lights, as timestamped frames at a fixed rate. StartRecording clears the buffer and sets the
 * clock, Update samples a frame whenever the interval has passed, and StopRecording writes the
 * file. SaveReplayData wraps the frames in a ReplayFile, serializes it to JSON, encrypts it with
 * AES and saves it as Base64 text for ReplayExcutor to read back.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography;

using static ReplayStructure;

public class ReplayMaker : MonoBehaviour
{
    [Header("리플레이 설정")]
    [SerializeField] private string saveFileName = "replay.rpl";
    /// <summary>
    /// Frames per second. At 10, a frame is taken once at least 0.1 seconds have passed since the
    /// previous one.
    /// </summary>
    [SerializeField] private float recordingRate = 10f;
    [SerializeField] private string encryptionKey = "REPLAY_ENCRYPTION_KEY";
    
    private List<ReplayStructure.GameStateFrame> replayData = new List<ReplayStructure.GameStateFrame>();
    private GameObject[] objectsToRecord; // 녹화 대상 오브젝트, Start에서 AllObjectList로부터 가져옴
    public bool isRecording = false;
    private float recordingStartTime;
    private float lastRecordTime;

    private void Start()
    {
        // Relies on an active object named Initialized with an AllObjectList component. The object
        // list is taken once here and never refreshed.
        objectsToRecord = GameObject.Find("Initialized").GetComponent<AllObjectList>().GetAllObjects();
    }
    
    private void Update()
    {
        // 녹화 중일 때 지정된 간격으로 게임 상태 저장
        if (isRecording && Time.time - lastRecordTime >= 1f / recordingRate)
        {
            RecordGameState();
            lastRecordTime = Time.time;
        }
    }
    
    public void StartRecording()
    {
        if (isRecording) return;
        
        // 기존 녹화 데이터 초기화
        replayData.Clear();
        
        isRecording = true;
        recordingStartTime = Time.time;
        // Setting this to the start time puts the first frame one interval after the start, not at
        // time zero.
        lastRecordTime = recordingStartTime;
    }
    
    public void StopRecording()
    {
        if (!isRecording) return;
        
        isRecording = false;
        SaveReplayData();
    }
    
    private void RecordGameState()
    {
        // 현재 프레임의 상태 기록
        List<ReplayStructure.ObjectState> objectStates = new List<ReplayStructure.ObjectState>();
        
        // 녹화 대상 오브젝트 상태 저장
        foreach (GameObject obj in objectsToRecord)
        {
            ReplayStructure.ObjectState objState = new ReplayStructure.ObjectState
            {
                objectName = obj.name,
                position = obj.transform.position,
                rotation = obj.transform.rotation
            };
            
            // 오브젝트별 추가 상태 정보 저장 (예: 신호등 상태)
            TrafficLight trafficLight = obj.GetComponent<TrafficLight>();
            if (trafficLight != null)
            {
                // Objects without a TrafficLight keep the default index of 0.
                objState.trafficLightIndex = trafficLight.GetCurrentLightIndex();
            }
            
            objectStates.Add(objState);
        }
        
        // 현재 프레임 상태 생성
        ReplayStructure.GameStateFrame frame = new ReplayStructure.GameStateFrame
        {
            timestamp = Time.time - recordingStartTime,
            objectStates = objectStates.ToArray()
        };
        
        replayData.Add(frame);
    }
    
    private void SaveReplayData()
    {
        // With no frames, no file is written, so any earlier replay file stays in place.
        if (replayData.Count == 0)
        {
            return;
        }
        
        string filePath = Path.Combine(Application.dataPath, saveFileName);
        
        // JSON으로 직렬화
        ReplayStructure.ReplayFile replayFile = new ReplayStructure.ReplayFile
        {
            version = 1,
            recordingDuration = Time.time - recordingStartTime,
            framesCount = replayData.Count,
            gameStateFrames = replayData.ToArray(),
            recordedObjectsCount = objectsToRecord.Length
        };
        
        string jsonReplay = JsonUtility.ToJson(replayFile, true);

        // 파일 암호화
        string encryptedReplay = EncryptString(jsonReplay, encryptionKey);

        // 데이터 저장
        File.WriteAllText(filePath, encryptedReplay);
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
    private string EncryptString(string plainText, string key)
    {
        byte[] iv = new byte[16]; // 초기화 벡터

        using (Aes aes = Aes.Create())
        {
            aes.Key = Encoding.UTF8.GetBytes(GenerateKey(key, 32));
            aes.IV = iv;

            // 암호화 객체
            ICryptoTransform encryptor = aes.CreateEncryptor(aes.Key, aes.IV);

            using (MemoryStream ms = new MemoryStream())
            using (CryptoStream cs = new CryptoStream(ms, encryptor, CryptoStreamMode.Write))
            {
                // The writer is disposed before ms.ToArray is called. This closes the CryptoStream
                // and writes the final padded block, so reading the buffer earlier would give
                // truncated ciphertext.
                using (StreamWriter writer = new StreamWriter(cs))
                {
                    writer.Write(plainText);
                }
                return Convert.ToBase64String(ms.ToArray());
            }
        }
    }
}
