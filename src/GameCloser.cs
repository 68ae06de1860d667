using System;
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;

// 애플리케이션 종료를 좀 더 강력하게 처리하는 클래스
public class GameCloser : MonoBehaviour
{
    [Tooltip("종료 시 디버그 로그 출력 여부")]
    [SerializeField] private bool showDebugLogs = false;
    
    // 객체가 초기화될 때 호출
    private void Awake()
    {
        // 종료 시 이벤트 등록
        Application.wantsToQuit += OnApplicationQuit;
        
        if (showDebugLogs)
        {
            Debug.Log("GameCloser 초기화됨 - " + (Application.isEditor ? "에디터 모드" : "빌드 모드"));
        }
    }
    
    // 종료 이벤트 핸들러 (누구든 종료 요청하면 즉시 프로세스 강제 종료)
    private bool OnApplicationQuit()
    {
        if (showDebugLogs)
        {
            Debug.Log("애플리케이션 종료 요청됨");
        }
        
        // 에디터에서는 기본 종료 프로세스 작동시키기
        if (Application.isEditor)
        {
            if (showDebugLogs)
            {
                Debug.Log("에디터 모드 - 일반 종료 프로세스 사용");
            }
            return true; // 정상 종료
        }
        
        // 빌드에서는 강제 종료
        if (showDebugLogs)
        {
            Debug.Log("빌드 모드 - 프로세스 강제 종료 수행");
        }
        
        try
        {
            // 프로세스 강제 종료
            Process.GetCurrentProcess().Kill();
        }
        catch (Exception e)
        {
            Debug.LogError("프로세스 종료 중 오류 발생: " + e.Message);
        }
        
        return true; // 종료 허용
    }
    
    // 객체가 파괴될 때 호출
    private void OnDestroy()
    {
        // 이벤트 등록 해제
        Application.wantsToQuit -= OnApplicationQuit;
        
        if (showDebugLogs)
        {
            Debug.Log("GameCloser 파괴됨");
        }
    }
    
    // 명시적으로 애플리케이션 종료 메서드 호출 (버튼에서 호출 가능)
    public void ExitApplication()
    {
        if (showDebugLogs)
        {
            Debug.Log("ExitApplication 메서드 호출됨");
        }
        
        // 강제 종료 (보통은 OnApplicationQuit에서 처리됨)
        if (!Application.isEditor)
        {
            Application.Quit();
        }
    }
}
