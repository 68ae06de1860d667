/*
 * Builds a ROS transform tree from scene objects at start: a static world-to-map link, then map to
 * odom, odom to base_link, and base_link to each listed sensor. For each assigned object it reuses
 * or adds a publisher component. It then copies in the frame names, the shared ROSConnector, the
 * publish rate and the coordinate conversion flag, so the actual sending happens in those
 * components. The same setup can be rerun from the context menu, and debug gizmos and a GUI panel
 * report which links exist.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// ROS TF(Transform) 트리의 전반적인 설정과 관리를 담당하는 컴포넌트
/// </summary>
public class TFManager : MonoBehaviour
{
    [Header("TF 트리 구조")]
    [SerializeField] private GameObject mapFrame;
    [SerializeField] private GameObject odomFrame;
    [SerializeField] private GameObject baseLink;
    
    [Header("TF 설정")]
    [SerializeField] private float publishRate = 30f;
    /// <summary>
    /// Copied into every publisher this component configures, so all links in the tree share the
    /// same axis convention.
    /// </summary>
    [SerializeField] private bool convertCoordinates = true;
    
    [Header("ROS 설정")]
    [SerializeField] private ROSConnector rosConnector;
    
    [Header("디버깅")]
    [SerializeField] private bool debugMode = true;
    [SerializeField] private bool visualizeTFTree = true;
    
    // 센서 프레임 목록
    [SerializeField] private List<GameObject> sensorFrames = new List<GameObject>();
    
    // 각 TF 관계를 관리하는 TFPublisher 컴포넌트들
    private StaticTFPublisher mapPublisher;
    /// <summary>
    /// Kept so the GUI panel can show which links were configured; null means the matching object
    /// was not assigned.
    /// </summary>
    private TFPublisher odomPublisher;
    private TFPublisher baseLinkPublisher;
    private List<TFPublisher> sensorPublishers = new List<TFPublisher>();
    
    void Start()
    {
        Debug.Log("TFManager: Initializing TF tree structure");
        
        // ROS 연결 확인
        if (rosConnector == null)
        {
            Debug.LogError("TFManager: ROSConnector not found!");
            // Disabling here skips setup entirely, so no publisher is added or configured.
            enabled = false;
            return;
        }
        
        // TF 트리 설정
        SetupTFTree();
        
        Debug.Log("TFManager: TF tree setup completed");
    }
    
    /// <summary>
    /// TF 트리 구조 설정
    /// </summary>
    private void SetupTFTree()
    {
        // 1. Map 프레임 설정
        if (mapFrame != null)
        {
            mapPublisher = mapFrame.GetComponent<StaticTFPublisher>();
            if (mapPublisher == null)
            {
                // A newly added component runs its own Start later, after rosConnector has been
                // assigned below; without that assignment its Start would log an error and disable
                // itself.
                mapPublisher = mapFrame.AddComponent<StaticTFPublisher>();
            }
            
            // Map 프레임은 보통 world에서 변환이 없거나 단위 변환
            StaticTFPublisher.StaticTransform mapTransform = new StaticTFPublisher.StaticTransform
            {
                parentFrame = "world",
                childFrame = "map",
                position = mapFrame.transform.position,
                rotation =mapFrame.transform.eulerAngles,
                convertCoordinates = convertCoordinates
            };
            
            mapPublisher.rosConnector = rosConnector;
            // The map pose is a one-time snapshot of the object's world position and Euler angles,
            // so moving the object later changes nothing until ResetTFTree runs. Entries are keyed
            // by child frame, so a rerun replaces the map entry rather than adding a second one. A
            // component that has not started yet sends the entry from its own Start instead of
            // here.
            mapPublisher.SetStaticTransform(mapTransform);
            Debug.Log("TFManager: Map frame configured");
        }
        else
        {
            Debug.LogWarning("TFManager: Map frame object not assigned");
        }
        
        // 2. Odom 프레임 설정
        if (odomFrame != null)
        {
            odomPublisher = odomFrame.GetComponent<TFPublisher>();
            if (odomPublisher == null)
            {
                odomPublisher = odomFrame.AddComponent<TFPublisher>();
            }
            
            // Each frame name must match the child of the link above and the parent of the link
            // below, so renaming one means renaming its neighbours too.
            odomPublisher.parentFrame = "map";
            odomPublisher.childFrame = "odom";
            odomPublisher.publishRate = publishRate;
            odomPublisher.convertCoordinates = convertCoordinates;
            // Set on every dynamic link, so after their first send these publishers send only when
            // their object has moved or turned past TFPublisher's change thresholds.
            odomPublisher.publishOnlyChanged = true;
            odomPublisher.rosConnector = rosConnector;
            
            Debug.Log("TFManager: Odom frame configured");
        }
        else
        {
            Debug.LogWarning("TFManager: Odom frame object not assigned");
        }
        
        // 3. Base link 프레임 설정
        if (baseLink != null)
        {
            baseLinkPublisher = baseLink.GetComponent<TFPublisher>();
            if (baseLinkPublisher == null)
            {
                baseLinkPublisher = baseLink.AddComponent<TFPublisher>();
            }
            
            baseLinkPublisher.parentFrame = "odom";
            baseLinkPublisher.childFrame = "base_link";
            baseLinkPublisher.publishRate = publishRate;
            baseLinkPublisher.convertCoordinates = convertCoordinates;
            baseLinkPublisher.publishOnlyChanged = true;
            baseLinkPublisher.rosConnector = rosConnector;
            
            Debug.Log("TFManager: Base link frame configured");
        }
        else
        {
            Debug.LogWarning("TFManager: Base link object not assigned");
        }
        
        // 4. 센서 프레임 설정
        sensorPublishers.Clear();
        // The list was cleared just before this loop, so each rerun rebuilds it instead of
        // appending duplicates; null slots are skipped and not counted.
        foreach (var sensor in sensorFrames)
        {
            if (sensor == null) continue;
            
            // Example: an object named "Front Lidar" gets the child frame "front_lidar_frame"; two
            // sensors whose names differ only in case or spaces map to the same frame name.
            string sensorFrameName = sensor.name.ToLower().Replace(" ", "_") + "_frame";
            TFPublisher publisher = sensor.GetComponent<TFPublisher>();
            
            if (publisher == null)
            {
                publisher = sensor.AddComponent<TFPublisher>();
            }
            
            // Every sensor is published as a child of base_link, regardless of where its object
            // sits in the Unity hierarchy.
            publisher.parentFrame = "base_link";
            publisher.childFrame = sensorFrameName;
            publisher.publishRate = publishRate;
            publisher.convertCoordinates = convertCoordinates;
            publisher.publishOnlyChanged = true;
            publisher.rosConnector = rosConnector;
            
            sensorPublishers.Add(publisher);
            
            Debug.Log($"TFManager: Sensor frame '{sensorFrameName}' configured");
        }
    }
    
    /// <summary>
    /// TF 트리 시각화 (디버깅용)
    /// </summary>
    void OnDrawGizmos()
    {
        // Draws in play mode only, without checking debugMode; the lines join the objects' world
        // positions, not the values that were published.
        if (!visualizeTFTree || !Application.isPlaying) return;
        
        // 트리 구조 시각화
        if (mapFrame != null && odomFrame != null)
        {
            Gizmos.color = Color.green;
            Gizmos.DrawLine(mapFrame.transform.position, odomFrame.transform.position);
        }
        
        if (odomFrame != null && baseLink != null)
        {
            Gizmos.color = Color.blue;
            Gizmos.DrawLine(odomFrame.transform.position, baseLink.transform.position);
        }
        
        if (baseLink != null)
        {
            // Red lines go from base_link to each non-null sensor object.
            Gizmos.color = Color.red;
            foreach (var sensor in sensorFrames)
            {
                if (sensor != null)
                {
                    Gizmos.DrawLine(baseLink.transform.position, sensor.transform.position);
                }
            }
        }
    }
    
    /// <summary>
    /// GUI에 정보 표시 (디버깅용)
    /// </summary>
    void OnGUI()
    {
        if (!debugMode) return;
        
        // Fixed panel on the left edge, 250 pixels down, 300 by 300.
        GUILayout.BeginArea(new Rect(10, 250, 300, 300));
        GUILayout.BeginVertical("box");
        
        GUILayout.Label("TF Tree Status");
        GUILayout.Label($"Map Frame: {(mapPublisher != null ? "Active" : "Not configured")}");
        GUILayout.Label($"Odom Frame: {(odomPublisher != null ? "Active" : "Not configured")}");
        GUILayout.Label($"Base Link: {(baseLinkPublisher != null ? "Active" : "Not configured")}");
        GUILayout.Label($"Sensor Frames: {sensorPublishers.Count} active");
        
        // Complete needs all three main links plus at least one sensor, so a tree with no sensors
        // shows Incomplete.
        bool isComplete = mapPublisher != null && odomPublisher != null && 
                         baseLinkPublisher != null && sensorPublishers.Count > 0;
        
        GUI.color = isComplete ? Color.green : Color.yellow;
        GUILayout.Label($"TF Tree Status: {(isComplete ? "Complete" : "Incomplete")}");
        // GUI.color is shared state, so resetting it to white keeps the green or yellow tint off
        // GUI drawn afterwards.
        GUI.color = Color.white;
        
        GUILayout.EndVertical();
        GUILayout.EndArea();
    }
    
    /// <summary>
    /// TF 트리 재설정 (수동 호출용)
    /// </summary>
    [ContextMenu("Reset TF Tree")]
    public void ResetTFTree()
    {
        Debug.Log("TFManager: Manually resetting TF tree");
        // Reconfigures existing components in place: publishers added earlier stay, and the sensor
        // list is rebuilt.
        SetupTFTree();
    }
}
