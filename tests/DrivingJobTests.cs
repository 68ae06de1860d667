using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class DrivingJobTests
{
    static readonly string ReplayFile = Path.Combine(Application.dataPath, "replay.rpl");
    static bool On(string name) => Sim.Find(name) != null;
    static Vector3 Pos(string name) => Sim.Find(name).transform.position;
    static Rigidbody Body(string name) => Sim.Get<Rigidbody>(name);
    static string Lit() => string.Join(",", new[] { "Red", "Yellow", "Green" }.Where(On));
    static void Place(float z) => Sim.Find("Car").transform.position = new Vector3(0, 0, z);
    static void Press(KeyCode key) { Host.Hold(key); Host.Step(); }
    static void Click(string button) => Sim.Get<Button>(button).onClick.Invoke();

    // Holds the key frame by frame, as `KEY 1` typed each frame, until done holds.
    static bool Drive(KeyCode key, Func<bool> done, float seconds = 10f) =>
        Sim.Until(() => { bool d = done(); if (!d) Host.Hold(key); return d; }, seconds);

    // A lap from the origin: W through start into MustTarget, then S back through start.
    static void Lap()
    {
        File.Delete(ReplayFile);
        Sim.Build();
        Assert.True(Drive(KeyCode.W, () => Pos("Car").z > 19));
        Assert.True(Drive(KeyCode.S, () => On("FinishPanel")));
    }

    // Job 9: W drives, A steers left, "Manual Control" shows only while a key is held, Space logs the state.
    [Fact]
    public void KeyboardDrivesAndSteers()
    {
        Sim.Build();
        Host.Hold(KeyCode.W, 50);
        Host.Hold(KeyCode.A, 20);
        Host.Step(20);
        Assert.Contains("Manual", Sim.Text("ManualControlText"));
        Assert.Contains("Steer : -", Sim.Text("ManualControlText"));
        Host.Step(30);
        Assert.True(On("ManualControlText"));
        var car = Body("Car");
        Assert.True(car.position.z > 5f && car.position.x < 0f && car.transform.forward.x < -0.05f);
        Assert.Equal(10f, car.linearVelocity.magnitude, 0.1f);
        Host.Step();
        Assert.False(On("ManualControlText"));
        Assert.DoesNotContain("현재 상태", Sim.Log);
        Press(KeyCode.Space);
        Assert.Contains("현재 상태: 속도=", Sim.Log);
    }

    // Job 10: a lap runs TimerText as MM:SS.ms, stops it at the finish, stops the car, shows FinishPanel, writes replay.rpl.
    [Fact]
    public void LapIsTimedAndRecorded()
    {
        File.Delete(ReplayFile);
        Sim.Build();
        Assert.True(Drive(KeyCode.W, () => Pos("Car").z > 19));
        Assert.False(On("FinishPanel"));
        string running = Sim.Text("TimerText");
        Assert.Matches(@"^00:0\d\.\d\d$", running);
        Assert.False(File.Exists(ReplayFile));
        Assert.True(Drive(KeyCode.S, () => On("FinishPanel")));
        string final = Sim.Text("TimerText");
        Assert.Matches(@"^00:0\d\.\d\d$", final);
        Assert.True(string.CompareOrdinal(final, running) > 0);
        Vector3 stop = Pos("Car");
        Host.Hold(KeyCode.W, 50);
        Host.Step(50);
        Assert.Equal(final, Sim.Text("TimerText"));
        Assert.Equal(stop, Pos("Car"));
        Assert.Equal(Vector3.zero, Body("Car").linearVelocity);
        Assert.True(new FileInfo(ReplayFile).Length > 0);
    }

    // Job 11: hitting both cones and Samurai shows ConeText 02 and CarText 01; PrintCollisionStats lists them.
    [Fact]
    public void CollisionsAreCounted()
    {
        Sim.Build();
        Place(55); // before the first frame: past the AI triggers and the sign check
        Host.Step();
        Assert.Equal("00", Sim.Text("ConeText"));
        Assert.True(Drive(KeyCode.W, () => Sim.Text("ConeText") != "00", 3));
        Assert.Equal("02", Sim.Text("ConeText"));
        Assert.Equal("00", Sim.Text("CarText"));
        Assert.True(Drive(KeyCode.W, () => Sim.Text("CarText") != "00", 3));
        Assert.Equal("01", Sim.Text("CarText"));
        Assert.Equal(1, Host.Call(Sim.Find("CollisionDetector"), "PrintCollisionStats"));
        foreach (string line in new[] { "총 충돌 횟수: 3", " - coneL_1: 1회", " - coneR_1: 1회", " - Samurai: 1회",
            " - Minor: 0회", " - Moderate: 3회", " - Severe: 0회" })
            Assert.Contains(line, Sim.Log);
    }

    // Job 12: a cone is knocked away on the first hit only; ResetCone re-arms it.
    [Fact]
    public void ConeIsKnockedOncePerArming()
    {
        Sim.Build();
        Place(60); // before the first frame, so that R puts the car back here
        Host.Step();
        var cone = Body("coneL_1");
        Vector3 home = cone.position;
        Assert.True(Drive(KeyCode.W, () => cone.linearVelocity != Vector3.zero, 3));
        Sim.Seconds(0.5f);
        Assert.True(Vector3.Distance(home, cone.position) > 5f);
        Press(KeyCode.R); // cone and car back in place, both standing
        Assert.Equal(home, cone.position);
        Assert.True(Drive(KeyCode.W, () => Pos("Car").z > 75f, 3));
        Assert.Equal(home, cone.position);
        Assert.Equal(Vector3.zero, cone.linearVelocity);
        Assert.Equal(1, Host.Call(Sim.Find("coneL_1"), "ResetCone"));
        Press(KeyCode.R);
        Assert.True(Drive(KeyCode.W, () => cone.linearVelocity != Vector3.zero, 3));
    }

    // Job 13: the light cycles red 5 s -> green 5 s -> yellow 2 s -> red, only the current light's object active.
    [Fact]
    public void TrafficLightCycles()
    {
        Sim.Build();
        foreach (var (seconds, lit) in new[] { (4.9f, "Red"), (0.2f, "Green"), (4.8f, "Green"), (0.2f, "Yellow"),
            (1.8f, "Yellow"), (0.2f, "Red"), (4.8f, "Red"), (0.2f, "Green") })
        {
            Sim.Seconds(seconds);
            Assert.Equal(lit, Lit());
        }
    }

    // Job 14: crossing TrafficSignCheck on red shows " X", counts and logs it; on green nothing.
    [Fact]
    public void RedLightCrossingIsAViolation()
    {
        foreach (bool red in new[] { true, false })
        {
            Sim.Build();
            Place(40); // before the first frame: past the AI triggers, which would turn the light green
            if (!red) Assert.True(Sim.Until(() => Lit() == "Green"));
            Assert.True(Drive(KeyCode.W, () => Pos("Car").z > 54, 3));
            Assert.Equal(red ? "Red" : "Green", Lit());
            var detector = Sim.Get<TrafficViolationDetector>("TrafficSignCheck");
            Assert.Equal(red ? " X" : " O", Sim.Text("TrafficText"));
            Assert.Equal(red ? 1 : 0, detector.GetRedLightViolations());
            Assert.Equal(red ? 1 : 0, detector.GetTotalViolations());
            Assert.Equal(red, Sim.Log.Contains("Car이(가) 빨간불 신호 위반"));
        }
    }

    // Job 15: AITrigger-1/2 drive Car-AI-1 (VehicleController) and Car-AI-2 (Rigidbody) forward and back; green stays.
    [Fact]
    public void AiCarsDriveForwardAndBack()
    {
        Sim.Build();
        Place(25); // before the first frame: just short of the AI triggers
        Assert.True(Drive(KeyCode.W, () => Pos("Car").z > 33, 3));
        Assert.Equal("Green", Lit());
        float ai1 = 15, ai2 = -15;
        Sim.Until(() => { ai1 = Math.Min(ai1, Pos("Car-AI-1").x); ai2 = Math.Max(ai2, Pos("Car-AI-2").x); return false; }, 6.5f);
        Assert.InRange(ai1, 13f, 14.5f); // 5 % of 10 m/s for 3 s, along its forward (-X)
        Assert.InRange(ai2, -1f, 1f); // 5 m/s for 3 s along +X
        Assert.InRange(Pos("Car-AI-1").x, 14.8f, 15.2f);
        Assert.InRange(Pos("Car-AI-2").x, -15.2f, -14.8f);
        Assert.False(Sim.Until(() => Lit() != "Green", 20));
    }

    // Job 16: R puts listed objects back, stops vehicles and AI cars for good with their triggers armed again, resets light, timer, counters, TrafficText.
    [Fact]
    public void ResetPutsEverythingBack()
    {
        Sim.Build();
        Host.Step();
        Place(94.5f); // standing, after the reset manager took the origin: reverse through everything
        Assert.True(Drive(KeyCode.S, () => Sim.Text("TimerText") != "00:00.00"));
        var ai1 = Body("Car-AI-1");
        var ai2 = Body("Car-AI-2");
        Assert.True(Sim.Until(() => ai2.linearVelocity == Vector3.zero && ai2.position.x > -10)); // its pause: no velocity set in the R frame
        Assert.True(ai1.linearVelocity != Vector3.zero);
        Assert.Equal((" X", "02", "01", "Green"), (Sim.Text("TrafficText"), Sim.Text("ConeText"), Sim.Text("CarText"), Lit()));
        Press(KeyCode.R);
        Assert.Equal(Vector3.zero, Pos("Car"));
        Assert.Equal(new Vector3(15, 0, 60), ai1.position);
        Assert.Equal(new Vector3(-15, 0, 60), ai2.position);
        Assert.Equal(new Vector3(-1, 0, 70), Pos("coneL_1"));
        Assert.Equal(new Vector3(1, 0, 70), Pos("coneR_1"));
        Assert.True(Quaternion.identity == Sim.Find("coneL_1").transform.rotation);
        foreach (string name in new[] { "Car", "Car-AI-1", "Car-AI-2", "coneL_1", "coneR_1" })
            Assert.Equal(Vector3.zero, Body(name).linearVelocity);
        Assert.Equal(0f, Sim.Get<VehicleController>("Car-AI-1").GetCurrentSpeed());
        Assert.Equal(("00:00.00", " O", "00", "00", "Red"),
            (Sim.Text("TimerText"), Sim.Text("TrafficText"), Sim.Text("ConeText"), Sim.Text("CarText"), Lit()));
        Sim.Seconds(1); // the light's durations are back: still red
        Assert.Equal("Red", Lit());
        Assert.Equal("00:00.00", Sim.Text("TimerText"));
        Assert.Equal(Vector3.zero, Pos("Car"));
        Assert.False(Sim.Until(() => ai1.position != new Vector3(15, 0, 60) || ai2.position != new Vector3(-15, 0, 60), 5));
        Assert.True(Drive(KeyCode.W, () => Pos("Car").z > 36)); // through both triggers again
        Assert.True(Sim.Until(() => ai1.position.x < 14.5f && ai2.position.x > -10f, 4));
        Assert.False(Sim.Until(() => Lit() != "Green", 8));
    }

    // Job 17: after a lap, R then Yes plays the lap back along its path; everything resets at its end; a lap driven
    // after that plays back as that lap alone.
    [Fact]
    public void ReplayPlaysTheLapBack()
    {
        Lap();
        Press(KeyCode.R);
        Assert.True(On("PopupPanel"));
        Assert.Equal(Vector3.zero, Pos("Car"));
        Click("Yes");
        Assert.False(On("PopupPanel"));
        float far = 0;
        Assert.True(Sim.Until(() => { far = Math.Max(far, Pos("Car").z); return Sim.Log.Contains("Replay completed"); }));
        Assert.InRange(far, 19f, 22f);
        Assert.Equal(Vector3.zero, Pos("Car"));
        Assert.Equal("00:00.00", Sim.Text("TimerText"));
        Assert.False(On("FinishPanel"));
        Assert.True(Drive(KeyCode.W, () => Pos("Car").z > 19)); // the car drives again
        Assert.True(Drive(KeyCode.S, () => On("FinishPanel")));
        float lap = (float)TimeSpan.ParseExact(Sim.Text("TimerText"), @"mm\:ss\.ff", null).TotalSeconds;
        Press(KeyCode.R);
        Click("Yes");
        float start = Time.time;
        Assert.True(Sim.Until(() => Sim.Log.Split("Replay completed").Length > 2, 30));
        Assert.Equal(lap, Time.time - start, 0.2f);
    }

    // Job 17, no file: Yes logs "Replay file not found" and nothing moves; No just closes the popup.
    [Fact]
    public void ReplayWithoutFileDoesNothing()
    {
        File.Delete(ReplayFile);
        Sim.Build();
        Press(KeyCode.R);
        Assert.True(On("PopupPanel"));
        Place(5); // standing: a replay or its closing reset would move the car
        Click("Yes");
        Sim.Seconds(1);
        Assert.Contains("[Error] Replay file not found", Sim.Log);
        Assert.False(On("PopupPanel"));
        Assert.Equal(new Vector3(0, 0, 5), Pos("Car"));
        Press(KeyCode.R);
        Assert.True(On("PopupPanel"));
        Place(5);
        Click("No");
        Sim.Seconds(1);
        Assert.False(On("PopupPanel"));
        Assert.Equal(new Vector3(0, 0, 5), Pos("Car"));
        Assert.Single(Sim.Log.Split("Replay file not found").Skip(1));
    }

    // Rule: W beats S and D beats A when both are held.
    [Fact]
    public void KeyPriorities()
    {
        Sim.Build();
        foreach (var key in new[] { KeyCode.W, KeyCode.S, KeyCode.D, KeyCode.A }) Host.Hold(key, 50);
        Host.Step(50);
        Assert.True(Body("Car").linearVelocity.z > 9f);
        Assert.True(Sim.Find("Car").transform.forward.x > 0.05f);
    }

    // Rule: a car standing in start does not restart the running timer, and TimerText counts minutes past 60 s.
    [Fact]
    public void TimerCountsMinutes()
    {
        Sim.Build();
        Place(9); // before the first frame: standing inside start
        Host.Step();
        Assert.True(Sim.Until(() => Sim.Text("TimerText") != "00:00.00", 2));
        Sim.Seconds(61);
        Assert.Matches(@"^01:01\.0\d$", Sim.Text("TimerText"));
        Assert.False(On("FinishPanel"));
    }
}
