/*
 * Checks at launch that the app is still within its allowed use period. It asks network time
 * servers for the current time and quits when that time is past the configured expiry or when no
 * server answers. Awake hides both panels and parses the expiry string. Start runs a coroutine
 * that tries each server in order and decides on the first reply. The async helper sends a single
 * UDP time query and decodes the reply.
 */
using UnityEngine;
using System;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Collections;

public class TimeServerValidator : MonoBehaviour
{
    [SerializeField] private string[] ntpServers = { "time.windows.com" };
    /// <summary>
    /// Parsed with DateTime.TryParse, so the accepted format follows the current culture; a failed
    /// parse falls back to one year after launch.
    /// </summary>
    [SerializeField] private string expirationDateString = "2025-12-31";
    [SerializeField] private GameObject connectionErrorPanel;  // 인터넷 연결 오류 시 표시할 UI
    [SerializeField] private GameObject expirationPanel;       // 만료 시 표시할 UI
    private DateTime expirationDate;

    void Awake()
    {
        if (expirationPanel != null)
            expirationPanel.SetActive(false);
        if (connectionErrorPanel != null)
            connectionErrorPanel.SetActive(false);
        // 문자열을 DateTime으로 파싱
        if (DateTime.TryParse(expirationDateString, out DateTime parsedDate))
        {
            expirationDate = parsedDate;
            Debug.Log($"만료 날짜 설정: {expirationDate}");
        }
        else
        {
            Debug.LogError($"잘못된 날짜 형식: {expirationDateString}");
            // 기본값으로 현재 날짜에서 1년 후 설정
            expirationDate = DateTime.Now.AddYears(1);
            Debug.Log($"기본 만료 날짜로 설정: {expirationDate}");
        }
    }

    void Start()
    {
        StartCoroutine(ValidateTimeFromServer());
    }
    
    IEnumerator ValidateTimeFromServer()
    {
        // 인터넷 연결 확인
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            Debug.LogError("인터넷 연결이 필요합니다. 앱을 종료합니다.");
            ShowConnectionErrorMessage();
            yield return new WaitForSeconds(3);
            QuitApplication();
            yield break;
        }

        bool timeValidated = false;
        // Keeps only the latest failure for the final error message; it stays null when the server
        // list is empty, so an empty list also ends in the connection error and a quit.
        Exception lastException = null;
        
        // 모든 타임서버 시도
        foreach (string server in ntpServers)
        {
            Task<DateTime> timeTask = GetNetworkTimeAsync(server);
            
            // WaitForSeconds 대신 직접 폴링
            while (!timeTask.IsCompleted)
            {
                // A coroutine cannot await a Task, so this checks once per frame until the request
                // finishes or fails.
                yield return null;
            }
            
            if (timeTask.IsFaulted)
            {
                // Exceptions from an async Task arrive wrapped in an AggregateException; the inner
                // one holds the socket error or the timeout.
                lastException = timeTask.Exception?.InnerException;
                Debug.LogWarning($"서버 {server}에서 시간 검증 실패: {lastException?.Message}");
                yield return new WaitForSeconds(1);
                continue;
            }

            DateTime networkTime = timeTask.Result;
            Debug.Log($"현재 네트워크 시간: {networkTime} (서버: {server})");
            timeValidated = true;

            if (networkTime > expirationDate)
            {
                Debug.LogError("앱 사용 기간이 만료되었습니다.");
                ShowExpirationMessage();
                yield return new WaitForSeconds(3);
                // After the quit request, the break below still ends the loop, so no further
                // servers are asked.
                QuitApplication();
            }
            
            // 시간 검증 성공 시 루프 종료
            break;
        }
        
        // 모든 타임서버 연결 실패 시
        if (!timeValidated)
        {
            Debug.LogError($"모든 타임서버 연결 실패: {lastException?.Message}");
            ShowConnectionErrorMessage();
            yield return new WaitForSeconds(3);
            QuitApplication();
        }
    }

    async Task<DateTime> GetNetworkTimeAsync(string ntpServer)
    {
        var timeout = TimeSpan.FromSeconds(5);
        using var cts = new System.Threading.CancellationTokenSource(timeout);
        
        using var client = new UdpClient();
        
        // NTP 요청 패킷 생성
        byte[] ntpData = new byte[48];
        // Only the first byte of the 48-byte request is set; the rest stay zero.
        ntpData[0] = 0x1B;
        
        // UDP 통신 (NTP는 UDP 포트 123 사용)
        await client.SendAsync(ntpData, ntpData.Length, ntpServer, 123);
        
        // 서버 응답 대기
        var responseTask = client.ReceiveAsync();
        
        // Whichever task finishes first wins: a reply within five seconds is decoded, otherwise a
        // TimeoutException is thrown, which the coroutine sees as a faulted task.
        if (await Task.WhenAny(responseTask, Task.Delay(timeout)) == responseTask)
        {
            var result = await responseTask;
            byte[] ntpTime = result.Buffer;
            
            // NTP 패킷 해석
            ulong intPart = BitConverter.ToUInt32(ntpTime, 40);
            // Bytes 40 to 47 of the reply hold its transmit timestamp as big-endian seconds
            // followed by a 32-bit fraction; each half is read as 32 bits and swapped on
            // little-endian machines.
            ulong fractPart = BitConverter.ToUInt32(ntpTime, 44);
            
            if (BitConverter.IsLittleEndian)
            {
                intPart = SwapEndianness(intPart);
                fractPart = SwapEndianness(fractPart);
            }
            
            // Example: 3900000000 seconds with fraction 0x80000000 gives 3900000000000 plus
            // 2147483648000 / 4294967296 = 500, so 3900000000500 ms after the epoch built below.
            ulong milliseconds = (intPart * 1000 + (fractPart * 1000) / 0x100000000);
            DateTime networkDateTime = new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc)
                .AddMilliseconds((long)milliseconds);
                
            // Converted to local time, which is then compared with the expiry date that was parsed
            // without a time zone.
            return networkDateTime.ToLocalTime();
        }
        
        throw new TimeoutException("NTP 서버 응답 시간 초과");
    }
    
    uint SwapEndianness(ulong x)
    {
        // Reverses the four low bytes, e.g. 0x11223344 becomes 0x44332211; any higher bits are
        // dropped.
        return (uint)(((x & 0x000000ff) << 24) +
                      ((x & 0x0000ff00) << 8) +
                      ((x & 0x00ff0000) >> 8) +
                      ((x & 0xff000000) >> 24));
    }
    
    void ShowConnectionErrorMessage()
    {
        // Without a panel assigned, the message only goes to the log before the quit.
        if (connectionErrorPanel != null)
        {
            connectionErrorPanel.SetActive(true);
        }
        else
        {
            Debug.LogError("인터넷 연결이 필요합니다. 앱을 종료합니다.");
        }
    }
    
    void ShowExpirationMessage()
    {
        if (expirationPanel != null)
        {
            expirationPanel.SetActive(true);
        }
        else
        {
            Debug.LogError("앱 사용 기간이 만료되었습니다. 앱이 종료됩니다.");
        }
    }
    
    void QuitApplication()
    {
        Application.Quit();
    }
}
