using UnityEngine;

/// <summary>
/// 탑뷰 시점의 쿼터뷰 카메라 제어
/// </summary>
public class TopViewCamera : MonoBehaviour
{
    [Header("카메라 설정")]
    [SerializeField] private Vector3 targetOffset = new Vector3(0f, 0f, 0f);
    [SerializeField] private float cameraHeight = 20f;
    [SerializeField] private float cameraTilt = 45f;
    
    [Header("줌 설정")]
    [SerializeField] private float initialZoom = 10f;
    [SerializeField] private float minZoom = 5f;
    [SerializeField] private float maxZoom = 30f;
    [SerializeField] private float zoomSpeed = 1f;
    
    [Header("이동 설정")]
    [SerializeField] private float panSpeed = 10f;
    [SerializeField] private bool allowPanning = true;
    
    [Header("자동 추적")]
    [SerializeField] private Transform target;
    [SerializeField] private bool followTarget = true;
    [SerializeField] private float followSpeed = 5f;
    
    private float currentZoom;
    private Vector3 targetPosition;

    void Start()
    {
        // 초기 줌 설정
        currentZoom = initialZoom;
        
        // 타겟이 있으면 초기 위치 설정
        if (target != null)
        {
            targetPosition = target.position + targetOffset;
        }
        else
        {
            targetPosition = targetOffset;
        }
        
        // 초기 카메라 위치 설정
        UpdateCameraPosition();
    }

    void LateUpdate()
    {
        // 사용자 입력 처리
        HandleKeyboardInput();
        HandleMouseInput();
        
        // 타겟 추적 업데이트
        UpdateTarget();
        
        // 카메라 위치 업데이트
        UpdateCameraPosition();
    }

    /// <summary>
    /// 키보드 입력에 따른 카메라 이동
    /// </summary>
    void HandleKeyboardInput()
    {
        if (!allowPanning) return;
        
        Vector3 moveDirection = Vector3.zero;
        
        // WASD 또는 화살표 키로 이동
        if (Input.GetKey(KeyCode.W) || Input.GetKey(KeyCode.UpArrow))
            moveDirection += Vector3.forward;
        if (Input.GetKey(KeyCode.S) || Input.GetKey(KeyCode.DownArrow))
            moveDirection += Vector3.back;
        if (Input.GetKey(KeyCode.A) || Input.GetKey(KeyCode.LeftArrow))
            moveDirection += Vector3.left;
        if (Input.GetKey(KeyCode.D) || Input.GetKey(KeyCode.RightArrow))
            moveDirection += Vector3.right;
        
        // 이동 입력이 있으면 타겟 추적 중지
        if (moveDirection != Vector3.zero)
        {
            followTarget = false;
            
            // 월드 방향에 따른 이동 변환
            moveDirection = Quaternion.Euler(0, transform.eulerAngles.y, 0) * moveDirection;
            targetPosition += moveDirection * panSpeed * Time.deltaTime;
        }
    }
    
    /// <summary>
    /// 마우스 입력에 따른 카메라 제어
    /// </summary>
    void HandleMouseInput()
    {
        // 마우스 휠로 줌 조절
        float scrollDelta = Input.mouseScrollDelta.y;
        if (scrollDelta != 0)
        {
            currentZoom -= scrollDelta * zoomSpeed;
            currentZoom = Mathf.Clamp(currentZoom, minZoom, maxZoom);
        }
        
        // 오른쪽 마우스 버튼 드래그로 패닝
        if (allowPanning && Input.GetMouseButton(1))
        {
            followTarget = false;
            
            float mouseX = Input.GetAxis("Mouse X");
            float mouseY = Input.GetAxis("Mouse Y");
            
            Vector3 moveDirection = new Vector3(-mouseX, 0, -mouseY);
            moveDirection = Quaternion.Euler(0, transform.eulerAngles.y, 0) * moveDirection;
            targetPosition += moveDirection * panSpeed * Time.deltaTime;
        }
        
        // 중간 마우스 버튼 클릭으로 추적 재개/중지
        if (Input.GetMouseButtonDown(2) && target != null)
        {
            followTarget = !followTarget;
        }
    }
    
    /// <summary>
    /// 타겟 위치 업데이트
    /// </summary>
    void UpdateTarget()
    {
        // 타겟 있고 추적 활성화 상태면
        if (followTarget && target != null)
        {
            // 목표 위치 업데이트 (부드러운 추적)
            targetPosition = Vector3.Lerp(
                targetPosition, 
                target.position + targetOffset, 
                followSpeed * Time.deltaTime
            );
        }
    }
    
    /// <summary>
    /// 카메라 위치 및 방향 업데이트
    /// </summary>
    void UpdateCameraPosition()
    {
        // 쿼터뷰 위치 계산 (기울어진 시선이 타겟에 닿도록 높이 / tan(기울기)만큼 뒤로)
        Vector3 viewOffset = Vector3.up - Vector3.forward / Mathf.Tan(cameraTilt * Mathf.Deg2Rad);
        Vector3 cameraPos = targetPosition + viewOffset * cameraHeight;
        
        // 위치 적용
        transform.position = cameraPos;
        
        // 쿼터뷰 각도 설정 (45도 기울기)
        transform.rotation = Quaternion.Euler(cameraTilt, 0, 0);
        
        // 카메라 시야각 설정 (줌)
        Camera cam = GetComponent<Camera>();
        if (cam && cam.orthographic)
        {
            cam.orthographicSize = currentZoom;
        }
        else if (cam)
        {
            // 원근 투영일 경우 높이 조절
            transform.position = targetPosition + viewOffset * (cameraHeight * (currentZoom / initialZoom));
        }
    }
    
    /// <summary>
    /// 외부에서 카메라 대상 설정
    /// </summary>
    public void SetTarget(Transform newTarget)
    {
        target = newTarget;
        followTarget = (target != null);
    }
    
    /// <summary>
    /// 외부에서 카메라 위치 재설정
    /// </summary>
    public void JumpToTarget()
    {
        if (target != null)
        {
            targetPosition = target.position + targetOffset;
            UpdateCameraPosition();
        }
    }
}
