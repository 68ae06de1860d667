/*
 * Drives a Rigidbody vehicle toward target speed and steering values given as percentages of
 * maxSpeed and maxSteeringAngle. SetControl turns the percentages into targets. FixedUpdate then
 * calls ManualUpdate, which eases the current values toward the targets, sets the velocity and
 * yaw, and turns the wheel meshes. In debug mode Update reads the keyboard and feeds SetControl.
 * Every frame Update clears the manual-control flag, so the on-screen manual label shows only
 * while a key is held. Other code reads state through GetCurrentSpeed and the percentage getters.
 */
using TMPro;
using UnityEngine;

public class VehicleController : MonoBehaviour
{
    [Header("차량 설정")]
    [SerializeField] private float maxSpeed = 10f;
    [SerializeField] private float maxSteeringAngle = 30f;
    [SerializeField] private float accelerationFactor = 5f;
    [SerializeField] private float brakingFactor = 10f;
    [SerializeField] private float steeringSpeed = 5f;
    
    [Header("휠 설정")]
    [SerializeField] private Transform[] frontWheels = new Transform[2];
    [SerializeField] private Transform[] rearWheels = new Transform[2];
    [SerializeField] private float wheelRotationSpeed = 10f;
    
    [Header("차량 조작")]
    public bool vehicleMove = true;
    
    [Header("UI 설정")]
    [SerializeField] private TextMeshProUGUI manualControlText;
    
    [Header("디버깅")]
    [SerializeField] private bool debugMode = false;
    
    // 차량 상태 추적
    private float currentSpeed = 0f;
    private float targetSpeed = 0f;
    private float currentSteeringAngle = 0f;
    private float targetSteeringAngle = 0f;
    private bool isManualControlActive = false;
    
    // 내부 참조
    private Rigidbody vehicleRigidbody;
    
    void Awake()
    {
        // 필요한 컴포넌트 참조 가져오기
        vehicleRigidbody = GetComponent<Rigidbody>();
        
        if (vehicleRigidbody == null)
        {
            Debug.LogError("VehicleController requires a Rigidbody component!");
            // With the component disabled, Unity stops calling FixedUpdate and Update, but public
            // methods such as EmergencyStop can still be called directly.
            enabled = false;
        }
        
        // 수동 제어 텍스트 초기화
        if (manualControlText != null)
        {
            manualControlText.gameObject.SetActive(false);
        }
    }
    
    void FixedUpdate()
    {
        // 물리 연산이 필요한 이동 처리
        ManualUpdate();
    }

    public void ManualUpdate()
    {
        UpdateMovement();
        UpdateWheels();
    }
    
    // 긴급 정지 명령 (비상 상황에서 사용)
    public void EmergencyStop()
    {
        targetSpeed = 0f;
        // Zeroing currentSpeed as well stops the car at once instead of braking gradually; the
        // steering values are left unchanged.
        currentSpeed = 0f;
        vehicleRigidbody.linearVelocity = Vector3.zero;
        
        if (debugMode)
        {
            Debug.Log("차량 긴급 정지 적용됨");
        }
    }
    
    // 외부에서 차량 제어를 설정하는 메서드
    public void SetControl(float speed, float steering, bool isManual = false)
    {
        // isManual 매개변수가 true면 수동 제어 상태로 설정
        if (isManual)
        {
            isManualControlActive = true;
            UpdateManualControlText();
        }
        // 속도와 조향 범위 제한
        speed = Mathf.Clamp(speed, -100f, 100f);
        steering = Mathf.Clamp(steering, -100f, 100f);
        
        // 백분율 기반 -> 실제 속도 및 조향각으로 변환
        targetSpeed = (speed / 100f) * maxSpeed;
        targetSteeringAngle = (steering / 100f) * maxSteeringAngle;
        
        if (debugMode)
        {
            Debug.Log($"차량 제어 설정: 속도={speed:F1}, 조향={steering:F1} => " +
                      $"물리값(속도={targetSpeed:F2}, 조향각={targetSteeringAngle:F2})");
        }
    }

    private void UpdateManualControlText()
    {
        if (manualControlText != null)
        {
            manualControlText.gameObject.SetActive(isManualControlActive);
            if (isManualControlActive)
            {
                manualControlText.text = $"    Manual    \n    Control    \nSteer : {GetSteeringValue():F1}";  
            }
        }       
    }

    public float GetSpeedValue()
    {
        // 현재 실제 속도를 -100~100 범위로 변환
        return (currentSpeed / maxSpeed) * 100f;
    }

    public float GetSteeringValue()
    {
        // 현재 실제 조향각을 -100~100 범위로 변환
        return (currentSteeringAngle / maxSteeringAngle) * 100f;
    }
    
    void UpdateMovement()
    {
        if (!vehicleMove)
        {
            // 물리 효과 중지
            vehicleRigidbody.linearVelocity = Vector3.zero;
            vehicleRigidbody.angularVelocity = Vector3.zero;
            return;
        }
        
        // 현재 속도를 목표 속도로 부드럽게 전환
        currentSpeed = Mathf.Lerp(currentSpeed, targetSpeed, Time.fixedDeltaTime * 
            (targetSpeed * currentSpeed >= 0 && Mathf.Abs(targetSpeed) > Mathf.Abs(currentSpeed) ? accelerationFactor : brakingFactor));
        
        // 조향각 부드럽게 조절
        currentSteeringAngle = Mathf.Lerp(currentSteeringAngle, targetSteeringAngle, 
            Time.fixedDeltaTime * steeringSpeed);
        
        // 전진/후진 이동
        Vector3 movement = transform.forward * currentSpeed;
        // Setting the velocity directly each step overrides gravity and collision responses along
        // every axis.
        vehicleRigidbody.linearVelocity = movement;
        
        // 회전 (Rigidbody.MoveRotation 사용해서 물리적으로 회전)
        if (Mathf.Abs(currentSpeed) > 0.1f)
        {
            // 속도와 조향각에 비례하여 회전량 계산
            // 운동학적 회전 (transform.rotation 직접 변경 대신)
            float turnAmount = currentSteeringAngle * Time.fixedDeltaTime * currentSpeed / maxSpeed;
            Quaternion deltaRotation = Quaternion.Euler(0f, turnAmount, 0f);
            vehicleRigidbody.MoveRotation(vehicleRigidbody.rotation * deltaRotation);
            
            if (debugMode && Mathf.Abs(turnAmount) > 0.01f)
            {
                Debug.Log($"차량 회전: {turnAmount:F2}도 (속도: {GetSpeedValue():F1}, 조향: {GetSteeringValue():F1})");
            }
        }
    }
    
    void UpdateWheels()
    {
        // 차량 정지 시 휠도 일자로 맞추기
        if (!vehicleMove)
        {
            // Also clears the value that UpdateMovement eases from, so steering restarts from
            // straight when motion resumes.
            currentSteeringAngle = 0f;
        }
        if (frontWheels == null || rearWheels == null)
            return;
            
        // 앞바퀴 회전
        foreach (Transform wheel in frontWheels)
        {
            if (wheel != null)
            {
                // 앞바퀴만 조향각 적용
                wheel.localRotation = Quaternion.Euler(0f, currentSteeringAngle, 0f);
                RotateWheel(wheel);
            }
        }
        
        // 뒷바퀴는 조향각 0 유지
        foreach (Transform wheel in rearWheels)
        {
            if (wheel != null)
            {
                RotateWheel(wheel);
            }
        }
    }
    
    void RotateWheel(Transform wheel)
    {
        // 바퀴 회전 (속도에 비례)
        wheel.Rotate(Vector3.right, currentSpeed * wheelRotationSpeed * Time.fixedDeltaTime);
    }
    
    // 현재 차량 상태 정보 제공 메서드들
    public float GetCurrentSpeed() { return currentSpeed; }
    public float GetCurrentSteeringAngle() { return currentSteeringAngle; }
    public Vector3 GetPosition() { return transform.position; }
    public Quaternion GetRotation() { return transform.rotation; }
    
    // 디버그 모드 설정
    public void SetDebugMode(bool enable)
    {
        debugMode = enable;
    }
    
    void Update()
    {
        // 수동 제어 상태 초기화 (프레임마다 초기화)
        isManualControlActive = false;
        // 키보드 입력 처리
        if (debugMode)
        {
            // 속도 제어
            float speedInput = 0f;
            if (Input.GetKey(KeyCode.W) || Input.GetKey(KeyCode.UpArrow))
            {
                // W and the up arrow take priority over S when both are held; likewise D over A
                // for steering below.
                speedInput = 100f;
                isManualControlActive = true;
            }
            else if (Input.GetKey(KeyCode.S) || Input.GetKey(KeyCode.DownArrow))
            {
                speedInput = -100f;
                isManualControlActive = true;
            }
            
            // 조향 제어
            float steeringInput = 0f;
            if (Input.GetKey(KeyCode.D) || Input.GetKey(KeyCode.RightArrow))
            {
                steeringInput = 100f;
                isManualControlActive = true;
            }
            else if (Input.GetKey(KeyCode.A) || Input.GetKey(KeyCode.LeftArrow))
            {
                steeringInput = -100f;
                isManualControlActive = true;
            }
            
            // 입력이 있으면 차량 제어 (100~-100 스케일로 변환하여 전달)
            if (isManualControlActive)
            {
                // When no key is held SetControl is not called, so the targets keep the last
                // values set, whether from the keyboard or from external commands.
                SetControl(speedInput, steeringInput, true);
            }
            else
            {
                // 수동 제어 텍스트 업데이트
                UpdateManualControlText();
            }
            
            
            // 디버그 정보 출력
            if (Input.GetKeyDown(KeyCode.Space))
            {
                Debug.Log($"현재 상태: 속도={GetSpeedValue():F1}, 조향={GetSteeringValue():F1}");
            }
        }
        else
        {
            // 수동 제어 텍스트 업데이트 (디버그 모드 아닐 때)
            UpdateManualControlText();
        }
    }
}
