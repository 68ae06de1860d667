// The rules, branches and error paths the jobs rest on, each through the start's scene.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Type = CollisionDetector.CollisionType;

public class RuleTests
{
    static Transform Car => Sim.Find("Car").transform;
    static VehicleController Vc => Sim.Get<VehicleController>("Car");
    static TrafficLight Light => Sim.Get<TrafficLight>("PREFAB_trafficLight-2B_1");
    static CollisionDetector Detector => Sim.Get<CollisionDetector>("CollisionDetector");
    static TrafficViolationDetector Violations => Sim.Get<TrafficViolationDetector>("TrafficSignCheck");
    static string ReplayPath => Path.Combine(Application.dataPath, "replay.rpl");

    // Builds the scene, runs its first frame and puts the car at z, rolling along +Z at exactly speed m/s.
    static void Scene(float z, float speed = 0f)
    {
        Sim.Build();
        Host.Step();
        Car.position = new Vector3(0, 0, z);
        Sim.Set(Vc, "currentSpeed", speed);
        Sim.Set(Vc, "targetSpeed", speed);
    }

    static float Yaw(string wheel)
    {
        var f = Sim.Find(wheel).transform.localRotation * Vector3.forward;
        return Mathf.Atan2(f.x, f.z) * Mathf.Rad2Deg;
    }

    // CollisionDetector: an impact below minImpactForce (1) is not counted; below 5 Minor, from 5 Moderate, from 15 Severe.
    [Theory]
    [InlineData(0.99f, null)]
    [InlineData(1f, Type.Minor)]
    [InlineData(4.99f, Type.Minor)]
    [InlineData(5f, Type.Moderate)]
    [InlineData(14.99f, Type.Moderate)]
    [InlineData(15f, Type.Severe)]
    public void ImpactThresholdAndSeverity(float speed, Type? type)
    {
        Scene(85.99f, speed); // the car's front 0.01 m short of Samurai
        Sim.Seconds(0.2f);
        Assert.Equal(type == null ? 0 : 1, Detector.GetTotalCollisions());
        foreach (Type t in new[] { Type.Minor, Type.Moderate, Type.Severe })
            Assert.Equal(t == type ? 1 : 0, Detector.GetCollisionsByType(t));
        Assert.Equal(type == null ? "00" : "01", Sim.Text("CarText"));
    }

    // CollisionDetector filter: a listed object's child counts; an unlisted object is ignored, statistics untouched.
    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void DetectableObjectFilter(bool listParent)
    {
        Scene(85.99f, 5f);
        var group = new GameObject("Obstacles");
        Sim.Find("Samurai").transform.parent = group.transform;
        Detector.AddDetectableObject(listParent ? group : Sim.Find("coneL_1"));
        Sim.Seconds(0.2f);
        int n = listParent ? 1 : 0;
        Assert.Equal(n, Detector.GetTotalCollisions());
        Assert.Equal(n, Detector.GetCollisionsByObject("Samurai"));
        Assert.Equal(n, Detector.GetAllTypeStatistics().Values.Sum());
        Assert.Equal(n, Detector.GetCollisionLog().Count);
        Assert.Equal(listParent ? "01" : "00", Sim.Text("CarText"));
    }

    // CollisionDetector: coneL/coneR names count as cones, Samurai as a car, any other name in neither.
    [Theory]
    [InlineData("coneR_1", "01", "00")]
    [InlineData("Samurai", "00", "01")]
    [InlineData("Car-AI-1", "00", "00")]
    public void ConesAndCarsCountedByName(string name, string cones, string cars)
    {
        Scene(0f, 5f);
        Sim.Find(name).transform.position = new Vector3(0, 0, 6);
        Assert.True(Sim.Until(() => Detector.GetTotalCollisions() == 1, 2f));
        Assert.Equal(1, Detector.GetCollisionsByObject(name));
        Assert.Equal(cones, Sim.Text("ConeText"));
        Assert.Equal(cars, Sim.Text("CarText"));
    }

    // TrafficViolationDetector: slower than minSpeedThreshold (0.5) is not flagged; yellow counts only with countYellowViolation.
    [Theory]
    [InlineData(0.49f, 0, true, " O")]
    [InlineData(0.5f, 0, true, " X")]
    [InlineData(5f, 1, true, " X")]
    [InlineData(5f, 1, false, " O")]
    public void ViolationNeedsSpeedAndCountedLight(float speed, int light, bool countYellow, string shown)
    {
        Scene(46.95f, speed); // front 0.05 m short of the zone
        Violations.countYellowViolation = countYellow;
        Light.SetManualLight(light);
        Sim.Seconds(1f);
        Assert.Equal(shown, Sim.Text("TrafficText"));
        Assert.Equal(shown == " X" ? 1 : 0, Violations.GetTotalViolations());
    }

    // TrafficViolationDetector: a vehicle already inside when the light turns red is flagged once, not once a frame.
    [Fact]
    public void InsideWhenRedFlaggedOnce()
    {
        Scene(48f, 1f);
        Light.SetManualLight(2);
        Sim.Seconds(0.5f);
        Assert.Equal(" O", Sim.Text("TrafficText"));
        Light.SetManualLight(0);
        Sim.Seconds(1f);
        Assert.Equal(" X", Sim.Text("TrafficText"));
        Assert.Equal(1, Violations.GetRedLightViolations());
        Assert.Single(Regex.Matches(Sim.Log, "빨간불 신호 위반"));
    }

    // TrafficViolationDetector: a body without a VehicleController (Car-AI-2) crossing on red is not taken for a vehicle.
    [Fact]
    public void NonVehicleIgnored()
    {
        Scene(0f);
        Light.SetManualLight(0);
        var ai = Sim.Get<Rigidbody>("Car-AI-2");
        ai.rotation = Quaternion.identity;
        ai.position = new Vector3(0, 0, 46);
        ai.linearVelocity = new Vector3(0, 0, 5);
        Sim.Seconds(0.4f); // now inside the zone
        Assert.Empty(Sim.Field<IDictionary>(Violations, "vehiclesInZone"));
        Sim.Seconds(1f);
        Assert.Equal(" O", Sim.Text("TrafficText"));
        Assert.Equal(0, Violations.GetTotalViolations());
    }

    // SingleColliderTimer: the finish needs MustTarget passed, and a pass within cooldownBetweenPasses (1 s) is ignored.
    [Fact]
    public void LapFinishNeedsMustTargetAndCooldown()
    {
        Scene(0f);
        var timer = Sim.Get<SingleColliderTimer>("start");
        void Pass(float z) { Car.position = new Vector3(0, 0, z); Host.Step(); Car.position = Vector3.zero; Host.Step(); }
        try
        {
            Sim.Seconds(1f);
            Pass(10); // start
            Sim.Seconds(1.5f);
            Pass(10); // through start again without MustTarget
            Pass(20); // MustTarget
            Pass(10); // through start within 1 s of the last pass
            Sim.Seconds(0.5f);
            string shown = Sim.Text("TimerText");
            Sim.Seconds(0.6f);
            Assert.NotEqual(shown, Sim.Text("TimerText"));
            Assert.False(timer.FinishPanel.activeSelf);
            Assert.True(Vc.vehicleMove);
            Pass(10); // after the cooldown
            shown = Sim.Text("TimerText");
            Sim.Seconds(0.5f);
            Assert.Equal(shown, Sim.Text("TimerText"));
            Assert.True(timer.FinishPanel.activeSelf);
            Assert.False(Vc.vehicleMove);
        }
        finally { File.Delete(ReplayPath); }
    }

    // Writes a replay of the car (at carZ) and the light (at lightIndex), encrypted with key as ReplayMaker does.
    static void WriteReplay(string key, params (float time, float carZ, int lightIndex)[] frames)
    {
        var file = new ReplayStructure.ReplayFile
        {
            version = 1, recordingDuration = 2f, framesCount = frames.Length, recordedObjectsCount = 2,
            gameStateFrames = frames.Select(f => new ReplayStructure.GameStateFrame
            {
                timestamp = f.time,
                objectStates = new[]
                {
                    new ReplayStructure.ObjectState { objectName = "Car", position = new Vector3(0, 0, f.carZ), rotation = Quaternion.identity },
                    new ReplayStructure.ObjectState { objectName = "PREFAB_trafficLight-2B_1", position = new Vector3(4, 0, 50),
                        rotation = Quaternion.identity, trafficLightIndex = f.lightIndex },
                },
            }).ToArray(),
        };
        File.WriteAllText(ReplayPath, (string)Sim.Invoke(Sim.Get<ReplayMaker>("Replay"), "EncryptString", JsonUtility.ToJson(file), key));
        Host.Hold(KeyCode.R);
        Host.Step();
        Sim.Get<Button>("Yes").onClick.Invoke();
    }

    // ReplayExcutor: halfway between two frames' timestamps the car is halfway; the light keeps the current frame's index.
    [Fact]
    public void ReplayInterpolatesPosesNotLights()
    {
        Scene(0f);
        try
        {
            WriteReplay("REPLAY_ENCRYPTION_KEY", (0f, 0f, 2), (1f, 10f, 0));
            Sim.Seconds(0.5f);
            Assert.Equal(5f, Car.position.z, 2);
            Assert.Equal(2, Light.GetCurrentLightIndex());
            Assert.Equal(new Vector3(4, 0, 50), Light.transform.position);
        }
        finally { File.Delete(ReplayPath); }
    }

    // ReplayExcutor: a replay file written with another key is refused with an error log, and nothing moves.
    [Fact]
    public void ReplayWithOtherKeyRefused()
    {
        Scene(0f);
        try
        {
            WriteReplay("ANOTHER_REPLAY_KEY", (0f, 30f, 2), (1f, 40f, 2));
            Sim.Seconds(0.5f);
            Assert.Contains("[Error] Error loading replay data", Sim.Log);
            Assert.Equal(Vector3.zero, Car.position);
            Assert.Equal(0, Light.GetCurrentLightIndex());
            Sim.Seconds(5f);
            Assert.Equal(2, Light.GetCurrentLightIndex()); // still cycling
        }
        finally { File.Delete(ReplayPath); }
    }

    // TFPublisher: Unity (x,y,z) -> ROS (z,-x,y) and back; a rotation turns ROS vectors as it turns Unity ones (yaw -> about Z).
    [Fact]
    public void RosConversionsAndRoundTrip()
    {
        var p = new Vector3(1, 2, 3);
        Assert.Equal(new Vector3(3, -1, 2), TFPublisher.ConvertPositionToROS(p));
        Assert.Equal(p, TFPublisher.ConvertPositionToUnity(TFPublisher.ConvertPositionToROS(p)));
        var yaw = TFPublisher.ConvertRotationToROS(Quaternion.Euler(0, 90, 0));
        Assert.True((yaw * Vector3.right - new Vector3(0, -1, 0)).magnitude < 1e-5f); // ROS yaw -90 about Z
        var q = Quaternion.Euler(20, 60, -35);
        var v = new Vector3(0.3f, -1, 2);
        var ros = TFPublisher.ConvertRotationToROS(q);
        Assert.True((TFPublisher.ConvertPositionToROS(q * v) - ros * TFPublisher.ConvertPositionToROS(v)).magnitude < 1e-5f);
        var back = TFPublisher.ConvertRotationToUnity(ros);
        Assert.Equal(new[] { q.x, q.y, q.z, q.w }, new[] { back.x, back.y, back.z, back.w });
    }

    // VehicleController.SetControl clamps speed and steering to ±100 % (10 m/s, 30°).
    [Theory]
    [InlineData(250f, -250f, 10f, -30f)]
    [InlineData(-250f, 250f, -10f, 30f)]
    public void SetControlClamps(float speed, float steer, float mps, float angle)
    {
        Scene(0f);
        Vc.SetControl(speed, steer);
        Sim.Seconds(3f);
        Assert.Equal(mps, Vector3.Dot(Sim.Get<Rigidbody>("Car").linearVelocity, Car.forward), 2);
        Assert.Equal(angle, Yaw("WheelFL"), 2);
    }

    // VehicleController: vehicleMove=false stops the body and straightens the wheels; EmergencyStop stops at once.
    [Fact]
    public void StopsAtOnce()
    {
        Scene(0f);
        var body = Sim.Get<Rigidbody>("Car");
        Vc.SetControl(50, 50);
        Sim.Seconds(1f);
        Assert.True(Yaw("WheelFR") > 10f);
        Vc.vehicleMove = false;
        var at = Car.position;
        Sim.Seconds(0.2f);
        Assert.Equal(at, Car.position);
        Assert.Equal(0f, body.linearVelocity.magnitude + body.angularVelocity.magnitude);
        Assert.Equal(0f, Yaw("WheelFR"), 3);
        Vc.vehicleMove = true;
        Sim.Seconds(0.2f);
        Assert.True(body.linearVelocity.magnitude > 2f);
        Vc.EmergencyStop();
        at = Car.position;
        Sim.Seconds(0.2f);
        Assert.Equal(at, Car.position);
        Assert.Equal(0f, body.linearVelocity.magnitude);
    }

    // TrafficLight: red 5 s, green 5 s, yellow 2 s, red again; only the current light's object is active.
    [Fact]
    public void LightCycleOrderAndDurations()
    {
        Sim.Build();
        var lights = Sim.Field<GameObject[]>(Light, "lights");
        var runs = new List<(int light, int frames)>();
        for (int i = 0; i < 700; i++)
        {
            Host.Step();
            int now = Light.GetCurrentLightIndex();
            Assert.Equal(new[] { now == 0, now == 1, now == 2 }, lights.Select(l => l.activeSelf));
            if (runs.Count > 0 && runs[^1].light == now) runs[^1] = (now, runs[^1].frames + 1);
            else runs.Add((now, 1));
        }
        Assert.Equal(new[] { 0, 2, 1, 0 }, runs.Select(r => r.light));
        Assert.InRange(runs[0].frames, 249, 251);
        Assert.InRange(runs[1].frames, 249, 251);
        Assert.InRange(runs[2].frames, 99, 101);
    }

    // TrafficLight: SetManualLight stops the cycle; initLights restores the durations the AI trigger changed and shows red.
    [Fact]
    public void ManualLightAndInitLights()
    {
        Scene(30f); // in AITrigger-1: red and yellow now last 0.0001 s, green for ever
        Sim.Seconds(0.2f);
        Assert.Equal(2, Light.GetCurrentLightIndex());
        Light.SetManualLight(1);
        Sim.Seconds(1f);
        Assert.Equal(1, Light.GetCurrentLightIndex());
        Light.initLights();
        Assert.Equal(0, Light.GetCurrentLightIndex());
        Sim.Seconds(4.8f);
        Assert.Equal(0, Light.GetCurrentLightIndex());
        Sim.Seconds(0.4f);
        Assert.Equal(2, Light.GetCurrentLightIndex());
    }
}
