/*
 * Makes a vehicle drive forward and back when one chosen object enters a trigger collider, and
 * changes a traffic light's per-light durations at the same moment. Start prepares the collider
 * and stores the chosen object's instance ID, and OnTriggerEnter compares every entering collider
 * against that ID. A match starts the MoveVehicle coroutine. The isTriggered, isMoving and
 * shouldStopMoving flags are shared by the trigger handler, the coroutine and StopVehicleMovement
 * to block re-entry and to end motion. When repeat triggers are allowed, a cooldown at the end of
 * the coroutine clears isTriggered.
 */
using UnityEngine;
using System.Collections;

public class ObjectTriggerVehicleMovement : MonoBehaviour
{
    [Header("트리거 설정")]
    [SerializeField]
    private GameObject triggerObject;
    
    [SerializeField]
    private GameObject triggerCollider;
    
    [SerializeField]
    private float triggerCooldown = 1.0f;
    
    [SerializeField]
    private bool canTriggerMultipleTimes = false;
    
    [Header("차량 설정")]
    [SerializeField]
    private GameObject targetVehicle;
    
    [SerializeField]
    private float forwardDuration = 3.0f;
    
    [SerializeField]
    private float backwardDuration = 3.0f;
    
    [SerializeField]
    private float moveSpeed = 5.0f;
    
    [SerializeField]
    private bool infiniteMovement = true;
    
    [SerializeField]
    private float pauseDuration = 0.5f;
    
    [Header("신호등 설정")]
    [SerializeField]
    private TrafficLight targetTrafficLight;
    
    [Header("디버깅")]
    [SerializeField]
    private bool debugMode = false;
    
    /// <summary>
    /// Stays true after a trigger unless the cooldown or StopVehicleMovement clears it.
    /// </summary>
    private bool isTriggered = false;
    /// <summary>
    /// True from the coroutine's first step until the vehicle is stopped, which blocks new triggers
    /// meanwhile.
    /// </summary>
    private bool isMoving = false;
    /// <summary>
    /// Polled by MoveVehicle between steps, so motion ends at the next check rather than at once.
    /// </summary>
    private bool shouldStopMoving = false;
    private VehicleController vehicleController;
    private Collider colliderComponent;
    /// <summary>
    /// Stays at -1 when no trigger object is assigned, and then OnTriggerEnter never matches
    /// anything.
    /// </summary>
    private int triggerObjectId = -1;  // 트리거 오브젝트의 인스턴스 ID

    /// <summary>
    /// StopVehicleMovement also calls this, so the flags and ID are reset and ValidateReferences
    /// runs again.
    /// </summary>
    private void Start()
    {
        // 초기화 수행
        isTriggered = false;
        isMoving = false;
        triggerObjectId = -1; // 초기값 설정
        
        // Runs before the ID is captured so that the collider exists and is a trigger before any
        // entry can arrive.
        ValidateReferences();
        
        // 지정된 오브젝트의 ID 저장
        if (triggerObject != null)
        {
            triggerObjectId = triggerObject.GetInstanceID();
        }
    }

    private void ValidateReferences()
    {
        if (triggerObject == null)
        {
            Debug.LogError("ObjectTriggerVehicleMovement: 트리거할 오브젝트가 설정되지 않았습니다.");
        }

        if (triggerCollider == null)
        {
            triggerCollider = gameObject;
            Debug.Log("ObjectTriggerVehicleMovement: 트리거 콜라이더가 설정되지 않아 현재 오브젝트를 사용합니다.");
        }

        // 콜라이더 컴포넌트 확인
        colliderComponent = triggerCollider.GetComponent<Collider>();
        if (colliderComponent == null)
        {
            colliderComponent = triggerCollider.AddComponent<BoxCollider>();
            Debug.Log("ObjectTriggerVehicleMovement: 트리거 콜라이더에 콜라이더 컴포넌트가 없어서 BoxCollider를 추가했습니다.");
        }

        // 콜라이더가 트리거인지 확인하고 설정
        if (!colliderComponent.isTrigger)
        {
            colliderComponent.isTrigger = true;
            Debug.Log("ObjectTriggerVehicleMovement: 콜라이더를 트리거로 설정했습니다.");
        }

        if (targetVehicle == null)
        {
            Debug.LogError("ObjectTriggerVehicleMovement: 대상 차량이 설정되지 않았습니다.");
            enabled = false;
        }
        else
        {
            // VehicleController가 있는 차량은 그것으로 움직임
            vehicleController = targetVehicle.GetComponent<VehicleController>();
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        // 활성화되지 않은 상태이면 무시
        if (!gameObject.activeSelf)
        {
            return;
        }
        
        // 이미 이동 중이거나 트리거됐고 다시 트리거할 수 없으면 무시
        if (isMoving || (isTriggered && !canTriggerMultipleTimes))
        {
            return;
        }

        // 지정된 오브젝트와 충돌했는지 확인
        if (triggerObjectId != -1 && other.gameObject.GetInstanceID() == triggerObjectId)
        {
            // 자동차 이동 시작
            isTriggered = true;
            shouldStopMoving = false;
            // Sets light indexes 0 and 1 to a tiny duration and index 2 to a very large one. This
            // needs targetTrafficLight to be assigned.
            targetTrafficLight.lightDuration[0] = 0.0001f;
            targetTrafficLight.lightDuration[1] = 0.0001f;
            targetTrafficLight.lightDuration[2] = 1e25f;
            if (debugMode)
            {
                Debug.Log("ObjectTriggerVehicleMovement: 지정된 오브젝트 '" + triggerObject.name + "'가 트리거에 들어왔습니다. 차량 '" + targetVehicle.name + "' 이동 시작");
            }
            
            // The coroutine belongs to this component and stops if its GameObject is deactivated.
            StartCoroutine(MoveVehicle());
        }
    }

    /// <summary>
    /// Sets the stop flag and then re-runs Start, which clears isTriggered and isMoving. The next
    /// entry can then trigger again even when canTriggerMultipleTimes is false. The running
    /// coroutine only sees the flag at its next check.
    /// </summary>
    public void StopVehicleMovement()
    {
        shouldStopMoving = true;
        Start();
    }
    
    private IEnumerator MoveVehicle()
    {
        // 대상 차량이 설정되지 않았으면 중단
        if (targetVehicle == null)
        {
            yield break;
        }
        
        isMoving = true;
        
        // A do-while, so one cycle always runs before infiniteMovement is checked.
        do
        {
            if (vehicleController != null)
            {
                // VehicleController 방식 사용 (물리 엔진 기반)
                if (debugMode)
                {
                    Debug.Log($"ObjectTriggerVehicleMovement: 차량 '{targetVehicle.name}'을(를) 앞으로 {forwardDuration}초 동안 이동합니다.");
                }
                
                // 앞으로 이동
                vehicleController.SetControl(moveSpeed, 0, false);
                yield return new WaitForSeconds(forwardDuration);
                
                // 일시 정지
                vehicleController.SetControl(0, 0, false);
                yield return new WaitForSeconds(pauseDuration);
                
                // 일시 정지 중에도 확인
                if (shouldStopMoving) break;
                
                if (debugMode)
                {
                    Debug.Log($"ObjectTriggerVehicleMovement: 차량 '{targetVehicle.name}'을(를) 뒤로 {backwardDuration}초 동안 이동합니다.");
                }
                
                // 뒤로 이동
                vehicleController.SetControl(-moveSpeed, 0, false);
                yield return new WaitForSeconds(backwardDuration);
                
                // 일시 정지
                vehicleController.SetControl(0, 0, false);
                yield return new WaitForSeconds(pauseDuration);
            }
            else
            {
                // 직접 Transform 방식 사용
                Rigidbody rb = targetVehicle.GetComponent<Rigidbody>();
                bool useRigidbody = rb != null;
                
                // The direction is captured once per cycle and the backward leg reuses it. For
                // example, with moveSpeed 5 and both durations 3, the vehicle moves about 15 units
                // out and 15 back, even if it turns in between.
                Vector3 forwardDir = targetVehicle.transform.forward;
                float timer = 0f;
                
                // 앞으로 이동
                while (timer < forwardDuration)
                {
                    // 중지 신호 확인
                    if (shouldStopMoving) break;
                    
                    // The timer is checked before this frame's step is added, so the last frame
                    // can overshoot the duration by up to one frame's deltaTime.
                    timer += Time.deltaTime;
                    
                    if (useRigidbody)
                    {
                        // Velocity is written every frame, which overrides drag and collision
                        // responses on each frame.
                        rb.linearVelocity = forwardDir * moveSpeed;
                    }
                    else
                    {
                        targetVehicle.transform.position += forwardDir * moveSpeed * Time.deltaTime;
                    }
                    
                    yield return null;
                }
                
                // 중지 신호 확인
                if (shouldStopMoving) break;
                
                // 일시 정지
                if (useRigidbody)
                {
                    // Only the Rigidbody needs zeroing, because the transform path moves the
                    // vehicle only inside the loop.
                    rb.linearVelocity = Vector3.zero;
                }
                
                yield return new WaitForSeconds(pauseDuration);
                
                // 중지 신호 확인
                if (shouldStopMoving) break;
                
                // 뒤로 이동
                timer = 0f;
                while (timer < backwardDuration)
                {
                    // 중지 신호 확인
                    if (shouldStopMoving) break;
                    
                    timer += Time.deltaTime;
                    
                    if (useRigidbody)
                    {
                        rb.linearVelocity = -forwardDir * moveSpeed;
                    }
                    else
                    {
                        targetVehicle.transform.position -= forwardDir * moveSpeed * Time.deltaTime;
                    }
                    
                    yield return null;
                }
                
                // 중지 신호 확인
                if (shouldStopMoving) break;
                
                // 일시 정지
                if (useRigidbody)
                {
                    rb.linearVelocity = Vector3.zero;
                }
                
                yield return new WaitForSeconds(pauseDuration);
                
                // 중지 신호 확인
                if (shouldStopMoving) break;
            }
        }
        while (infiniteMovement && !shouldStopMoving); // 중지 신호가 있으면 루프 종료
        
        // 차량 정지
        if (vehicleController != null)
        {
            vehicleController.SetControl(0, 0, false);
        }
        else
        {
            Rigidbody rb = targetVehicle.GetComponent<Rigidbody>();
            if (rb != null)
            {
                rb.linearVelocity = Vector3.zero;
            }
        }
        
        isMoving = false;
        
        // 다시 트리거할 수 있으면 쿨다운 후 초기화
        if (canTriggerMultipleTimes)
        {
            yield return new WaitForSeconds(triggerCooldown);
            isTriggered = false;
            
            if (debugMode)
            {
                Debug.Log("ObjectTriggerVehicleMovement: 트리거 쿨다운 완료. 다시 트리거 가능");
            }
        }
    }

    // 기즈모로 트리거 영역 시각화
    private void OnDrawGizmos()
    {
        // 트리거 콜라이더 시각화
        if (triggerCollider != null)
        {
            Gizmos.color = Color.yellow;
            Collider col = triggerCollider.GetComponent<Collider>();
            
            // 콜라이더 형태에 따라 다른 기즈모 표시
            if (col != null && col is BoxCollider boxCol)
            {
                // Uses the collider object's local matrix so the box shows its rotation and scale.
                // The matrix is then restored so later gizmos draw in world space.
                Matrix4x4 originalMatrix = Gizmos.matrix;
                Gizmos.matrix = triggerCollider.transform.localToWorldMatrix;
                Gizmos.DrawWireCube(boxCol.center, boxCol.size);
                Gizmos.matrix = originalMatrix;
            }
            else
            {
                // 다른 콜라이더 타입은 간단하게 구체로 표시
                Gizmos.DrawWireSphere(triggerCollider.transform.position, 1.0f);
            }
        }
        
        // 지정된 트리거 오브젝트 시각화
        if (triggerObject != null && triggerCollider != null)
        {
            Gizmos.color = Color.green;
            Gizmos.DrawLine(triggerObject.transform.position, triggerCollider.transform.position);
        }
        
        // 대상 차량 경로 시각화
        if (targetVehicle != null)
        {
            Gizmos.color = Color.blue;
            Gizmos.DrawWireSphere(targetVehicle.transform.position, 0.5f);
            Gizmos.DrawRay(targetVehicle.transform.position, targetVehicle.transform.forward * 2.0f);
            
            // 트리거에서 차량까지 연결선
            if (triggerCollider != null)
            {
                Gizmos.color = Color.cyan;
                Gizmos.DrawLine(triggerCollider.transform.position, targetVehicle.transform.position);
            }
        }
    }
}
