/*
 * Bridges a Unity vehicle simulation and ROS through the ROS-TCP-Connector. Incoming motor
 * commands on a control topic go to a VehicleController, and the latest laser scan, camera frame,
 * IMU reading and TF transforms are published as ROS messages. Other components push readings
 * through the public Set methods and PublishTransform, and Update sends them on per-sensor timers,
 * so a reading is re-sent until it is replaced. Awake configures the shared ROSConnection; Start
 * registers publishers, subscribes, and starts a coroutine that refreshes isConnected, which gates
 * every timed publish. Static transforms go out as soon as they are set, while dynamic ones wait
 * for the TF timer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Unity.Robotics.ROSTCPConnector;
using Unity.Robotics.ROSTCPConnector.MessageGeneration;
using RosMessageTypes.Sensor;
using RosMessageTypes.Geometry;
using RosMessageTypes.Tf2;
using RosMessageTypes.Nordetia;

public class ROSConnector : MonoBehaviour
{
    [Header("ROS 연결 설정")]
    [SerializeField] private string rosIPAddress = "127.0.0.1";
    /// <summary>
    /// Read only in SetupROSConnection during Awake, so changing the address or port after that has
    /// no effect on the connection.
    /// </summary>
    [SerializeField] private int rosPort = 10000;
    
    [Header("컴포넌트 참조")]
    [SerializeField] private VehicleController vehicleController;
    
    [Header("토픽 설정")]
    [SerializeField] private string controlTopicName = "/vehicle/Control"; // 제어 토픽
    [SerializeField] private string lidarTopicName = "/vehicle/Lidar"; // 라이다 토픽
    [SerializeField] private string cameraTopicName = "/vehicle/compressedImage"; // 카메라 토픽
    [SerializeField] private string rawImageTopicName = "/usb_cam/image_raw"; // 원본 이미지 토픽
    [SerializeField] private string imuTopicName = "/vehicle/Imu";
    
    [Header("TF 설정")]
    [SerializeField] private string tfTopic = "/tf";
    [SerializeField] private string tfStaticTopic = "/tf_static";
    
    [Header("발행 주기 설정")]
    [SerializeField] private float lidarPublishRate = 10.0f; // Hz
    [SerializeField] private float cameraPublishRate = 10.0f; // Hz
    [SerializeField] private float imuPublishRate = 100.0f; // Hz
    [SerializeField] private float tfPublishRate = 50.0f; // Hz
    
    [Header("디버깅 설정")]
    [SerializeField] private bool debugMode = true;
    
    private float tfPublishTimer = 0f;
    /// <summary>
    /// Holds dynamic and static transforms, with at most one entry per child_frame_id in each list,
    /// because PublishTransform replaces a matching entry instead of appending.
    /// </summary>
    private List<TransformStampedMsg> tfMessages = new List<TransformStampedMsg>();
    private List<TransformStampedMsg> staticTfMessages = new List<TransformStampedMsg>();
    
    // 라이다(LaserScan) 데이터 필드
    private float[] laserRanges;
    private string laserFrameId = "lidar_frame";
    private float laserAngleMin;
    private float laserAngleMax;
    private float laserAngleIncrement;
    private float laserTimeIncrement;
    private float laserScanTime;
    private float laserRangeMin;
    private float laserRangeMax;
    
    // 포인트 클라우드 데이터
    private List<Vector3> lidarPoints = new List<Vector3>();
    private List<Color32> lidarColors = new List<Color32>();
    private string lidarFrameId = "lidar_frame";
    
    // 인스턴스 변수로 ROS 연결 관리
    private ROSConnection ros;
    
    /// <summary>
    /// Only the texture reference is kept, so it is re-encoded on every camera tick and reflects
    /// whatever the texture holds at that moment.
    /// </summary>
    private Texture2D cameraImage;
    private string cameraEncodingFormat = "jpeg";
    private int cameraJpegQuality = 75;
    private string cameraFrameId = "camera_frame";
    
    private Quaternion imuOrientation = Quaternion.identity;
    private Vector3 imuAngularVelocity = Vector3.zero;
    private Vector3 imuLinearAcceleration = Vector3.zero;
    private string imuFrameId = "imu_frame";
    
    private float lidarTimeElapsed = 0f;
    private float cameraTimeElapsed = 0f;
    private float imuTimeElapsed = 0f;
    
    /// <summary>
    /// Written only by ConnectionStatusCheck, so it lags the real state by up to one polling
    /// interval.
    /// </summary>
    private bool isConnected = false;

    /// <summary>
    /// SetupROSConnection runs in Awake so the shared connection is configured before any Start,
    /// including this component's own RegisterTopics. A missing VehicleController is only logged,
    /// and control messages then end in the error branch of ReceiveControlCommand.
    /// </summary>
    private void Awake()
    {
        // VehicleController 참조 확인
        if (vehicleController == null)
        {
            vehicleController = GetComponent<VehicleController>();
            if (vehicleController == null)
            {
                Debug.LogError("VehicleController not found! Please assign it in the inspector.");
            }
        }
        
        // ROS 연결 설정의 시작 부분
        SetupROSConnection();
    }
    
    private void Start()
    {
        // Registration and subscription share one try block, so an exception from RegisterTopics
        // also skips the subscription, but the status coroutine is started either way.
        try
        {
            RegisterTopics();
            SubscribeToControlTopic();
            Debug.Log($"ROS 연결 설정 완료: {rosIPAddress}:{rosPort}");
        }
        catch (Exception e)
        {
            Debug.LogError($"ROS 설정 실패: {e.Message}");
        }
        
        // 연결 상태 확인 코루틴 시작
        StartCoroutine(ConnectionStatusCheck());
    }
    
    // ROS 메시지 처리
    private void ReceiveControlCommand(NordetiaMotorMsg command)
    {
        // Called by the connection for each message on the control topic; speed and angle reach
        // SetControl unchanged, with no clamping or unit conversion here.
        float speed = command.speed;
        float steeringAngle = command.angle;
        
        if (debugMode)
        {
            Debug.Log($"제어 명령 수신: speed={speed}, steeringAngle={steeringAngle}");
        }
        
        if (vehicleController != null)
        {
            // 수동 조작이 아니므로 isManual은 false
            vehicleController.SetControl(speed, steeringAngle, false);
            if (debugMode)
            {
                Debug.Log("제어 명령 VehicleController에 전달됨");
            }
        }
        else
        {
            Debug.LogError("VehicleController가 null입니다. 제어 명령을 전달할 수 없습니다!");
        }
    }

    private void SetupROSConnection()
    {
        Debug.Log("ROS 연결 초기화 중...");
        // GetOrCreateInstance hands back a shared connection, so the address and port assigned
        // here override any set elsewhere on that instance.
        ros = ROSConnection.GetOrCreateInstance();
        
        // 연결 설정
        ros.ConnectOnStart = true;
        ros.RosIPAddress = rosIPAddress;
        ros.RosPort = rosPort;
        
        // ROS1 프로토콜로 연결
        try
        {
            // 리플렉션으로 프로토콜 설정 시도
            var protocolProperty = typeof(ROSConnection).GetProperty("protocol");
            // The property and nested enum are looked up by name. If either lookup returns null,
            // nothing changes and nothing is logged, leaving the protocol as it was. Only an
            // exception, such as Enum.Parse finding no member named ROS, reaches the warning
            // below.
            if (protocolProperty != null)
            {
                var protocolType = Type.GetType("Unity.Robotics.ROSTCPConnector.ROSConnection+ProtocolType");
                if (protocolType != null && protocolType.IsEnum)
                {
                    var rosProtocol = Enum.Parse(protocolType, "ROS");
                    protocolProperty.SetValue(ros, rosProtocol);
                    Debug.Log("ROS1 프로토콜로 설정됨");
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogWarning($"ROS1 프로토콜 설정 실패: {e.Message}");
        }
    }
    
    /// <summary>
    /// Both image topics are registered because each camera tick publishes to both; static and
    /// dynamic TF share the TFMessageMsg type on separate topics.
    /// </summary>
    private void RegisterTopics()
    {
        ros.RegisterPublisher<LaserScanMsg>(lidarTopicName);
        ros.RegisterPublisher<CompressedImageMsg>(cameraTopicName);
        ros.RegisterPublisher<ImageMsg>(rawImageTopicName);
        ros.RegisterPublisher<ImuMsg>(imuTopicName);
        ros.RegisterPublisher<TFMessageMsg>(tfTopic);
        ros.RegisterPublisher<TFMessageMsg>(tfStaticTopic);
        
        Debug.Log($"모든 토픽 등록 완료");
    }
    
    private void SubscribeToControlTopic()
    {
        Debug.Log($"차량 제어 토픽 구독: {controlTopicName}");
        
        ros.Subscribe<NordetiaMotorMsg>(controlTopicName, ReceiveControlCommand);
    }
    
    // 연결 상태 확인 코루틴
    private IEnumerator ConnectionStatusCheck()
    {
        WaitForSeconds normalWait = new WaitForSeconds(2.0f); // 2초마다 확인
        WaitForSeconds errorWait = new WaitForSeconds(5.0f);  // 오류 시 5초 후 재시도
        
        while (true)
        {
            bool success = true;
            bool wasConnected = isConnected; // 이전 연결 상태 저장
            
            try
            {
                // 프로퍼티로 연결 상태 확인
                var hasConnectionProperty = typeof(ROSConnection).GetProperty("HasConnectionThread");
                // When ROSConnection exposes a HasConnectionThread property, its value decides the
                // state; otherwise a non-null connection counts as connected. A non-bool value
                // makes the cast throw, which the catch treats as disconnected.
                if (hasConnectionProperty != null)
                {
                    isConnected = ros != null && (bool)hasConnectionProperty.GetValue(ros);
                }
                else
                {
                    // 단순 null 체크
                    isConnected = ros != null;
                }
                
                // 연결 상태 변경 시에만 로그 출력
                if (isConnected != wasConnected)
                {
                    if (isConnected)
                    {
                        Debug.Log($"ROS 연결이 활성화되었습니다.");
                    }
                    else
                    {
                        Debug.LogWarning($"ROS 연결이 끊어졌습니다.");
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogWarning($"ROS 연결 확인 실패: {e.Message}");
                isConnected = false;
                success = false;
            }
            
            // The waits sit outside the try block because C# does not allow yield return inside a
            // try that has a catch clause. After a failed check, the next poll comes 5 s later
            // instead of 2 s.
            if (success)
            {
                yield return normalWait; // 정상 확인 후 2초 대기
            }
            else
            {
                yield return errorWait; // 오류 발생 시 5초 대기
            }
        }
    }
    
    private void Update()
    {
        // 센서별 타이머 업데이트
        UpdateSensorTimers();
        
        // TF 발행
        tfPublishTimer += Time.deltaTime;
        // Unlike the sensor timers, the TF timer is reset only after an actual publish. While
        // disconnected it keeps accumulating, so the first frame after connecting sends TF at
        // once.
        if (tfPublishTimer >= 1.0f / tfPublishRate && IsConnected())
        {
            PublishTFMessages();
            tfPublishTimer = 0f;
        }
    }
    
    // 타이머 업데이트 메서드
    private void UpdateSensorTimers()
    {
        // Each sensor timer resets after its publish call, even when that call returns early for
        // lack of connection or data. Leftover time is dropped: at 60 fps (about 0.0167 s per
        // frame), the 10 Hz lidar fires on the sixth frame at about 0.1002 s and restarts from 0,
        // so the real rate sits slightly below the target.
        lidarTimeElapsed += Time.deltaTime;
        if (lidarTimeElapsed >= 1.0f / lidarPublishRate)
        {
            PublishLaserScanData();
            lidarTimeElapsed = 0;
        }
        
        cameraTimeElapsed += Time.deltaTime;
        if (cameraTimeElapsed >= 1.0f / cameraPublishRate)
        {
            PublishCameraData();
            cameraTimeElapsed = 0;
        }
        
        imuTimeElapsed += Time.deltaTime;
        if (imuTimeElapsed >= 1.0f / imuPublishRate)
        {
            PublishIMUData();
            imuTimeElapsed = 0;
        }
    }

    // 라이다 데이터 설정 메서드
    public void SetLidarData(List<Vector3> points, List<Color32> colors, string frameId = "lidar_frame")
    {
        lidarPoints = new List<Vector3>(points);
        lidarColors = new List<Color32>(colors);
        lidarFrameId = frameId;
    }
    
    // LaserScan 데이터 설정 메서드
    public void SetLaserScanData(
        string frameId, 
        float angleMin, 
        float angleMax, 
        float angleIncrement,
        float timeIncrement,
        float scanTime,
        float rangeMin, 
        float rangeMax, 
        float[] ranges)
    {
        laserFrameId = frameId;
        laserAngleMin = angleMin;
        laserAngleMax = angleMax;
        laserAngleIncrement = angleIncrement;
        laserTimeIncrement = timeIncrement;
        laserScanTime = scanTime;
        laserRangeMin = rangeMin;
        laserRangeMax = rangeMax;
        
        // The buffer is reallocated only when the scan length changes and is otherwise reused; the
        // caller's array is copied, not kept. An empty array yields a zero-length buffer, which
        // PublishLaserScanData skips.
        if (laserRanges == null || laserRanges.Length != ranges.Length)
        {
            laserRanges = new float[ranges.Length];
        }
        
        Array.Copy(ranges, laserRanges, ranges.Length);
    }
    
    // LaserScan(2D 라이다) 데이터 발행 메서드
    private void PublishLaserScanData()
    {
        if (!isConnected || laserRanges == null || laserRanges.Length == 0) return;
        
        // LaserScan 메시지 생성
        LaserScanMsg laserScanMsg = CreateLaserScanMessage();
        
        // 메시지 발행
        ros.Publish(lidarTopicName, laserScanMsg);
        
        if (debugMode)
        {
            Debug.Log($"LaserScan 데이터 발행: {laserRanges.Length}개 포인트");
        }
    }
    
    // LaserScan 메시지 생성
    private LaserScanMsg CreateLaserScanMessage()
    {
        LaserScanMsg laserScanMsg = new LaserScanMsg();
        
        // 헤더 생성
        laserScanMsg.header.frame_id = laserFrameId;
        // The stamp uses Unity's time since startup, not wall-clock time. Whole seconds go to sec
        // and the fraction times 1e9 to nanosec; for example, 12.25 s gives sec 12 and nanosec
        // 250000000. The other message builders stamp the same way.
        laserScanMsg.header.stamp.sec = (uint)Time.timeAsDouble;
        laserScanMsg.header.stamp.nanosec = (uint)((Time.timeAsDouble - (uint)Time.timeAsDouble) * 1e9);
        
        // 라이다 메타데이터 설정
        laserScanMsg.angle_min = laserAngleMin;
        laserScanMsg.angle_max = laserAngleMax;
        laserScanMsg.angle_increment = laserAngleIncrement;
        laserScanMsg.time_increment = laserTimeIncrement;
        laserScanMsg.scan_time = laserScanTime;
        laserScanMsg.range_min = laserRangeMin;
        laserScanMsg.range_max = laserRangeMax;
        
        // 거리 데이터 복사
        laserScanMsg.ranges = new float[laserRanges.Length];
        Array.Copy(laserRanges, laserScanMsg.ranges, laserRanges.Length);
        
        // 강도 데이터 (없는 경우 빈 배열)
        laserScanMsg.intensities = new float[0];
        
        return laserScanMsg;
    }
    
    // 카메라 데이터 설정 메서드
    public void SetCameraData(Texture2D image, string encodingFormat = "jpeg", int jpegQuality = 75, string frameId = "camera_frame")
    {
        // Only stores settings; encoding happens on each camera tick, where EncodeToJPG,
        // EncodeToPNG and GetPixels32 need a CPU-readable texture.
        cameraImage = image;
        cameraEncodingFormat = encodingFormat;
        cameraJpegQuality = jpegQuality;
        cameraFrameId = frameId;
    }
    
    private void PublishCameraData()
    {
        // Each tick builds both messages from the same texture within one frame, so compressed and
        // raw frames carry the same content and the same stamp.
        if (!isConnected || cameraImage == null) return;
        
        // CompressedImage 메시지 생성 및 발행
        CompressedImageMsg compressedImageMsg = CreateCompressedImageMessage();
        ros.Publish(cameraTopicName, compressedImageMsg);
        
        // Raw Image 메시지 생성 및 발행
        ImageMsg imageMsg = CreateRawImageMessage();
        ros.Publish(rawImageTopicName, imageMsg);
        
        if (debugMode)
        {
            Debug.Log($"카메라 데이터 발행: 압축={compressedImageMsg.data.Length}바이트, 원본={imageMsg.data.Length}바이트");
        }
    }
    
    private CompressedImageMsg CreateCompressedImageMessage()
    {
        CompressedImageMsg compressedImageMsg = new CompressedImageMsg();
        
        // 헤더 생성
        compressedImageMsg.header.frame_id = cameraFrameId;
        compressedImageMsg.header.stamp.sec = (uint)Time.timeAsDouble;
        compressedImageMsg.header.stamp.nanosec = (uint)((Time.timeAsDouble - (uint)Time.timeAsDouble) * 1e9);
        
        // 포맷 설정
        compressedImageMsg.format = cameraEncodingFormat.ToLower();
        
        // 이미지 인코딩
        if (compressedImageMsg.format == "jpeg")
        {
            compressedImageMsg.data = cameraImage.EncodeToJPG(cameraJpegQuality);
        }
        else if (compressedImageMsg.format == "png")
        {
            compressedImageMsg.data = cameraImage.EncodeToPNG();
        }
        else
        {
            compressedImageMsg.format = "jpeg";
            compressedImageMsg.data = cameraImage.EncodeToJPG(cameraJpegQuality);
        }
        
        return compressedImageMsg;
    }
    
    private ImageMsg CreateRawImageMessage()
    {
        ImageMsg imageMsg = new ImageMsg();
        
        // 헤더 생성
        imageMsg.header.frame_id = cameraFrameId;
        imageMsg.header.stamp.sec = (uint)Time.timeAsDouble;
        imageMsg.header.stamp.nanosec = (uint)((Time.timeAsDouble - (uint)Time.timeAsDouble) * 1e9);
        
        // 이미지 메타데이터
        imageMsg.height = (uint)cameraImage.height;
        imageMsg.width = (uint)cameraImage.width;
        imageMsg.encoding = "rgb8"; // ROS에서 주로 사용하는 인코딩
        imageMsg.is_bigendian = 0;
        imageMsg.step = imageMsg.width * 3; // RGB = 3 바이트/픽셀
        
        // 이미지 데이터
        Color32[] pixels32 = cameraImage.GetPixels32();
        byte[] data = new byte[pixels32.Length * 3]; // RGB 형식
        
        for (int i = 0; i < pixels32.Length; i++)
        {
            // Pixel i occupies bytes 3i to 3i+2; for example, pixel 2 fills bytes 6, 7 and 8.
            int dataIndex = i * 3;
            data[dataIndex] = pixels32[i].r;
            data[dataIndex + 1] = pixels32[i].g;
            data[dataIndex + 2] = pixels32[i].b;
        }
        
        imageMsg.data = data;
        
        return imageMsg;
    }
    
    // IMU 데이터 설정 메서드
    public void SetIMUData(Quaternion orientation, Vector3 angularVelocity, Vector3 linearAcceleration, string frameId = "imu_frame")
    {
        // Values are stored as given and later copied into the message component by component,
        // with no axis or unit conversion.
        imuOrientation = orientation;
        imuAngularVelocity = angularVelocity;
        imuLinearAcceleration = linearAcceleration;
        imuFrameId = frameId;
    }
    
    private void PublishIMUData()
    {
        // Only the connection is checked, so identity orientation and zero vectors are published
        // until SetIMUData is first called.
        if (!isConnected) return;
        
        // IMU 메시지 생성 및 발행
        ImuMsg imuMsg = CreateIMUMessage();
        ros.Publish(imuTopicName, imuMsg);
        
        if (debugMode)
        {
            Debug.Log($"IMU 데이터 발행");
        }
    }
    
    private ImuMsg CreateIMUMessage()
    {
        // Each of the three covariance arrays is a row-major 3x3 matrix with 1e-4 on the diagonal
        // and zeros elsewhere, declaring a fixed, uncorrelated variance on every axis.
        ImuMsg imuMsg = new ImuMsg();
        
        // 헤더 생성
        imuMsg.header.frame_id = imuFrameId;
        imuMsg.header.stamp.sec = (uint)Time.timeAsDouble;
        imuMsg.header.stamp.nanosec = (uint)((Time.timeAsDouble - (uint)Time.timeAsDouble) * 1e9);
        
        // 방향(orientation) 설정
        imuMsg.orientation = new QuaternionMsg(
            imuOrientation.x,
            imuOrientation.y,
            imuOrientation.z,
            imuOrientation.w
        );
        
        // 각속도(angular_velocity) 설정
        imuMsg.angular_velocity = new Vector3Msg(
            imuAngularVelocity.x,
            imuAngularVelocity.y,
            imuAngularVelocity.z
        );
        
        // 선형가속도(linear_acceleration) 설정
        imuMsg.linear_acceleration = new Vector3Msg(
            imuLinearAcceleration.x,
            imuLinearAcceleration.y,
            imuLinearAcceleration.z
        );
        
        // 공분산(covariance) 설정
        double varianceValue = 1e-4;
        
        // orientation_covariance (3x3 행렬)
        imuMsg.orientation_covariance = new double[]{
            varianceValue, 0, 0,
            0, varianceValue, 0,
            0, 0, varianceValue
        };
        
        // angular_velocity_covariance (3x3 행렬)
        imuMsg.angular_velocity_covariance = new double[]{
            varianceValue, 0, 0,
            0, varianceValue, 0,
            0, 0, varianceValue
        };
        
        // linear_acceleration_covariance (3x3 행렬)
        imuMsg.linear_acceleration_covariance = new double[]{
            varianceValue, 0, 0,
            0, varianceValue, 0,
            0, 0, varianceValue
        };
        
        return imuMsg;
    }
    
    // TF 발행기 등록
    public void RegisterTFPublisher()
    {
        Debug.Log($"ROSConnector: Registered TF publisher on topic {tfTopic}");
    }
    
    // TF 발행 메서드
    public void PublishTransform(TransformStampedMsg transformStamped, bool isStatic = false)
    {
        // Stored transforms are matched by child_frame_id: an existing entry is replaced,
        // otherwise a new one is added. A static update republishes the whole static list right
        // away without checking isConnected. A dynamic one is only stored and goes out with the
        // next TF timer tick.
        if (isStatic)
        {
            bool found = false;
            for (int i = 0; i < staticTfMessages.Count; i++)
            {
                if (staticTfMessages[i].child_frame_id == transformStamped.child_frame_id)
                {
                    staticTfMessages[i] = transformStamped;
                    found = true;
                    break;
                }
            }
            
            if (!found)
            {
                staticTfMessages.Add(transformStamped);
            }
            
            PublishStaticTFMessages();
        }
        else
        {
            bool found = false;
            for (int i = 0; i < tfMessages.Count; i++)
            {
                if (tfMessages[i].child_frame_id == transformStamped.child_frame_id)
                {
                    tfMessages[i] = transformStamped;
                    found = true;
                    break;
                }
            }
            
            if (!found)
            {
                tfMessages.Add(transformStamped);
            }
        }
    }
    
    private void PublishStaticTFMessages()
    {
        // Sends every stored static transform in one message and logs regardless of debugMode.
        if (staticTfMessages.Count == 0)
            return;
        
        TFMessageMsg tfMessage = new TFMessageMsg(staticTfMessages.ToArray());
        ros.Publish(tfStaticTopic, tfMessage);
        Debug.Log($"ROSConnector: Published {staticTfMessages.Count} static TF messages");
    }
    
    private void PublishTFMessages()
    {
        if (tfMessages.Count == 0)
            return;
        
        // Every stored dynamic transform is sent on each tick, including ones not updated since,
        // with the stamps they were given.
        TFMessageMsg tfMessage = new TFMessageMsg(tfMessages.ToArray());
        ros.Publish(tfTopic, tfMessage);
        if (debugMode)
        {
            Debug.Log($"ROSConnector: Published {tfMessages.Count} TF messages");
        }
    }
    
    // 연결 상태 확인
    public bool IsConnected()
    {
        // Returns the value last set by ConnectionStatusCheck, so it can be up to 2 s old, or 5 s
        // after a failed check.
        return isConnected;
    }
    
    private void OnDestroy()
    {
        // 정리 코드
        Debug.Log("ROS Connector 정리");
    }
}
