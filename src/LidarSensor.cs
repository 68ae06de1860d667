/*
 * Simulates a planar laser scanner by casting rayCount physics rays in a fan around the sensor's
 * local up axis. While the ROS connector reports a connection, it passes the distances, with
 * LaserScan-style angle and timing fields, to ROSConnector.SetLaserScanData. Update drives
 * everything: CollectAndSendLaserScan calls ScanLaser to fill the shared ranges array, which Start
 * allocates, and then derives the metadata. When visualization is on, each scan replaces the
 * previous scan's line objects with new ones. Hit and miss totals accumulate until the periodic
 * log resets them.
 */
using UnityEngine;
using System.Collections.Generic;

public class LidarSensor : MonoBehaviour
{
    [Header("라이다 설정")]
    [SerializeField] private string frameId = "lidar_frame";
    /// <summary>
    /// Sets both the length of ranges, fixed when Start allocates it, and the angular step; 360
    /// rays over a 360° field gives 1° per ray.
    /// </summary>
    [SerializeField] private int rayCount = 360; 
    [SerializeField] private float maxRange = 100f; // 라이다 최대 탐지 거리
    /// <summary>
    /// Hits closer than minRange are treated as misses, and every miss is reported as maxRange
    /// rather than as infinity.
    /// </summary>
    [SerializeField] private float minRange = 0.1f;
    [SerializeField] private float fieldOfView = 360f; // degrees
    /// <summary>
    /// -1 sets every bit, so by default rays hit colliders on all layers.
    /// </summary>
    [SerializeField] private LayerMask detectionMask = -1;
    /// <summary>
    /// Flips the sign of each ray's yaw angle in ScanLaser.
    /// </summary>
    [SerializeField] private bool clockwise = true;
    
    [Header("시각화 설정")]
    [SerializeField] private bool visualizeRays = false;
    [SerializeField] private Color hitColor = Color.green;
    [SerializeField] private Color missColor = Color.red;
    [SerializeField] private float lineWidth = 0.02f;
    [SerializeField] private Material lineMaterial;
    /// <summary>
    /// Holds the line renderers drawn by the latest scan so that ClearRays can destroy them, with
    /// their materials, before the next scan.
    /// </summary>
    private List<LineRenderer> rayLines = new List<LineRenderer>();
    
    [Header("ROS 설정")]
    [SerializeField] private ROSConnector rosConnector;
    
    private float[] ranges;
    /// <summary>
    /// Running totals added by every ScanLaser call and zeroed only by the periodic log in
    /// CollectAndSendLaserScan.
    /// </summary>
    private int hitCount = 0;
    private int missCount = 0;
    
    void Start()
    {
        Debug.Log("LidarSensor: Start() called");
        
        // No parent lookup happens here; without an assigned connector the component disables
        // itself, so Update never runs and ranges stays null.
        if (rosConnector == null)
        {
            Debug.LogError("LidarSensor requires a ROSConnector component in parent!");
            enabled = false;
            return;
        }
        
        ranges = new float[rayCount];
        
        // 초기화 정보 출력
        Debug.Log($"LidarSensor initialized with {rayCount} rays, FOV: {fieldOfView}°, Range: {minRange}-{maxRange}m");
        
        if (visualizeRays)
        {
            Debug.Log("LidarSensor: Visualization is enabled.");
        }
        else 
        {
            Debug.LogWarning("LidarSensor: Visualization is disabled. Set visualizeRays=true to see debug rays");
        }
    }
    
    void Update()
    {
        // ROS 연결 상태 확인 (디버깅용)
        if (Time.frameCount % 300 == 0) // 5초마다 출력 (60fps 기준)
        {
            // Prints once every 300 frames, whatever the actual frame rate is.
            Debug.Log($"LidarSensor: ROS Connection Status - {(rosConnector != null && rosConnector.IsConnected() ? "Connected" : "Disconnected")}");
        }
        
        // L키를 누르면 수동으로 시각화 토글 (디버깅용)
        if (Input.GetKeyDown(KeyCode.L))
        {
            visualizeRays = !visualizeRays;
            Debug.Log($"LidarSensor: Visualization {(visualizeRays ? "enabled" : "disabled")}");
        }
        
        // ROS 연결이 되어 있으면 라이다 스캔 수행
        if (rosConnector != null && rosConnector.IsConnected())
        {
            // A scan runs on every rendered frame, not at a fixed rate, so the publish rate
            // follows the frame rate.
            CollectAndSendLaserScan();
        }
        else if (visualizeRays)
        {
            // ROS 연결 없이도 시각화는 계속 수행
            ScanLaser(ranges);
        }
    }
    
    private void CollectAndSendLaserScan()
    {
        // 라이다 스캔 수행
        ScanLaser(ranges);
        
        // 스캔 설정 정보 계산
        float angleMin = 0f;
        float angleMax = Mathf.Deg2Rad * fieldOfView;
        float angleIncrement = (Mathf.Deg2Rad * fieldOfView) / rayCount;
        
        // For a full circle the last ray must stop one step short of 2π, because a ray at 2π would
        // repeat the first one; with 360 rays the step is about 0.01745 rad and angleMax is 359
        // steps, about 6.2657 rad.
        if (fieldOfView >= 359.9f)
        {
            angleIncrement = (2 * Mathf.PI) / rayCount;
            angleMax = angleMin + (angleIncrement * (rayCount - 1));
        }
        
        float scanTime = 0.025f; // 고정된 스캔 시간
        // Spreads the fixed 0.025 s evenly over the rays, for example about 0.0000694 s per ray
        // for 360 rays.
        float timeIncrement = scanTime / rayCount;
        
        // 라이다 스캔 상태 로깅 (100프레임마다)
        if (Time.frameCount % 100 == 0) 
        {
            // Reports the totals gathered by every scan since the last log, then starts a new
            // count.
            Debug.Log($"LidarScan: Hits: {hitCount}, Misses: {missCount}, HitRate: {(float)hitCount/(hitCount+missCount):P2}");
            hitCount = 0;
            missCount = 0;
        }
        
        // ROS 토픽에 전송할 LaserScan 메시지 생성
        rosConnector.SetLaserScanData(
            frameId, 
            angleMin, 
            angleMax, 
            angleIncrement, 
            timeIncrement, 
            scanTime, 
            minRange, 
            maxRange, 
            ranges
        );
    }
    
    private void ScanLaser(float[] ranges)
    {
        Transform myTransform = transform;
        Vector3 position = myTransform.position;
        
        float angle = 0f;
        // Step in degrees, using the same full-circle check as CollectAndSendLaserScan, so the
        // published increment in radians matches the rays actually cast.
        float angleIncrement = fieldOfView >= 359.9f ? 360f / rayCount : fieldOfView / rayCount;
        
        if (visualizeRays)
        {
            ClearRays();
        }
        
        int localHits = 0;
        int localMisses = 0;
        bool shouldLog = Time.frameCount % 100 == 0;
        
        for (int i = 0; i < rayCount; i++)
        {
            // Ray 0 points along the sensor's forward axis; ray i is i steps away from it, on the
            // side chosen by clockwise.
            float thisAngle = angle + (clockwise ? -angleIncrement * i : angleIncrement * i);
            
            // A yaw about local Y keeps the ray in the sensor's horizontal plane, and
            // TransformDirection then turns it into world space.
            Vector3 direction = Quaternion.Euler(0, thisAngle, 0) * Vector3.forward;
            Vector3 worldDirection = myTransform.TransformDirection(direction);
            
            RaycastHit hit;
            // A hit nearer than minRange falls through to the miss branch.
            if (Physics.Raycast(position, worldDirection, out hit, maxRange, detectionMask) && hit.distance >= minRange)
            {
                ranges[i] = hit.distance;
                localHits++;
                
                if (visualizeRays)
                {
                    DrawRay(position, hit.point, hitColor);
                }
            }
            else
            {
                ranges[i] = maxRange;
                localMisses++;
                
                if (visualizeRays)
                {
                    Vector3 endPoint = position + (worldDirection * maxRange);
                    DrawRay(position, endPoint, missColor);
                }
            }
        }
        
        hitCount += localHits;
        missCount += localMisses;
        
        // 주기적으로 로깅 (100프레임마다)
        if (shouldLog)
        {
            Debug.Log($"LidarSensor: Scan complete - Hits: {localHits}, Misses: {localMisses}");
        }
    }
    
    private void ClearRays()
    {
        foreach (var line in rayLines)
        {
            if (line != null)
            {
                // Each ray owns a material created in DrawRay, so that material is destroyed along
                // with the object.
                Destroy(line.material); // 선마다 만든 재질도 함께 해제
                Destroy(line.gameObject);
            }
        }
        rayLines.Clear();
    }
    
    private void DrawRay(Vector3 start, Vector3 end, Color color)
    {
        // Every ray gets its own GameObject, LineRenderer and material, so 360 visible rays mean
        // 360 new objects per scan.
        GameObject lineObj = new GameObject("LidarRay");
        lineObj.transform.parent = transform;
        
        lineObj.layer = LayerMask.NameToLayer("LidarRay");
        
        LineRenderer line = lineObj.AddComponent<LineRenderer>();
        line.positionCount = 2;
        line.SetPosition(0, start);
        line.SetPosition(1, end);
        
        line.startWidth = lineWidth;
        line.endWidth = lineWidth;
        // The endpoints are world-space hit or range points, so world space keeps them in place
        // regardless of the parent's transform.
        line.useWorldSpace = true;
        
        // 새로운 방식으로 색상 설정 (Gradient 사용)
        Gradient gradient = new Gradient();
        gradient.SetKeys(
            new GradientColorKey[] { new GradientColorKey(color, 0.0f), new GradientColorKey(color, 1.0f) },
            new GradientAlphaKey[] { new GradientAlphaKey(color.a, 0.0f), new GradientAlphaKey(color.a, 1.0f) }
        );
        line.colorGradient = gradient;
        
        // 커스텀 재질 생성 (URP 호환)
        Material lineMat = new Material(lineMaterial != null ? lineMaterial.shader : Shader.Find("Sprites/Default"));
        // _BaseColor와 _Color 모두 시도
        if (lineMat.HasProperty("_BaseColor"))
        {
            lineMat.SetColor("_BaseColor", color);
        }
        else if (lineMat.HasProperty("_Color"))
        {
            lineMat.SetColor("_Color", color);
        }
        
        // 렌더링 순서 설정 - 최상위에 표시
        lineMat.SetInt("_ZWrite", 0); // 깊이 버퍼에 쓰지 않음
        // In Unity, 8 is CompareFunction.Always, so with depth writes off the rays draw over scene
        // geometry when the shader reads these properties.
        lineMat.SetInt("_ZTest", 8); // Always (깊이와 관계없이 그림)
        lineMat.renderQueue = 3000; // Transparent
        
        line.material = lineMat;
        
        // 그리기 순서 설정
        line.sortingLayerName = "Default";
        line.sortingOrder = 0; // 높은 값일수록 앞에 그려짐
        
        rayLines.Add(line);
    }
    
    // 라이다 동작 수동 테스트를 위한 메서드
    [ContextMenu("Test Lidar")]
    private void TestLidar()
    {
        Debug.Log("LidarSensor: Running manual test...");
        // Leaves visualization on for later frames as well, not only for this test scan.
        visualizeRays = true;
        // Start 전(에디터 모드)에는 아직 배열이 없으므로 만들어 둠
        if (ranges == null)
        {
            ranges = new float[rayCount];
        }
        ScanLaser(ranges);
        Debug.Log("LidarSensor: Test completed. Check Game View for visualization.");
    }
}
