/*
 * Forwards this object's collisions to the first CollisionDetector found on it or its children. If
 * there is none, a warning is logged at start and collisions are dropped.
 */
using UnityEngine;

public class CollisionRelay : MonoBehaviour
{
    private CollisionDetector childDetector;

    void Start()
    {
        // 자식 오브젝트에서 CollisionDetector를 찾아서 저장
        childDetector = GetComponentInChildren<CollisionDetector>();
        if (childDetector == null)
        {
            Debug.LogWarning("자식 오브젝트에서 CollisionDetector를 찾을 수 없습니다!");
        }
    }

    void OnCollisionEnter(Collision collision)
    {
        if (childDetector != null)
        {
            // parent 자기 자신
            // collision 충돌 객체

            childDetector.ProcessCollision(collision);
        }
    }
}
