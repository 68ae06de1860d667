using System.Collections.Generic;
using UnityEngine;

public class NodeBasedLaneCollider : MonoBehaviour
{
    [Header("차선 설정")]
    public int nodeCount = 20;           // 차선을 분할할 노드 수
    public float colliderRadius = 0.1f;   // 차선 폭(콜라이더 반경)
    public float heightOffset = 0.05f;     // 도로 위 약간 띄우기
    
    [Header("시각화 설정")]
    public bool visualizeNodes = true;
    public Color nodeColor = Color.red;
    public float nodeSize = 0.1f;
    
    // 생성된 노드와 콜라이더를 담을 리스트
    [SerializeField] private List<GameObject> nodes = new List<GameObject>();
    [SerializeField] private List<GameObject> colliders = new List<GameObject>();
    
    // 에디터에서 Scene 뷰에 시각화
    void OnDrawGizmosSelected()
    {
        if (visualizeNodes)
        {
            Gizmos.color = nodeColor;
            foreach (var node in nodes)
            {
                if (node != null)
                {
                    Gizmos.DrawSphere(node.transform.position, nodeSize);
                }
            }
            
            // 노드 간 연결선
            for (int i = 0; i < nodes.Count - 1; i++)
            {
                if (nodes[i] != null && nodes[i+1] != null)
                {
                    Gizmos.DrawLine(nodes[i].transform.position, nodes[i+1].transform.position);
                }
            }
        }
    }
    
    // 에디터에서 노드 생성
    public void GenerateNodes()
    {
        // 기존 노드 제거
        foreach (var node in nodes)
        {
            if (node != null)
            {
                DestroyImmediate(node);
            }
        }
        nodes.Clear();
        
        // 부모 오브젝트 생성
        GameObject nodesParent = new GameObject("Lane_Nodes");
        nodesParent.transform.parent = transform;
        nodesParent.transform.localPosition = Vector3.zero;
        
        // 현재 위치를 기준으로 시작점 설정
        Vector3 startPosition = transform.position;
        
        // 노드 생성
        for (int i = 0; i < nodeCount; i++)
        {
            // 노드 생성
            GameObject node = new GameObject($"Node_{i}");
            node.transform.parent = nodesParent.transform;
            
            // 간단한 직선 차선 예시 (실제 구현에서는 더 복잡한 경로를 설정할 수 있음)
            node.transform.position = startPosition + new Vector3(i * 0.5f, heightOffset, 0);
            nodes.Add(node);
        }
        
        Debug.Log($"{nodeCount}개의 노드가 생성되었습니다.");
    }
    
    // 에디터에서 콜라이더 생성
    public void GenerateColliders()
    {
        if (nodes.Count < 2)
        {
            Debug.LogWarning("노드가 부족합니다. 먼저 노드를 생성합니다.");
            GenerateNodes();
        }
        
        // 기존 콜라이더 제거
        foreach (var col in colliders)
        {
            if (col != null)
            {
                DestroyImmediate(col);
            }
        }
        colliders.Clear();
        
        // 부모 오브젝트 생성
        GameObject collidersParent = new GameObject("Lane_Colliders");
        collidersParent.transform.parent = transform;
        collidersParent.transform.localPosition = Vector3.zero;
        
        // 각 노드 사이에 콜라이더 생성
        for (int i = 0; i < nodes.Count - 1; i++)
        {
            if (nodes[i] == null || nodes[i+1] == null)
                continue;
                
            // 두 노드 사이의 중간점에 콜라이더 생성
            Vector3 startPos = nodes[i].transform.position;
            Vector3 endPos = nodes[i+1].transform.position;
            Vector3 midPoint = (startPos + endPos) / 2;
            
            // 두 노드 사이의 거리
            float distance = Vector3.Distance(startPos, endPos);
            
            // 콜라이더 생성
            GameObject laneCollider = new GameObject($"LaneCollider_{i}");
            laneCollider.transform.parent = collidersParent.transform;
            laneCollider.transform.position = midPoint;
            
            // 콜라이더 방향 설정 (두 노드를 바라보도록)
            laneCollider.transform.rotation = Quaternion.LookRotation((endPos - startPos).normalized);
            
            // 태그 설정
            laneCollider.tag = "LaneLine";
            
            // 캡슐 콜라이더 추가 (Z축으로 누워있는 형태)
            CapsuleCollider capsuleCollider = laneCollider.AddComponent<CapsuleCollider>();
            capsuleCollider.radius = colliderRadius;
            capsuleCollider.height = distance;
            capsuleCollider.direction = 2; // Z축 방향으로 설정
            capsuleCollider.isTrigger = true;
            
            // 생성된 콜라이더 목록에 추가
            colliders.Add(laneCollider);
        }
        
        Debug.Log($"{colliders.Count}개의 콜라이더가 생성되었습니다.");
    }
    
    // 현재 노드 위치에서 차선 중앙선 조정
    public void ArrangeNodesInEditor()
    {
        if (nodes.Count < 2)
        {
            GenerateNodes();
        }
        
        // 에디터에서 노드들의 위치는 사용자가 직접 조정할 수 있음
        Debug.Log("Scene 뷰에서 각 노드의 위치를 수동으로 조정한 후 '콜라이더 생성' 버튼을 눌러주세요.");
    }
    
    // 차선 콜라이더 테스트
    public void TestColliders()
    {
        Debug.Log("차선 콜라이더 테스트: 모든 콜라이더가 'LaneLine' 태그를 가지고 있으며, 트리거로 설정되어 있습니다.");
        
        foreach (var col in colliders)
        {
            if (col != null)
            {
                CapsuleCollider collider = col.GetComponent<CapsuleCollider>();
                if (collider != null && !collider.isTrigger)
                {
                    Debug.LogWarning($"{col.name}의 콜라이더가 트리거가 아닙니다!");
                }
                
                if (!col.CompareTag("LaneLine"))
                {
                    Debug.LogWarning($"{col.name}에 'LaneLine' 태그가 없습니다!");
                }
            }
        }
    }
} 
