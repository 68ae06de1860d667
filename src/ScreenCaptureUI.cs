using UnityEngine;
using UnityEngine.UI; // RawImage를 사용하기 위해 필요

public class ScreenCaptureUI : MonoBehaviour
{
    [SerializeField] private RawImage displayImage; // 결과를 표시할 RawImage
    private Texture2D captureTexture;

    void Start()
    {
        // RawImage가 할당되지 않은 경우 체크
        if (displayImage == null)
        {
            Debug.LogError("RawImage가 할당되지 않았습니다.");
            return;
        }
    }

    void Update()
    {
        // CameraSensor 가져오기
        CameraSensor captureCamera = GameObject.Find("Camera").GetComponent<CameraSensor>();

        // CameraSensor가 있는 경우
        if (captureCamera != null)
        {
            displayImage.texture = captureCamera.SubScreenCam;
        }
    }
}
