/*
 * Publishes a list of fixed parent-to-child transforms to ROS through the shared ROSConnector,
 * marking each as static. Start registers the TF publisher and sends every entry once.
 * SetStaticTransform adds or replaces an entry by child frame name, and sends it at once if Start
 * has finished. Update can resend the whole list on a timer. Each entry's rotation is read from
 * Euler angles in degrees and, when its flag is set, remapped into ROS axes by TFPublisher's
 * static helpers before being wrapped in a TransformStamped message.
 */
using RosMessageTypes.BuiltinInterfaces;
using RosMessageTypes.Geometry;
using RosMessageTypes.Std;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 정적 TF 관계를 발행하는 컴포넌트
/// </summary>
public class StaticTFPublisher : MonoBehaviour
{
    [System.Serializable]
    public class StaticTransform
    {
        public Vector3 position;
        /// <summary>
        /// Converted with Quaternion.Euler, so Unity's Z-X-Y rotation order applies before any axis
        /// remapping.
        /// </summary>
        public Vector3 rotation; // Euler angles in degrees
        public string parentFrame = "map";
        public string childFrame = "static_frame";
        /// <summary>
        /// When true, the position and rotation go through TFPublisher.ConvertPositionToROS and
        /// ConvertRotationToROS; when false they are sent in Unity axes as entered.
        /// </summary>
        public bool convertCoordinates = true;
    }

    [Header("정적 TF 설정")]
    [SerializeField] private List<StaticTransform> staticTransforms = new List<StaticTransform>();
    /// <summary>
    /// Seconds between resends; used only when republishInterval is on.
    /// </summary>
    [SerializeField] private float republishTime = 5.0f; // 초 단위로 재발행
    
    [Header("ROS 설정")]
    public ROSConnector rosConnector;
    
    [Header("디버깅")]
    [SerializeField] private bool debugMode = true;
    /// <summary>
    /// Despite its name, this is the on/off switch for timed resending in Update, not a duration.
    /// </summary>
    [SerializeField] private bool republishInterval = false;
    
    private float republishTimer = 0f;
    private bool isInitialized = false;
    /// <summary>
    /// Starts false, so the debug panel reads Failed until the first successful send; a send
    /// skipped because the connector is not connected leaves it unchanged.
    /// </summary>
    private bool lastPublishSuccess = false;

    void Start()
    {
        // ROS 연결 확인
        if (rosConnector == null)
        {
            Debug.LogError("StaticTFPublisher: No ROSConnector found in the scene");
            // Disabling the component stops Update and leaves isInitialized false, so later
            // SetStaticTransform calls store entries without sending them.
            enabled = false;
            return;
        }

        // 정적 TF 발행자 등록
        try
        {
            rosConnector.RegisterTFPublisher();
            Debug.Log("StaticTFPublisher: Registered TF publisher");
        }
        catch (System.Exception e)
        {
            Debug.LogError($"StaticTFPublisher: Failed to register TF publisher: {e.Message}");
            enabled = false;
            return;
        }

        // Must be set before the first publish so that SetStaticTransform sends immediately from
        // now on.
        isInitialized = true;
        
        // 처음 한 번 즉시 발행
        PublishAllStaticTransforms();
    }
    
    void Update()
    {
        if (!isInitialized || !republishInterval) return;
        
        // 주기적으로 재발행 (고장 허용을 위해)
        republishTimer += Time.deltaTime;
        // Example: with republishTime 5 and 60 fps, the list is resent roughly every 300 frames;
        // the timer is reset to zero rather than reduced, so any overshoot is dropped.
        if (republishTimer >= republishTime)
        {
            PublishAllStaticTransforms();
            republishTimer = 0;
        }
    }
    
    /// <summary>
    /// 정적 변환 설정
    /// </summary>
    public void SetStaticTransform(StaticTransform staticTransform)
    {
        // 기존 변환 업데이트 또는 새 변환 추가
        bool updated = false;
        for (int i = 0; i < staticTransforms.Count; i++)
        {
            // Entries are keyed by childFrame and only the first match is replaced, so any
            // duplicates further down the list stay as they were.
            if (staticTransforms[i].childFrame == staticTransform.childFrame)
            {
                staticTransforms[i] = staticTransform;
                updated = true;
                break;
            }
        }
        
        if (!updated)
        {
            staticTransforms.Add(staticTransform);
        }
        
        // 초기화되었다면 즉시 발행
        if (isInitialized)
        {
            // Only the given entry is sent, not the whole list.
            PublishStaticTransform(staticTransform);
        }
    }
    
    /// <summary>
    /// 모든 정적 변환 발행
    /// </summary>
    private void PublishAllStaticTransforms()
    {
        // An empty list only logs a warning and nothing is sent.
        if (staticTransforms == null || staticTransforms.Count == 0)
        {
            Debug.LogWarning("StaticTFPublisher: No static transforms defined");
            return;
        }

        if (debugMode)
            Debug.Log($"StaticTFPublisher: Publishing {staticTransforms.Count} static transforms");

        // 각 정적 변환 발행
        foreach (var staticTransform in staticTransforms)
        {
            PublishStaticTransform(staticTransform);
        }
    }

    /// <summary>
    /// ROS로 정적 TF 발행
    /// </summary>
    private void PublishStaticTransform(StaticTransform tf)
    {
        // Returns silently when not connected, so an entry set before the connection is up is not
        // sent until the next timed or manual resend.
        if (rosConnector == null || !rosConnector.IsConnected())
        {
            // 로그 줄이기 (너무 많은 로그 방지)
            return;
        }

        // The stamp uses Time.time, seconds since the game started, not wall-clock time: for 12.25
        // s, the whole seconds become 12 and the fraction 0.25 becomes 250000000 nanoseconds.
        try
        {
            // 시간 스탬프
            double timeSecs = Time.time;

            // 위치와 회전 변환
            Vector3 position = tf.position;
            Quaternion rotation = Quaternion.Euler(tf.rotation);

            // 좌표 변환
            if (tf.convertCoordinates)
            {
                // Example: a Unity position (1, 2, 3) becomes (3, -1, 2), since Unity Z maps to
                // ROS X, negated Unity X to ROS Y and Unity Y to ROS Z.
                position = TFPublisher.ConvertPositionToROS(position);
                rotation = TFPublisher.ConvertRotationToROS(rotation);
            }

            // TransformStamped 메시지 생성
            var transformStamped = new TransformStampedMsg(
                new HeaderMsg(
                    0,
                    new TimeMsg((uint)timeSecs, (uint)((timeSecs % 1) * 1e9)),
                    tf.parentFrame
                ),
                tf.childFrame,
                new TransformMsg(
                    new Vector3Msg(position.x, position.y, position.z),
                    new QuaternionMsg(rotation.x, rotation.y, rotation.z, rotation.w)
                )
            );

            // ROS로 발행 (true = 정적 변환)
            rosConnector.PublishTransform(transformStamped, true);
            
            lastPublishSuccess = true;

            if (debugMode)
            {
                Debug.Log($"StaticTFPublisher: Published static TF {tf.childFrame}->{tf.parentFrame}");
            }
        }
        catch (System.Exception e)
        {
            lastPublishSuccess = false;
            // A failure is logged for this entry only and does not stop the loop in
            // PublishAllStaticTransforms from trying the rest.
            Debug.LogError($"StaticTFPublisher: Failed to publish static TF {tf.childFrame}: {e.Message}");
        }
    }

    /// <summary>
    /// GUI에 정보 표시 (디버깅용)
    /// </summary>
    void OnGUI()
    {
        if (!debugMode) return;

        // Anchored to the top-right corner: 320 pixels in from the right edge, 310 wide and 200
        // tall.
        GUILayout.BeginArea(new Rect(Screen.width - 320, 10, 310, 200));
        GUILayout.BeginVertical("box");
        
        GUILayout.Label("Static TF Publisher Status");
        GUILayout.Label($"Static Frames: {staticTransforms.Count}");
        GUILayout.Label($"Status: {(lastPublishSuccess ? "OK" : "Failed")}");
        
        if (republishInterval)
        {
            // Shows the seconds left until the next timed resend, e.g. 5.0 minus 3.2 elapsed gives
            // 1.8s.
            GUILayout.Label($"Next Republish: {(republishTime - republishTimer):F1}s");
        }
        
        GUILayout.EndVertical();
        GUILayout.EndArea();
    }
    
    /// <summary>
    /// 정적 TF 강제 재발행
    /// </summary>
    [ContextMenu("Re-Publish Static Transforms")]
    public void RepublishStaticTransforms()
    {
        Debug.Log("StaticTFPublisher: Manual re-publish triggered");
        // Runs even before Start has finished; in that case only PublishStaticTransform's
        // connection check stops a send.
        PublishAllStaticTransforms();
    }
    
    /// <summary>
    /// 정적 TF 시각화
    /// </summary>
    void OnDrawGizmos()
    {
        // Draws only in play mode with debugMode on.
        if (!debugMode || !Application.isPlaying) return;
        
        Gizmos.color = Color.cyan; // 정적 TF는 다른 색상으로 표시
        
        // 각 정적 변환 시각화
        foreach (var staticTransform in staticTransforms)
        {
            // 부모 위치는 원점으로 가정
            Vector3 parentPos = Vector3.zero;
            
            // 원점에서 정적 변환 위치까지 선으로 연결
            Gizmos.DrawLine(parentPos, staticTransform.position);
            // Uses the raw Unity position and assumes the parent sits at the world origin, so the
            // drawing ignores parentFrame, rotation and the conversion flag.
            Gizmos.DrawSphere(staticTransform.position, 0.1f);
        }
    }
}
