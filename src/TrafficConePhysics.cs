/*
 * Knocks a traffic cone away once when a tagged object strikes it hard enough. Awake ensures a
 * Rigidbody exists, starting it kinematic if one had to be added. OnCollisionEnter filters by the
 * one-shot flag, then by tag, then by impulse size, and passes the direction away from the first
 * contact point to ApplyHitForces. That method makes the body dynamic and applies a scaled push, a
 * small lift and a random spin. After the first hit, later collisions are ignored until ResetCone
 * clears the flag.
 */
using UnityEngine;

public class TrafficConePhysics : MonoBehaviour
{
    [Header("충돌 설정")]
    [SerializeField] private float hitForce = 5f;        // 충돌 시 가해지는 힘
    [SerializeField] private float upwardForce = 1f;     // 위로 띄우는 힘
    [SerializeField] private float torqueForce = 2f;     // 회전력
    
    [Header("충돌 감지 설정")]
    [SerializeField] private float minImpactForce = 0.5f; // 최소 충돌 감지 임계값
    /// <summary>
    /// An entry of "Untagged" makes every tag match in ShouldReactTo, and an empty array also
    /// accepts all tags.
    /// </summary>
    [SerializeField] private string[] collideTags = new string[] { "Player", "Vehicle", "Robot" }; // 이 태그들에 충돌 반응

    private Rigidbody rb;
    private Collider coll;
    /// <summary>
    /// Set on the first accepted hit and cleared only by ResetCone, so each cone reacts once.
    /// </summary>
    private bool hasBeenHit = false;

    void Awake()
    {
        // 컴포넌트 가져오기
        rb = GetComponent<Rigidbody>();
        coll = GetComponent<Collider>();
        
        // Rigidbody가 없으면 추가
        if (rb == null)
        {
            rb = gameObject.AddComponent<Rigidbody>();
            rb.isKinematic = true; // 초기에는 이동하지 않도록 설정
        }
    }

    void OnCollisionEnter(Collision collision)
    {
        // 이미 충돌했으면 다시 처리하지 않음
        if (hasBeenHit)
            return;

        // 지정된 태그에 해당하는지 확인
        if (!ShouldReactTo(collision.gameObject.tag))
            return;

        // 충돌력이 임계값 이상인지 확인
        if (collision.impulse.magnitude < minImpactForce)
            return;

        // 힘을 가해지는 방향 계산 (충돌면의 법선 방향)
        Vector3 direction = transform.position - collision.contacts[0].point;
        direction.Normalize();
        
        // 물리적 반응 적용
        ApplyHitForces(direction, collision.impulse.magnitude);
    }

    private void ApplyHitForces(Vector3 direction, float impactForce)
    {
        hasBeenHit = true;
        
        if (rb.isKinematic)
        {
            rb.isKinematic = false; // 물리 시뮬레이션 활성화
        }
        
        // 충돌 강도에 비례하여 힘 조절 (기본 hitForce에 충격량 반영)
        float scaledForce = hitForce * Mathf.Clamp(impactForce, 1f, 10f);
        
        // 직선 충격 + 약간의 상승력
        rb.AddForce(direction * scaledForce + Vector3.up * upwardForce, ForceMode.Impulse);
        
        // 랜덤한 회전력 추가
        rb.AddTorque(
            Random.Range(-1f, 1f) * torqueForce,
            Random.Range(-1f, 1f) * torqueForce,
            Random.Range(-1f, 1f) * torqueForce,
            ForceMode.Impulse
        );
    }
    
    private bool ShouldReactTo(string tag)
    {
        // 태그가 비어있으면 모든 태그에 반응
        if (collideTags.Length == 0)
            return true;
            
        foreach (string collideTag in collideTags)
        {
            if (tag == collideTag || collideTag == "Untagged")
                return true;
        }
        
        return false;
    }
    
    // 필요에 따라 외부에서 호출할 수 있는 메서드
    public void ResetCone()
    {
        // Clears only the flag; the Rigidbody stays dynamic and keeps its current position and
        // motion.
        hasBeenHit = false;
    }
}
