using UnityEngine;

public class IMUSensor : MonoBehaviour
{
    [Header("ROS 설정")]
    [SerializeField] private ROSConnector rosConnector;
    
    [Header("IMU 설정")]
    [SerializeField] private string frameId = "imu_frame";
    [SerializeField] private float updateRate = 100f; // Hz
    
    [Header("노이즈 설정")]
    [SerializeField] private bool addNoise = true;
    [SerializeField] private float linearAccelerationNoise = 0.01f;
    [SerializeField] private float angularVelocityNoise = 0.001f;
    [SerializeField] private float orientationNoise = 0.001f;
    
    private Vector3 previousVelocity;
    private Vector3 previousAngularVelocity;
    private float timeSinceLastUpdate = 0f;
    private Rigidbody vehicleRigidbody;
    
    void Start()
    {
        // ROS 연결 확인
        if (rosConnector == null)
        {
            rosConnector = GetComponentInParent<ROSConnector>();
        }
        
        if (rosConnector == null)
        {
            Debug.LogError("IMUSensor requires a ROSConnector component in parent!");
            enabled = false;
            return;
        }
        
        // Rigidbody 참조 가져오기
        vehicleRigidbody = GetComponentInParent<Rigidbody>();
        if (vehicleRigidbody == null)
        {
            Debug.LogWarning("IMUSensor could not find a Rigidbody in parent. IMU data may be limited.");
        }
        
        // 초기 값 저장
        previousVelocity = vehicleRigidbody != null ? vehicleRigidbody.linearVelocity : Vector3.zero;
        previousAngularVelocity = vehicleRigidbody != null ? vehicleRigidbody.angularVelocity : Vector3.zero;
    }
    
    void FixedUpdate()
    {
        // 정해진 업데이트 비율에 맞춰 IMU 데이터 수집
        timeSinceLastUpdate += Time.fixedDeltaTime;
        
        if (timeSinceLastUpdate >= (1.0f / updateRate))
        {
            if (rosConnector != null && rosConnector.IsConnected())
            {
                CollectAndSendIMUData();
                timeSinceLastUpdate = 0f;
            }
        }
    }
    
    private void CollectAndSendIMUData()
    {
        if (vehicleRigidbody == null)
        {
            Debug.LogWarning("IMUSensor: Rigidbody is missing, cannot collect complete IMU data.");
            return;
        }
        
        // IMU 방향 (쿼터니언)
        // ROS에서는 Z-up, Right-handed 좌표계를 사용하므로 변환 필요
        Quaternion unityOrientation = transform.rotation;
        Quaternion rosOrientation = new Quaternion(
            -unityOrientation.x, // X축 반전
            -unityOrientation.z, // Z축을 Unity의 Y축으로 매핑
            unityOrientation.y,  // Y축을 Unity의 Z축으로 매핑
            unityOrientation.w   // W는 스칼라 부분
        );
        
        // 각속도 (rad/s)
        // Unity(Y-up, LH), ROS(Z-up, RH) 좌표계 변환 필요
        Vector3 unityAngularVelocity = vehicleRigidbody.angularVelocity;
        Vector3 rosAngularVelocity = new Vector3(
            -unityAngularVelocity.x, // X축 반전
            -unityAngularVelocity.z, // Z(Unity) -> Y(ROS)
            unityAngularVelocity.y   // Y(Unity) -> Z(ROS)
        );
        
        // 선형 가속도 (m/s^2)
        // 1. 선속도의 미분을 통해 가속도 계산
        Vector3 acceleration = (vehicleRigidbody.linearVelocity - previousVelocity) / timeSinceLastUpdate;
        
        // 2. 중력 반영: 가속도계는 비력(가속도 - 중력)을 측정하므로 정지 시 위쪽으로 9.81
        acceleration -= Physics.gravity;
        
        // 3. 지역 좌표계로 변환
        acceleration = transform.InverseTransformDirection(acceleration);
        
        // 4. 좌표계 변환 (Unity → ROS)
        Vector3 rosAcceleration = new Vector3(
            -acceleration.x, // X축 반전
            acceleration.z,  // Z(Unity) -> Y(ROS)
            acceleration.y   // Y(Unity) -> Z(ROS)
        );
        
        // 노이즈 추가 (옵션)
        if (addNoise)
        {
            rosOrientation = AddOrientationNoise(rosOrientation);
            rosAngularVelocity = AddAngularVelocityNoise(rosAngularVelocity);
            rosAcceleration = AddLinearAccelerationNoise(rosAcceleration);
        }
        
        // 다음 계산을 위해 현재 값 저장
        previousVelocity = vehicleRigidbody.linearVelocity;
        previousAngularVelocity = vehicleRigidbody.angularVelocity;
        
        // ROS로 데이터 전송
        rosConnector.SetIMUData(rosOrientation, rosAngularVelocity, rosAcceleration, frameId);
    }
    
    private Vector3 AddLinearAccelerationNoise(Vector3 acceleration)
    {
        return new Vector3(
            acceleration.x + Random.Range(-linearAccelerationNoise, linearAccelerationNoise),
            acceleration.y + Random.Range(-linearAccelerationNoise, linearAccelerationNoise),
            acceleration.z + Random.Range(-linearAccelerationNoise, linearAccelerationNoise)
        );
    }
    
    private Vector3 AddAngularVelocityNoise(Vector3 angularVelocity)
    {
        return new Vector3(
            angularVelocity.x + Random.Range(-angularVelocityNoise, angularVelocityNoise),
            angularVelocity.y + Random.Range(-angularVelocityNoise, angularVelocityNoise),
            angularVelocity.z + Random.Range(-angularVelocityNoise, angularVelocityNoise)
        );
    }
    
    private Quaternion AddOrientationNoise(Quaternion orientation)
    {
        // 오일러 각도 노이즈를 쿼터니언으로 만들어 적용
        Vector3 euler = new Vector3(
            Random.Range(-orientationNoise, orientationNoise),
            Random.Range(-orientationNoise, orientationNoise),
            Random.Range(-orientationNoise, orientationNoise)
        );
        
        return Quaternion.Euler(euler) * orientation;
    }
    
    // 디버그 시각화 (Scene 뷰에서만 표시됨)
    void OnDrawGizmos()
    {
        // IMU 방향 화살표 표시
        Gizmos.color = Color.blue;
        Gizmos.DrawRay(transform.position, transform.forward * 0.5f);
        Gizmos.color = Color.red;
        Gizmos.DrawRay(transform.position, transform.right * 0.5f);
        Gizmos.color = Color.green;
        Gizmos.DrawRay(transform.position, transform.up * 0.5f);
    }
}
