/*
 * Watches a trigger zone near a traffic light and records red and, optionally, yellow light
 * violations by vehicles moving through it. OnTriggerEnter adds a vehicle with its entry light and
 * time, and OnTriggerExit removes it. Both the entry handler and Update pass vehicles to
 * CheckAndRecordViolation, so a light that changes while a vehicle is inside is still caught. Each
 * violation updates the counters, shows an X in trafficText, and adds an entry to a bounded log.
 * ResetViolationCounters clears the statistics and shows an O again.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class TrafficViolationDetector : MonoBehaviour
{
    [Header("신호등 참조")]
    public TrafficLight trafficLight;
    
    [Header("위반 감지 설정")]
    public int redLightIndex = 0;              // 빨간불 인덱스 (기본값 0)
    public bool countYellowViolation = true;   // 주황색/노란색에 대해서도 위반 카운트하는지
    public int yellowLightIndex = 1;           // 노란불 인덱스 (기본값 1, 주황색도 같은 인덱스)
    /// <summary>
    /// Despite its name this is a flag, set true on any recorded violation and cleared by
    /// ResetViolationCounters.
    /// </summary>
    public bool totalViolationCount = false;
    [Header("차량 컴포넌트 타입 설정")]
    [Tooltip("이 타입들의 컴포넌트가 있는 오브젝트만 차량으로 감지합니다")]
    public List<string> vehicleComponentTypes = new List<string> { "VehicleController", "AIVehicleController" };
    
    [Header("속도 설정")]
    [Tooltip("이 값보다 낮은 속도는 정지 상태로 간주합니다")]
    public float minSpeedThreshold = 0.5f;  // 이 속도보다 낮으면 정지 상태로 간주
    
    [Header("통계")][SerializeField]
    private int totalViolations = 0;           // 총 위반 횟수
    [SerializeField]
    private int redLightViolations = 0;        // 빨간불 위반 횟수
    [SerializeField]
    private int yellowLightViolations = 0;     // 노란불/주황색 위반 횟수
    
    // 감지된 차량 목록
    private Dictionary<int, VehicleInfo> vehiclesInZone = new Dictionary<int, VehicleInfo>();

    [Header("UI References")]
    public TextMeshProUGUI trafficText;
    
    [SerializeField]
    private List<string> violationLog = new List<string>();
    [SerializeField]
    private int maxLogEntries = 10;  // 최대 기록 수
    
    // 차량 정보 저장 클래스
    private class VehicleInfo
    {
        public GameObject vehicleObject;
        public int entryLightIndex;       // 진입 시 신호등 상태
        public float entryTime;           // 진입 시간
        public bool redViolationRecorded = false;    // 빨간불 위반 기록 여부
        public bool yellowViolationRecorded = false; // 노란불/주황색 위반 기록 여부
    }

    void Start()
    {
        if (trafficLight == null)
        {
            trafficLight = GetComponentInParent<TrafficLight>();
            
            if (trafficLight == null)
            {
                Debug.LogError("TrafficViolationDetector: TrafficLight 컴포넌트가 없습니다!");
                // Disabling stops Update, which would otherwise read the missing trafficLight
                // every frame.
                enabled = false;
                return;
            }
        }
    }
    void OnTriggerEnter(Collider other)
    {
        // 차량인지 확인 (신호등이 없어 비활성화된 경우에도 트리거 이벤트는 오므로 무시)
        if (enabled && IsVehicle(other.gameObject))
        {
            int vehicleId = other.gameObject.GetInstanceID();

            int lightIndex = trafficLight.GetCurrentLightIndex();
            // Indexer assignment replaces any existing entry, so re-entering resets both recorded
            // flags and the entry time.
            vehiclesInZone[vehicleId] = new VehicleInfo
            {
                vehicleObject = other.gameObject,
                entryLightIndex = lightIndex,
                entryTime = Time.time
            };

            // Checking on entry catches a vehicle that crosses while the light is already red or
            // yellow in the same frame it enters.
            if (lightIndex == redLightIndex || (countYellowViolation && lightIndex == yellowLightIndex))
            {
                CheckAndRecordViolation(vehicleId, lightIndex, other.gameObject);
            }
        }
    }

    private bool IsVehicle(GameObject obj)
    {
        // 지정된 컴포넌트 타입 확인
        foreach (string typeName in vehicleComponentTypes)
        {
            // GetComponent by type name, so these strings must match component class names
            // exactly.
            if (obj.GetComponent(typeName) != null)
                return true;
        }
        
        // 부모에 컴포넌트가 있는지도 확인
        Transform parent = obj.transform.parent;
        if (parent != null)
        {
            foreach (string typeName in vehicleComponentTypes)
            {
                if (parent.GetComponent(typeName) != null)
                    return true;
            }
        }
            
        return false;
    }

    void OnTriggerExit(Collider other)
    {
        // 차량이 구역을 떠날 때
        if (IsVehicle(other.gameObject))
        {
            int vehicleId = other.gameObject.GetInstanceID();
            
            // 차량 정보 제거
            if (vehiclesInZone.ContainsKey(vehicleId))
            {
                vehiclesInZone.Remove(vehicleId);
            }
        }
    }

    /// <summary>
    /// Re-checks every vehicle in the zone each frame, so a vehicle that entered on green is
    /// flagged if the light turns red while it is still inside and moving.
    /// </summary>
    void Update()
    {
        // 현재 신호등 상태 확인
        int currentLightIndex = trafficLight.GetCurrentLightIndex();
        
        // 구역 내 차량들에 대해 현재 상태로 위반 확인 (신호가 바뀔 경우를 대비)
        foreach (var pair in new Dictionary<int, VehicleInfo>(vehiclesInZone))
        {
            CheckAndRecordViolation(pair.Key, currentLightIndex, pair.Value.vehicleObject);
        }
    }

    // 위반 감지 및 기록
    void CheckAndRecordViolation(int vehicleId, int currentLightIndex, GameObject vehicleObject)
    {
        // 차량이 현재 구역에 있는지 확인
        if (!vehiclesInZone.ContainsKey(vehicleId))
            return;

        // 구역 안에서 파괴된 차량은 나가는 이벤트가 없으므로 여기서 목록에서 뺌
        if (vehicleObject == null)
        {
            vehiclesInZone.Remove(vehicleId);
            return;
        }
            
        // 차량 컨트롤러 가져오기
        VehicleController controller = vehicleObject.GetComponent<VehicleController>();
        // Mirrors IsVehicle's parent lookup, but only VehicleController supplies a speed, so other
        // listed types are detected yet never flagged.
        if (controller == null && vehicleObject.transform.parent != null)
        {
            controller = vehicleObject.transform.parent.GetComponent<VehicleController>();
        }
        
        // VehicleController가 없으면 처리하지 않음
        if (controller == null)
            return;
            
        // 속도 확인
        float vehicleSpeed = Mathf.Abs(controller.GetCurrentSpeed());
        // 신호를 넘어온 상태에서 정지하면
        if (vehicleSpeed < minSpeedThreshold)
            return;
        
        // 빨간불 위반 체크
        if (currentLightIndex == redLightIndex)
        {
            // 아직 이 구역에서 빨간불 위반을 기록하지 않았다면
            if (!vehiclesInZone[vehicleId].redViolationRecorded)
            {
                // 위반 기록
                vehiclesInZone[vehicleId].redViolationRecorded = true;
                redLightViolations++;
                totalViolations++;
                string vehicleName = vehicleObject.name;
                float entryTime = vehiclesInZone[vehicleId].entryTime;
                totalViolationCount = true;
                trafficText.SetText(" X");
                RecordViolation(vehicleName, "빨간불", entryTime, vehicleSpeed);
                
                OnViolationDetected(vehicleObject, ViolationType.RedLight);
            }
        }
        // 노란불/주황색 위반 체크
        else if (countYellowViolation && currentLightIndex == yellowLightIndex)
        {
            // 아직 이 구역에서 노란불/주황색 위반을 기록하지 않았다면
            if (!vehiclesInZone[vehicleId].yellowViolationRecorded)
            {
                // 위반 기록
                vehiclesInZone[vehicleId].yellowViolationRecorded = true;
                yellowLightViolations++;
                totalViolations++;
                string vehicleName = vehicleObject.name;
                float entryTime = vehiclesInZone[vehicleId].entryTime;
                totalViolationCount = true;
                trafficText.SetText(" X");
                RecordViolation(vehicleName, "노란불", entryTime, vehicleSpeed);
                
                OnViolationDetected(vehicleObject, ViolationType.YellowLight);
            }
        }
    }

    /// <summary>
    /// 탐지된 증거를 기록하고 로그에 추가합니다.
    /// </summary>
    /// <param name="vehicleName">위반 차량의 게임오브젝트 명칭</param>
    /// <param name="lightColor">위반 대상 신호등 색깔</param>
    /// <param name="entryTime">위반 차량의 감지 구역 진입 시간</param>
    void RecordViolation(string vehicleName, string lightColor, float entryTime, float vehicleSpeed)
    {
        // 로그 항목 생성
        string logEntry = $"[{Time.time:F2}] {vehicleName}이(가) {lightColor} 신호 위반 (진입: {entryTime:F2}초, 속도: {vehicleSpeed:F2})";
        
        // 로그에 추가
        violationLog.Add(logEntry);
        
        // 콘솔에도 출력
        Debug.Log(logEntry);
        
        // 로그 길이 제한
        while (violationLog.Count > maxLogEntries)
        {
            // Example: with maxLogEntries 10, adding the eleventh entry drops the oldest, leaving
            // the ten newest entries in order.
            violationLog.RemoveAt(0);  // 가장 오래된 로그부터 제거
        }
    }

    // 위반 유형 열거형
    public enum ViolationType
    {
        RedLight,  // 빨간불/정지 신호 위반
        YellowLight  // 노란불/주의 신호 위반
    }

    /// <summary>
    /// 신호 위반이 감지되었을 때 호출됩니다.
    /// </summary>
    /// <param name="vehicle">위반한 차량 게임오브젝트</param>
    /// <param name="violationType">위반 신호 타입</param>
    void OnViolationDetected(GameObject vehicle, ViolationType violationType)
    {
    }
    
    // 위반 통계 확인 메서드 (외부에서 호출 가능)
    public int GetTotalViolations() { return totalViolations; }
    public int GetRedLightViolations() { return redLightViolations; }
    public int GetYellowLightViolations() { return yellowLightViolations; }
    
    // 위반 카운터 초기화
    public void ResetViolationCounters()
    {
        totalViolations = 0;
        redLightViolations = 0;
        yellowLightViolations = 0;
        totalViolationCount = false;
        // Unlike the violation path, this updates trafficText without a null check, so the field
        // must be assigned.
        trafficText.SetText(" O");
        violationLog.Clear();
    }
}
