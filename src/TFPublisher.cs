using RosMessageTypes.BuiltinInterfaces;
using RosMessageTypes.Geometry;
using RosMessageTypes.Std;
using UnityEngine;

public class TFPublisher : MonoBehaviour
{
    [Header("TF 설정")]
    public string parentFrame = "map"; // 부모 프레임 이름
    public string childFrame = "base_link"; // 이 게임 오브젝트의 프레임 이름
    public bool publishOnlyChanged = true; // 변경된 경우에만 발행할지
    public float publishRate = 30f; // 초당 발행 횟수 (Hz)
    
    [Header("변환 설정")]
    public bool convertCoordinates = true; // Unity → ROS 좌표계 변환 (Y-up → Z-up)
    
    [Header("디버깅")]
    [SerializeField] private bool debugMode = false;
    
    [Header("ROS 설정")]
    public ROSConnector rosConnector;
    
    private Vector3 lastPosition;
    private Quaternion lastRotation;
    private float publishTimer = 0f;
    private bool isInitialized = false;
    private bool lastPublishSuccess = false;

    void Start()
    {
        // ROS 연결 확인
        if (rosConnector == null)
        {
            Debug.LogError($"TFPublisher ({childFrame}): No ROSConnector found in the scene");
            enabled = false;
            return;
        }

        // TF 발행자 등록
        try
        {
            rosConnector.RegisterTFPublisher();
            Debug.Log($"TFPublisher: Registered TF publisher for {childFrame}->{parentFrame}");
        }
        catch (System.Exception e)
        {
            Debug.LogError($"TFPublisher ({childFrame}): Failed to register TF publisher: {e.Message}");
            enabled = false;
            return;
        }

        // 초기 위치 설정
        lastPosition = transform.position;
        lastRotation = transform.rotation;
        isInitialized = true;
        
        // 한 번 초기 TF를 발행
        PublishTransform();
    }

    void Update()
    {
        if (!isInitialized) return;
        
        // 발행 주기 체크
        publishTimer += Time.deltaTime;
        
        if (publishTimer >= (1.0f / publishRate))
        {
            // 변경 감지 또는 항상 발행
            if (!publishOnlyChanged | HasTransformChanged())
            {
                PublishTransform();
            }
            
            publishTimer = 0f;
        }
    }

    /// <summary>
    /// 위치나 회전이 변경되었는지 확인
    /// </summary>
    private bool HasTransformChanged()
    {
        bool positionChanged = Vector3.Distance(lastPosition, transform.position) > 0.001f;
        bool rotationChanged = Quaternion.Angle(lastRotation, transform.rotation) > 0.1f;
        
        // 변경됨 - 업데이트
        if (positionChanged || rotationChanged)
        {
            lastPosition = transform.position;
            lastRotation = transform.rotation;
            return true;
        }
        
        return false;
    }

    /// <summary>
    /// ROS로 TF 발행
    /// </summary>
    private void PublishTransform()
    {
        if (rosConnector == null || !rosConnector.IsConnected())
        {
            // 로그 줄이기 (너무 많은 로그 방지)
            return;
        }

        try
        {
            // 시간 스탬프
            double timeSecs = Time.time;

            // 위치와 회전 변환
            Vector3 position = transform.localPosition;
            Quaternion rotation = transform.localRotation;

            // 좌표 변환
            if (convertCoordinates)
            {
                position = ConvertPositionToROS(position);
                rotation = ConvertRotationToROS(rotation);
            }

            // TransformStamped 메시지 생성
            var transformStamped = new TransformStampedMsg(
                new HeaderMsg(
                    0,
                    new TimeMsg((uint)timeSecs, (uint)((timeSecs % 1) * 1e9)),
                    parentFrame
                ),
                childFrame,
                new TransformMsg(
                    new Vector3Msg(position.x, position.y, position.z),
                    new QuaternionMsg(rotation.x, rotation.y, rotation.z, rotation.w)
                )
            );

            // ROS로 발행
            rosConnector.PublishTransform(transformStamped, false);
            
            lastPublishSuccess = true;

            // 디버그 모드에서 상세 로그
            if (debugMode && Time.frameCount % 100 == 0)
            {
                Debug.Log($"TFPublisher: Published TF {childFrame}->{parentFrame} at pos={position}, rot={rotation}");
            }
        }
        catch (System.Exception e)
        {
            lastPublishSuccess = false;
            Debug.LogError($"TFPublisher ({childFrame}): Failed to publish TF: {e.Message}");
        }
    }

    /// <summary>
    /// Unity 좌표계에서 ROS 좌표계로 위치 변환 (Y-up → Z-up)
    /// </summary>
    public static Vector3 ConvertPositionToROS(Vector3 unityPosition)
    {
        return new Vector3(
            unityPosition.z,   // Unity Z -> ROS X
            -unityPosition.x,    // Unity X -> ROS Y
            unityPosition.y    // Unity Y -> ROS Z (Unity가 Y-up이므로)
        );
    }

    /// <summary>
    /// Unity 좌표계에서 ROS 좌표계로 회전 변환
    /// </summary>
    public static Quaternion ConvertRotationToROS(Quaternion unityRotation)
    {
        return new Quaternion(
            unityRotation.z,   // Unity Z -> ROS X
            -unityRotation.x,    // Unity X -> ROS Y
            unityRotation.y,   // Unity Y -> ROS Z
            -unityRotation.w   // Unity W -> ROS W
        );
    }

    /// <summary>
    /// ROS 좌표계에서 Unity 좌표계로 위치 변환 (필요시 사용)
    /// </summary>
    public static Vector3 ConvertPositionToUnity(Vector3 rosPosition)
    {
        return new Vector3(
            -rosPosition.y,    // ROS Y -> Unity X
            rosPosition.z,     // ROS Z -> Unity Y
            rosPosition.x      // ROS X -> Unity Z
        );
    }

    /// <summary>
    /// ROS 좌표계에서 Unity 좌표계로 회전 변환 (필요시 사용)
    /// </summary>
    public static Quaternion ConvertRotationToUnity(Quaternion rosRotation)
    {
        return new Quaternion(
            -rosRotation.y,   // ROS Y -> Unity X
            rosRotation.z,    // ROS Z -> Unity Y
            rosRotation.x,    // ROS X -> Unity Z
            -rosRotation.w    // ROS W -> Unity W
        );
    }

    /// <summary>
    /// GUI에 정보 표시 (디버깅용)
    /// </summary>
    void OnGUI()
    {
        if (!debugMode) return;

        GUI.color = lastPublishSuccess ? Color.green : Color.red;
        GUI.Label(new Rect(10, 350 + GetInstanceID() % 100, 300, 20), 
            $"TF: {childFrame}->{parentFrame} | Status: {(lastPublishSuccess ? "OK" : "Failed")}");
        GUI.color = Color.white;
    }
    
    /// <summary>
    /// 수동 TF 발행 (테스트용)
    /// </summary>
    [ContextMenu("Test Publish Transform")]
    public void TestPublish()
    {
        Debug.Log($"TFPublisher ({childFrame}): Manual publish test");
        PublishTransform();
    }
}
