using System;
using System.Buffers.Binary;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class UiJobTests
{
    static Transform Car => Sim.Find("Car").transform;

    static void Place(float x, float z)
    {
        Host.Call(Sim.Find("Car"), "EmergencyStop");
        Car.position = new Vector3(x, 0, z);
    }

    static void Click(string button) => Sim.Get<Button>(button).onClick.Invoke();

    // Job 18: W pans, scroll zooms (perspective: height), right drag pans, middle click toggles following, JumpToTarget.
    [Fact]
    public void TopViewCameraPansZoomsAndFollows()
    {
        Sim.Build();
        Host.Step();
        var cam = Sim.Find("TopViewCamera").transform;
        Assert.Equal(new Vector3(0, 20, -20), cam.position);
        Assert.True(Vector3.Angle(cam.forward, Car.position - cam.position) < 0.01f);   // the 45° view centres the car
        Host.Hold(KeyCode.W, 10);
        Host.Step(10);
        Assert.Equal(2f - 20f, cam.position.z, 3);
        Host.Scroll(2);
        Host.Step();
        Assert.Equal(16f, cam.position.y, 3);
        Host.Mouse(1, 3, 0);
        Host.Step();
        Assert.Equal(-0.6f, cam.position.x, 3);
        Place(30, 5);
        Host.Mouse(2);
        Sim.Seconds(3);
        Assert.Equal(30f, cam.position.x, 1);
        Assert.Equal(5f - 16f, cam.position.z, 1);
        Host.Mouse(2);
        Place(-30, 15);
        Sim.Seconds(1);
        Assert.Equal(30f, cam.position.x, 1);
        Host.Call(Sim.Find("TopViewCamera"), "JumpToTarget");
        Assert.Equal(new Vector3(-30, 16, 15 - 16), cam.position);
    }

    // Rule (job 18): zoom is clamped to 5..30, so the perspective height stays within 10..60.
    [Fact]
    public void ZoomStaysWithinBounds()
    {
        Sim.Build();
        Host.Step();
        var cam = Sim.Find("TopViewCamera").transform;
        Host.Scroll(-100);
        Host.Step();
        Assert.Equal(60f, cam.position.y, 3);
        Host.Scroll(100);
        Host.Step();
        Assert.Equal(10f, cam.position.y, 3);
    }

    // Job 19: VersionText shows "v" and the application version.
    [Fact]
    public void VersionTextShowsVersion()
    {
        Sim.Build();
        Host.Step();
        Assert.Equal("v" + Application.version, Sim.Text("VersionText"));
    }

    // Job 20: ShowButton without a selection shows the error, with DropdownB 2 the selected values.
    [Fact]
    public void DropdownSampleShowsSelection()
    {
        Sim.Build();
        Host.Step();
        Click("ShowButton");
        Assert.Equal("Error: Please make a selection", Sim.Text("DropdownText"));
        Sim.Get<TMP_Dropdown>("DropdownB").value = 2;
        Click("ShowButton");
        Assert.Equal("Selected values:\n0 - 2", Sim.Text("DropdownText"));
    }

    // Job 21: driving through ColliderZone shows ZoneText while inside and hides it after.
    [Fact]
    public void ZoneTextShowsWhileInsideZone()
    {
        Sim.Build();
        Host.Step();
        Place(0, 74);
        var canvas = Sim.Find("Canvas").transform;
        var zone = Enumerable.Range(0, canvas.childCount).Select(canvas.GetChild).First(t => t.name == "ZoneText").gameObject;
        Host.Hold(KeyCode.W);
        Assert.True(Sim.Until(() => zone.activeSelf));
        Assert.InRange(Car.position.z, 76f, 83f);
        Assert.True(Sim.Until(() => !zone.activeSelf));
        Assert.InRange(Car.position.z, 81f, 86f);
    }

    // Job 22: GenerateColliders makes Lane_Nodes and 19 LaneLine trigger capsules; TestColliders passes; gizmos draw.
    [Fact]
    public void LaneCollidersGenerateTestAndDraw()
    {
        Sim.Build();
        Host.Step();
        var lane = Sim.Find("Lane");
        Host.Call(lane, "GenerateColliders");
        Assert.Equal(20, Sim.Find("Lane_Nodes").transform.childCount);
        var cols = Sim.Find("Lane_Colliders").transform;
        Assert.Equal(19, cols.childCount);
        for (int i = 0; i < 19; i++)
        {
            var c = cols.GetChild(i).GetComponent<CapsuleCollider>();
            Assert.True(c.isTrigger && c.CompareTag("LaneLine"));
        }
        int before = Sim.Log.Length;
        Host.Call(lane, "TestColliders");
        Host.DrawGizmos();
        var log = Sim.Log.Substring(before);
        Assert.DoesNotContain("[Warning]", log);
        Vector3 N(int i) => new Vector3(-2 + i * 0.5f, 0.05f, 0);
        for (int i = 0; i < 20; i++) Assert.Contains($"Gizmos sphere {N(i)} r=0.1 ", log);
        for (int i = 0; i < 19; i++) Assert.Contains($"Gizmos line {N(i)} {N(i + 1)} ", log);
    }

    // Job 23: `click ExitButton` ends the started program at once, long before the expiry check would.
    [Fact]
    public async Task ExitButtonEndsTheProcess()
    {
        var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Example.dll"))
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            UseShellExecute = false,
        };
        using var p = Process.Start(start);
        try
        {
            await p.StandardOutput.ReadLineAsync().WaitAsync(TimeSpan.FromSeconds(10));
            _ = p.StandardOutput.ReadToEndAsync();
            p.StandardInput.WriteLine("click ExitButton");
            p.StandardInput.Flush();
            Assert.True(p.WaitForExit(2000), "the process still runs");
        }
        finally
        {
            if (!p.HasExited) p.Kill();
        }
    }

    // Answers NTP requests on 127.0.0.1:123 with this machine's clock.
    sealed class TimeServer : IDisposable
    {
        readonly UdpClient udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 123));

        public TimeServer() => new Thread(() =>
        {
            try
            {
                while (true)
                {
                    var from = new IPEndPoint(IPAddress.Any, 0);
                    udp.Receive(ref from);
                    var reply = new byte[48];
                    reply[0] = 0x1C;
                    var ticks = (DateTime.UtcNow - new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc)).Ticks;
                    BinaryPrimitives.WriteUInt32BigEndian(reply.AsSpan(40), (uint)(ticks / TimeSpan.TicksPerSecond));
                    BinaryPrimitives.WriteUInt32BigEndian(reply.AsSpan(44), (uint)(ticks % TimeSpan.TicksPerSecond * 0x100000000L / TimeSpan.TicksPerSecond));
                    udp.Send(reply, 48, from);
                }
            }
            catch (Exception) { }
        }) { IsBackground = true }.Start();

        public void Dispose() => udp.Dispose();
    }

    // Builds with the expiry check and without GameCloser (its kill would end the test run).
    static (GameObject error, GameObject expired) BuildExpiryCheck()
    {
        Sim.Build(expiryCheck: true);
        UnityEngine.Object.DestroyImmediate(GameObject.Find("GameCloser"));
        var panels = (Sim.Find("ConnectionErrorPanel"), Sim.Find("ExpirationPanel"));
        Host.Step();
        return panels;
    }

    // Steps until the condition holds, at most ~8 s of real time: the validator waits for the network in real time.
    static bool RealUntil(Func<bool> condition)
    {
        var clock = Stopwatch.StartNew();
        return Sim.Until(() => condition() || clock.Elapsed.TotalSeconds > 8, 1e5f) && condition();
    }

    static bool UntilQuit() => RealUntil(() => Host.QuitRequested);

    // Job 24: past 2025-12-31 by the time server, ExpirationPanel shows and the program quits 3 s later.
    [Fact]
    public void ExpiredDateShowsPanelAndQuits()
    {
        using var server = new TimeServer();
        var (error, expired) = BuildExpiryCheck();
        Assert.True(RealUntil(() => expired.activeSelf));
        float shown = Time.time;
        Assert.True(UntilQuit());
        Assert.Equal(3f, Time.time - shown, 1);
        Assert.False(error.activeSelf);
    }

    // Rule (job 24): no time server answers, so ConnectionErrorPanel shows and the program quits.
    [Fact]
    public void NoTimeServerShowsConnectionErrorAndQuits()
    {
        var (error, expired) = BuildExpiryCheck();
        Assert.True(UntilQuit());
        Assert.True(error.activeSelf);
        Assert.False(expired.activeSelf);
    }
}
