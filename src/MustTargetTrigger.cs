/*
 * Sets a flag the first time the assigned target object enters this object's trigger collider;
 * IsTargetPassed reports it, and nothing here clears it again.
 */
using UnityEngine;

public class MustTargetTrigger : MonoBehaviour
{
    [Header("Target Settings")]
    [SerializeField] private GameObject targetObject;

    private bool checkMustTarget;

    void Start()
    {
        if (targetObject == null)
        {
            Debug.LogWarning("타겟 오브젝트가 설정되지 않았습니다!");
        }
        
        // Collider가 없는 경우 경고
        if (GetComponent<Collider>() == null)
        {
            Debug.LogWarning("이 스크립트는 Collider와 함께 사용해야 합니다.");
        }
    }

    void OnTriggerEnter(Collider other)
    {
        // Compares against the GameObject that owns the entering collider, so a collider on a
        // child of the target does not count.
        if (other.gameObject == targetObject)
        {
            checkMustTarget = true;
            Debug.Log("타겟 오브젝트와 충돌했습니다.");
        }
    }

    // 외부에서 타겟 도달 여부를 확인하기 위한 메서드
    public bool IsTargetPassed()
    {
        return checkMustTarget;
    }
}
