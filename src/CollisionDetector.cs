/*
 * Counts the collisions this object receives, either from its own OnCollisionEnter or from another
 * component calling ProcessCollision. It keeps totals by object name and by severity class, a cone
 * count and a car count shown in two text fields, and a bounded log of recent entries. A collision
 * counts only if the other object passes the detectable filter and its impact reaches
 * minImpactForce; the impact then picks Minor, Moderate or Severe. Awake resets everything, which
 * writes 00 into both text fields, so those references must be set before the component wakes.
 * Counted collisions are then announced through OnCollisionDetected.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TMPro; // TextMeshPro를 사용하기 위한 네임스페이스

public class CollisionDetector : MonoBehaviour
{
    [Header("충돌 감지 설정")]
    [Tooltip("충격량 계산 및 분류에만 사용됨 (모든 충돌이 감지됨)")]
    [SerializeField] private float minImpactForce = 1.0f; // 이보다 작은 충격량은 무시
    [Tooltip("감지할 특정 게임 오브젝트 목록")]
    [SerializeField] private List<GameObject> detectableObjects = new List<GameObject>();
    
    [Header("충돌 통계")]
    [SerializeField][Tooltip("총 충돌 횟수")] private int totalCollisions = 0;
    [Tooltip("게임 오브젝트별 충돌 횟수")]
    [SerializeField] private Dictionary<string, int> collisionsByObject = new Dictionary<string, int>();
    [Tooltip("충돌 유형별 횟수")]
    [SerializeField] private Dictionary<CollisionType, int> collisionsByType = new Dictionary<CollisionType, int>();

    /// <summary>
    /// Counted for names containing coneL or coneR; a name that also contains Samurai counts as a
    /// cone only, because the cone check runs first.
    /// </summary>
    [SerializeField] private int ConeCollisions = 0;
    [SerializeField] private int CarCollisions = 0;

    [Header("UI References")]
    public TextMeshProUGUI coneText;
    public TextMeshProUGUI carText;
    
    // 충돌 유형
    public enum CollisionType
    {
        Minor,
        Moderate,
        Severe
    }
    
    [Header("디버깅")]
    [SerializeField] private bool showDebugMessages = true;
    [SerializeField] private int maxLogEntries = 10;
    /// <summary>
    /// Holds at most maxLogEntries entries, and the oldest are dropped first.
    /// </summary>
    [SerializeField] private List<string> collisionLog = new List<string>();
    
    [Header("고급 디버깅")]
    [Tooltip("모든 충돌 객체 이름을 콘솔에 출력")]
    [SerializeField] private bool debugAllCollisions = true;
    
    // 충돌 이벤트
    public event Action<GameObject, float, CollisionType> OnCollisionDetected;
    
    #region Unity Lifecycle
    private void Awake()
    {
        ResetStatistics();
    }
    
    private void Start()
    {
        if (showDebugMessages)
        {
            Debug.Log("<color=#00FFFF>CollisionDetector 초기화 완료: " + gameObject.name + "</color>");
            Debug.Log($"<color=#00FFFF>감지 대상 오브젝트 수: {detectableObjects.Count}</color>");
        }
    }
    
    
    
    private void OnCollisionEnter(Collision collision)
    {
        if (showDebugMessages)
        {
            Debug.Log("<color=#FF0000>충돌 감지됨: " + gameObject.name + " <-> " + collision.gameObject.name + "</color>");
        }
        
        ProcessCollision(collision);
    }
    #endregion
    
    #region Collision Processing
    /// <summary>
    /// Both the filter and the force threshold return before any statistic changes, so rejected
    /// collisions leave totals, log and event untouched. Example: an impact of 7.3 with
    /// minImpactForce 1 passes and is classified Moderate. It increments the total, the entry for
    /// its name and the Moderate entry, and if the object is named with coneL it also increments
    /// the cone count.
    /// </summary>
    public void ProcessCollision(Collision collision)
        {
            GameObject otherObject = collision.gameObject;

            // 먼저 감지 대상인지 확인
            bool isDetectable = IsDetectableObject(otherObject);

            if (debugAllCollisions)
            {
                Debug.Log($"<color=#00AAFF>충돌 객체 분석: {otherObject.name}\n계층 구조: {GetGameObjectPath(otherObject)}\n" +
                        $"감지 목록에 있음: {isDetectable}</color>");
            }

            if (!isDetectable)
            {
                if (debugAllCollisions)
                {
                    Debug.Log($"<color=#AA5555>무시됨: {otherObject.name} - 감지 대상이 아님</color>");
                }
                return;
            }

            // 충격량 계산
            float impactForce = CalculateImpactForce(collision);

            // 충격량이 최소 허용치보다 작은 경우 무시
            if (impactForce < minImpactForce)
            {
                if (debugAllCollisions)
                {
                    Debug.Log($"<color=#AA5555>무시됨: {otherObject.name} - 충격량({impactForce:F2}) 부족</color>");
                }
                return;
            }

            // 충돌 유형 결정
            CollisionType type = DetermineCollisionType(impactForce);

            // 통계 업데이트
            totalCollisions++;

            // 오브젝트별 카운트
            string objectName = otherObject.name;
            // A missing key is created at zero first so the increment never fails on a new name.
            if (!collisionsByObject.ContainsKey(objectName))
                collisionsByObject[objectName] = 0;
            collisionsByObject[objectName]++;

            // 유형별 카운트
            if (!collisionsByType.ContainsKey(type))
                collisionsByType[type] = 0;
            collisionsByType[type]++;

            // Cone 관련 충돌이라면 ConeCollisions 카운팅
            if (otherObject.name.Contains("coneL") || otherObject.name.Contains("coneR"))
            {
                ConeCollisions++;
                // D2 pads to two digits: 7 shows as 07, while 100 shows as 100.
                coneText.SetText(string.Format("{0:D2}", ConeCollisions));
            }

            else if(otherObject.name.Contains("Samurai"))
            {
                CarCollisions++;
                carText.SetText(string.Format("{0:D2}", CarCollisions));
            }

            // 로그 추가
            string logEntry = $"[{Time.time:F2}] 충돌: {objectName}, 충격량: {impactForce:F2}, 유형: {type}";
            // Time.time is seconds since start with two decimals, for example [12.50].
            collisionLog.Add(logEntry);

            // 로그 크기 제한
            while (collisionLog.Count > maxLogEntries)
            {
                // Removing index 0 drops the oldest entry; with maxLogEntries 10 the eleventh
                // entry pushes out the first.
                collisionLog.RemoveAt(0);
            }

            if (showDebugMessages)
            {
                Debug.Log($"<color=#00FF00>{logEntry}</color>");
            }

            // 이벤트 발생
            OnCollisionDetected?.Invoke(otherObject, impactForce, type);
        }

        /// <summary>
        /// Checks exact matches first and ancestry second; Transform.IsChildOf matches any depth,
        /// so a collider on a grandchild of a listed object is detected.
        /// </summary>
        private bool IsDetectableObject(GameObject obj)
        {
            // 감지 대상이 없으면 모든 객체 감지
            if (detectableObjects.Count == 0)
                return true;

            // 객체가 감지 대상 목록에 있는지 확인
            foreach (GameObject detectable in detectableObjects)
            {
                if (detectable == obj)
                    return true;
            }

            // 자식 객체도 확인
            foreach (GameObject detectable in detectableObjects)
            {
                // Null entries are skipped so no transform is read from a missing object.
                if (detectable != null && obj.transform.IsChildOf(detectable.transform))
                    return true;
            }

            return false;
        }
    #endregion
    
    #region Impact Calculation
    /// <summary>
    /// Each contact normal is a unit vector, so every impulse here has the magnitude of
    /// collision.impulse and the loop returns that value; a total impulse of 12 gives 12 whatever
    /// the contact count. With no contacts the relative speed is returned instead.
    /// </summary>
    private float CalculateImpactForce(Collision collision)
        {
        float maxImpulse = 0f;

        // 충격이 없을 수 있으니 체크
        if (collision.contactCount == 0)
            return collision.relativeVelocity.magnitude;

        foreach (ContactPoint contact in collision.contacts)
        {
            // 충격량(임펄스) 벡터의 크기 = 충격력과 비슷한 개념
            Vector3 impulse = contact.normal * collision.impulse.magnitude;

            float impactMagnitude = impulse.magnitude;

            if (impactMagnitude > maxImpulse)
            {
                maxImpulse = impactMagnitude;
            }
        }

        return maxImpulse;
        }
    

    /// <summary>
    /// The bounds are half-open: 4.99 is Minor, exactly 5 is Moderate and exactly 15 is Severe.
    /// </summary>
    private CollisionType DetermineCollisionType(float impactForce)
    {
        if (impactForce < 5.0f)
            return CollisionType.Minor;
        else if (impactForce < 15.0f)
            return CollisionType.Moderate;
        else
            return CollisionType.Severe;
    }
    #endregion
    
    #region Public Methods
    // 통계 초기화
    public void ResetStatistics()
    {
        totalCollisions = 0;

        ConeCollisions = 0;
        CarCollisions = 0;
        // coneText and carText must be assigned, because they are written before the dictionaries
        // and the log are reset.
        coneText.SetText(string.Format("{0:D2}", ConeCollisions));
        carText.SetText(string.Format("{0:D2}", CarCollisions));
        // New dictionaries replace the old ones; the copies handed out by the getters are separate
        // objects and keep their values.
        collisionsByObject = new Dictionary<string, int>();
        collisionsByType = new Dictionary<CollisionType, int>();
        collisionLog.Clear();
        
        // 기본 타입 초기화
        foreach (CollisionType type in Enum.GetValues(typeof(CollisionType)))
        {
            // Every severity starts at zero, so the type statistics always list all three classes,
            // while the object statistics start empty.
            collisionsByType[type] = 0;
        }
    }
    
    // 감지할 게임 오브젝트 추가
    public void AddDetectableObject(GameObject obj)
    {
        // Null and duplicate objects are ignored, so this method adds each object at most once.
        if (obj != null && !detectableObjects.Contains(obj))
        {
            detectableObjects.Add(obj);
            if (showDebugMessages)
            {
                Debug.Log($"<color=#00FFFF>감지 대상 추가: {obj.name}</color>");
            }
        }
    }
    
    // 감지할 게임 오브젝트 제거
    public void RemoveDetectableObject(GameObject obj)
    {
        if (obj != null && detectableObjects.Contains(obj))
        {
            // List.Remove drops only the first occurrence of the object.
            detectableObjects.Remove(obj);
            if (showDebugMessages)
            {
                Debug.Log($"<color=#00FFFF>감지 대상 제거: {obj.name}</color>");
            }
        }
    }
    
    // 모든 감지 대상 제거
    public void ClearDetectableObjects()
    {
        // An empty list makes IsDetectableObject accept every object, so clearing widens detection
        // instead of stopping it.
        detectableObjects.Clear();
        if (showDebugMessages)
        {
            Debug.Log("<color=#00FFFF>감지 대상 목록 초기화됨</color>");
        }
    }
    
    // 총 충돌 횟수 반환
    public int GetTotalCollisions()
    {
        return totalCollisions;
    }
    
    // 특정 오브젝트의 충돌 횟수 반환
    public int GetCollisionsByObject(string objectName)
    {
        // An unknown name returns 0 instead of throwing.
        if (collisionsByObject.ContainsKey(objectName))
            return collisionsByObject[objectName];
        return 0;
    }
    
    // 특정 유형의 충돌 횟수 반환
    public int GetCollisionsByType(CollisionType type)
    {
        if (collisionsByType.ContainsKey(type))
            return collisionsByType[type];
        return 0;
    }
    
    // 모든 오브젝트별 충돌 횟수 반환
    public Dictionary<string, int> GetAllObjectStatistics()
    {
        // Returns a copy, so callers cannot change the internal counts.
        return new Dictionary<string, int>(collisionsByObject);
    }
    
    // 모든 유형별 충돌 횟수 반환
    public Dictionary<CollisionType, int> GetAllTypeStatistics()
    {
        return new Dictionary<CollisionType, int>(collisionsByType);
    }
    
    // 최근 충돌 로그 반환
    public List<string> GetCollisionLog()
    {
        return new List<string>(collisionLog);
    }
    
    // 충돌 통계 출력
    public void PrintCollisionStats()
    {
        Debug.Log("<color=#00FFFF>==== 충돌 통계 ====</color>");
        Debug.Log($"<color=#00FFFF>총 충돌 횟수: {totalCollisions}</color>");
        
        Debug.Log("<color=#00FFFF>오브젝트별 충돌:</color>");
        foreach (var item in collisionsByObject)
        {
            Debug.Log($"<color=#00FFFF> - {item.Key}: {item.Value}회</color>");
        }
        
        Debug.Log("<color=#00FFFF>유형별 충돌:</color>");
        foreach (var item in collisionsByType)
        {
            Debug.Log($"<color=#00FFFF> - {item.Key}: {item.Value}회</color>");
        }
        
        Debug.Log("<color=#00FFFF>최근 충돌 로그:</color>");
        // Walks backwards so the newest entry prints first.
        for (int i = collisionLog.Count - 1; i >= 0; i--)
        {
            Debug.Log($"<color=#00FFFF> " + collisionLog[i] + "</color>");
        }
    }
    #endregion

    #region Helper Methods
    /// <summary>
    /// Builds a slash-separated path from the root down, for example Root/Child/obj.
    /// </summary>
    private string GetGameObjectPath(GameObject obj)
    {
        string path = obj.name;
        Transform parent = obj.transform.parent;

        while (parent != null)
        {
            path = parent.name + "/" + path;
            parent = parent.parent;
        }

        return path;
    }
    #endregion
}
