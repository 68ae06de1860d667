/*
 * Renders a camera into a fixed-size off-screen texture every frame while the ROS connector
 * reports a connection, reads the pixels back, flips the rows vertically and hands the frame to
 * ROSConnector.SetCameraData. Start must succeed first: it creates the RenderTexture and the
 * readable Texture2D and points the camera at the RenderTexture, and the capture path does nothing
 * until all three exist. Each capture also replaces SubScreenCam with a fresh copy and destroys
 * the previous one. Pressing F5 writes the most recent captured frame as a PNG under the
 * persistent data path.
 */
using UnityEngine;
using Unity.Robotics.ROSTCPConnector;
using Unity.Robotics.ROSTCPConnector.MessageGeneration;

public class CameraSensor : MonoBehaviour
{
    [Header("카메라 설정")]
    [SerializeField] private Camera sensorCamera;
    /// <summary>
    /// Width and height are read only in Start, so changing them later does not resize the
    /// textures.
    /// </summary>
    [SerializeField] private int imageWidth = 640;
    [SerializeField] private int imageHeight = 480;
    
    [Header("ROS 설정")]
    [SerializeField] private ROSConnector rosConnector;
    /// <summary>
    /// Passed unchanged to SetCameraData together with jpegQuality; this class does not encode the
    /// streamed frame itself.
    /// </summary>
    [SerializeField] private string encodingFormat = "png";
    [SerializeField] private int jpegQuality = 75;
    
    private RenderTexture renderTexture;
    private Texture2D captureTexture;
    /// <summary>
    /// Recreated on every capture and the previous texture destroyed, so a reference kept across
    /// frames points to a destroyed object.
    /// </summary>
    public Texture2D SubScreenCam;

    void Start()
    {
        if (sensorCamera == null)
        {
            Debug.LogError("CameraSensor requires a Camera component!");
            // Disabling the component stops Update, so no capture is attempted without a camera.
            enabled = false;
            return;
        }
        
        if (rosConnector == null)
        {
            Debug.LogError("CameraSensor requires a ROSConnector component in parent!");
            enabled = false;
            return;
        }
        
        // 렌더 텍스처 초기화
        Debug.Log("RenderTexture 생성 시작");
        // A 24-bit depth buffer lets the camera depth-test while drawing into this target.
        renderTexture = new RenderTexture(imageWidth, imageHeight, 24);
        if (renderTexture == null)
        {
            Debug.LogError("RenderTexture 생성 실패!");
            return;
        }
        Debug.Log($"RenderTexture 생성 성공: {renderTexture.width}x{renderTexture.height}");
        
        // RGB24 without mipmaps; ReadPixels copies into it and GetPixels32 reads it back, which
        // works because textures created from script are readable.
        captureTexture = new Texture2D(imageWidth, imageHeight, TextureFormat.RGB24, false);
        if (captureTexture == null)
        {
            Debug.LogError("Texture2D 생성 실패!");
            return;
        }
        Debug.Log($"Texture2D 생성 성공: {captureTexture.width}x{captureTexture.height}");
        
        // From here on the camera draws into renderTexture instead of the screen.
        sensorCamera.targetTexture = renderTexture;
        Debug.Log("카메라에 RenderTexture 할당 완료");
    }
    
    void OnDestroy()
    {
        if (renderTexture != null)
        {
            Destroy(renderTexture);
        }
        
        if (captureTexture != null)
        {
            Destroy(captureTexture);
        }
    }
    
    /// <summary>
    /// Capture runs once per frame while connected, so the send rate follows the frame rate.
    /// </summary>
    void Update()
    {
        // ROS가 연결된 상태일 때 이미지 캡처 및 전송
        if (rosConnector != null && rosConnector.IsConnected())
        {
            CaptureAndSendImage();
        }
        
        // 필요시 키보드 입력 등으로 이미지 저장
        if (Input.GetKeyDown(KeyCode.F5))
        {
            SaveImageToDisk();
        }
    }

    /// <summary>
    /// Returns a new texture of the same size and format with its rows in reverse order; the caller
    /// owns it and must Destroy it.
    /// </summary>
    Texture2D DeepCopyTexture(Texture2D sourceTexture)
    {
        // 1. 새 Texture2D 생성
        Texture2D newTexture = new Texture2D(sourceTexture.width, sourceTexture.height, sourceTexture.format, sourceTexture.mipmapCount > 1);

        newTexture.Apply(false);  // 우선 GPU 메모리에 텍스처를 초기화

        // 2. 픽셀 데이터를 상하반전하여 복사
        Color[] pixels = sourceTexture.GetPixels();
        Color[] flippedPixels = new Color[pixels.Length];

        for (int y = 0; y < sourceTexture.height; y++)
        {
            for (int x = 0; x < sourceTexture.width; x++)
            {
                // Example with height 480: destination row 0 takes source row 479 and row 479
                // takes row 0, while x is unchanged.
                flippedPixels[y * sourceTexture.width + x] = pixels[(sourceTexture.height - 1 - y) * sourceTexture.width + x];
            }
        }

        newTexture.SetPixels(flippedPixels);
        newTexture.Apply();

        return newTexture;
    }

    void CaptureAndSendImage()
    {
        // All three objects come from Start; if any is missing the frame is skipped with an error
        // instead of throwing.
        if (sensorCamera == null || renderTexture == null || captureTexture == null)
        {
            Debug.LogError($"카메라 캡처 실패: Camera={sensorCamera != null}, RenderTexture={renderTexture != null}, Texture2D={captureTexture != null}");
            return;
        }
        
        try
        {
            // 카메라 렌더 실행
            RenderTexture previousActive = RenderTexture.active;
            // ReadPixels reads from the active render texture, so renderTexture is made active
            // before reading and the previous one is restored after the copy.
            RenderTexture.active = renderTexture;
            
            sensorCamera.Render();
            Debug.Log("카메라 렌더링 완료");
            
            // 텍스처로 픽셀 읽기
            captureTexture.ReadPixels(new Rect(0, 0, renderTexture.width, renderTexture.height), 0, 0);
            captureTexture.Apply();
            Debug.Log($"이미지 캡처 완료: {captureTexture.width}x{captureTexture.height}");
            
            // 상하반전
            Color32[] originalPixels = captureTexture.GetPixels32();
            Color32[] flippedPixels = new Color32[originalPixels.Length];

            for (int y = 0; y < captureTexture.height; y++)
            {
                for (int x = 0; x < captureTexture.width; x++)
                {
                    // Reverses the row order; for 640x480 the pixel at index 0 comes from index
                    // 479*640 = 306560.
                    flippedPixels[y * captureTexture.width + x] = originalPixels[(captureTexture.height - 1 - y) * captureTexture.width + x];
                }
            }
            
            captureTexture.SetPixels32(flippedPixels);
            captureTexture.Apply();
            if (SubScreenCam != null)
            {
                Destroy(SubScreenCam);
            }
            // DeepCopyTexture flips again, so SubScreenCam ends up with the row order ReadPixels
            // produced, while captureTexture keeps the flipped order.
            SubScreenCam = DeepCopyTexture(captureTexture);

            // active 원래 상태로 돌리기
            RenderTexture.active = previousActive;
            
            // ROS로 이미지 전달
            if (rosConnector != null && rosConnector.IsConnected())
            {
                // The same captureTexture instance is passed every frame and is overwritten by the
                // next capture.
                rosConnector.SetCameraData(captureTexture, encodingFormat, jpegQuality, "camera_frame");
                Debug.Log("ROSConnector에 이미지 데이터 전달 완료");
            }
        }
        catch (System.Exception ex)
        {
            // Errors are logged and swallowed, so one failing frame does not stop later frames.
            Debug.LogError("이미지 캡처 중 오류 발생: " + ex.Message + "\n" + ex.StackTrace);
        }
    }
    
    void SaveImageToDisk()
    {
        if (captureTexture != null)
        {
            // Encodes the last captured frame in its flipped row order.
            byte[] bytes = captureTexture.EncodeToPNG();
            // The name has one-second resolution: two F5 presses within the same second give the
            // same path, and WriteAllBytes replaces the first file.
            string fileName = "CameraCapture_" + System.DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".png";
            string path = System.IO.Path.Combine(Application.persistentDataPath, fileName);
            System.IO.File.WriteAllBytes(path, bytes);
            Debug.Log($"이미지 저장됨: {path}");
        }
    }
}
