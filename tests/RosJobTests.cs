using System;
using System.IO;
using System.Linq;
using System.Threading;
using RosMessageTypes.BuiltinInterfaces;
using RosMessageTypes.Nordetia;
using RosMessageTypes.Sensor;
using RosMessageTypes.Std;
using RosMessageTypes.Tf2;
using Unity.Robotics.ROSTCPConnector.MessageGeneration;
using UnityEngine;
using Xunit;

public class RosJobTests
{
    static bool Connected => Sim.Get<ROSConnector>("Car").IsConnected();

    // Steps game time until the condition holds, giving the link's threads real time too.
    static bool Until(Func<bool> condition) => Sim.Until(() => { Thread.Sleep(2); return condition(); }, 60);

    // Waits in real time, without stepping, for what is on its way to the listener.
    static void Wait(Func<bool> condition) { for (int i = 0; i < 100 && !condition(); i++) Thread.Sleep(50); }

    static RosListener Linked()
    {
        var ros = new RosListener();
        Sim.Build(ros.Port);
        Assert.True(Until(() => Connected));
        return ros;
    }

    static double Stamp(HeaderMsg header) => header.stamp.sec + header.stamp.nanosec / 1e9;

    // Frames of each topic whose header stamps fall within the next 2 s of game time.
    static int[] Rate(RosListener ros, params string[] topics)
    {
        double t = Time.timeAsDouble;
        Func<string, double[]> stamps = topic => ros.Messages(topic, HeaderMsg.Deserialize).Select(Stamp).ToArray();
        Sim.Seconds(2.2f);
        Wait(() => topics.All(topic => stamps(topic).Any(s => s >= t + 2)));
        return topics.Select(topic => stamps(topic).Count(s => s >= t && s < t + 2)).ToArray();
    }

    // The last message on a topic, once one has come (stamped at `since` or later, if given).
    static T Last<T>(RosListener ros, string topic, Func<MessageDeserializer, T> read, double since = 0)
    {
        Wait(() => since == 0 ? ros.Received.Any(f => f.topic == topic) : ros.Messages(topic, HeaderMsg.Deserialize).Any(h => Stamp(h) >= since));
        return ros.Messages(topic, read).Last();
    }

    // Job 1: `control 50 0` drives the car along +Z at 5 m/s; `control -30 20` backs and turns.
    [Fact]
    public void ControlCommandsDriveTheCar()
    {
        using var ros = Linked();
        ros.Send("/vehicle/Control", new NordetiaMotorMsg(new HeaderMsg(), 0f, 50f));
        Sim.Seconds(2);
        var car = Sim.Get<Rigidbody>("Car");
        Assert.Equal(5f, car.linearVelocity.z, 1);
        Assert.True(car.position.z > 5f);
        ros.Send("/vehicle/Control", new NordetiaMotorMsg(new HeaderMsg(), 20f, -30f));
        Sim.Seconds(2);
        Assert.True(car.linearVelocity.z < 0f);
        Assert.NotEqual(0f, car.rotation.eulerAngles.y, 1);
    }

    // Job 2: a log line when the link comes and when it goes; sensors publish only while linked.
    [Fact]
    public void LinkStateIsLoggedAndGatesTheSensors()
    {
        using var ros = Linked();
        Assert.DoesNotContain("데이터 발행", Sim.Log);
        Assert.Contains("ROS 연결이 활성화되었습니다.", Sim.Log);
        Sim.Seconds(0.2f);
        Last(ros, "/vehicle/Imu", ImuMsg.Deserialize);
        ros.Dispose();
        Assert.True(Until(() => !Connected));
        Assert.Contains("ROS 연결이 끊어졌습니다.", Sim.Log);
        int mark = Sim.Log.Length;
        Sim.Seconds(1);
        Assert.DoesNotContain("데이터 발행", Sim.Log.Substring(mark));
    }

    // Job 3: LaserScan on /vehicle/Lidar at 10 Hz (as the 0.02 s frames allow) with the distances around; L toggles the ray lines.
    [Fact]
    public void LidarScansAtTenHertzAndDrawsRays()
    {
        Sim.Build();
        Assert.Equal(1, Host.Call(Sim.Find("Lidar"), "TestLidar"));   // before Start, as the context menu in edit mode
        Assert.Contains("LidarSensor: Test completed.", Sim.Log);
        using var ros = Linked();
        Assert.InRange(Rate(ros, "/vehicle/Lidar")[0], 16, 20);
        var scan = Last(ros, "/vehicle/Lidar", LaserScanMsg.Deserialize);
        Assert.Equal(("lidar_frame", 360), (scan.header.frame_id, scan.ranges.Length));
        Assert.Equal(Math.PI / 180, scan.angle_increment, 5);
        Assert.Equal(88f, scan.ranges[0], 1);     // Samurai's back, straight ahead
        Assert.Equal(100f, scan.ranges[180]);     // nothing behind: the max range
        Assert.Null(Sim.Find("LidarRay"));
        Host.Hold(KeyCode.L);
        Host.Step();
        Assert.Contains("LidarSensor: Visualization enabled", Sim.Log);
        Assert.NotNull(Sim.Find("LidarRay"));
        Host.Hold(KeyCode.L);
        Host.Step();
        Assert.Contains("LidarSensor: Visualization disabled", Sim.Log);
        Assert.Equal(1, Host.Call(Sim.Find("Lidar"), "TestLidar"));
        Assert.Contains("LidarSensor: Test completed.", Sim.Log);
    }

    // Job 4: CompressedImage and rgb8 Image at 10 Hz (as the frames allow); F5 writes a PNG under persistentDataPath.
    [Fact]
    public void CameraStreamsAtTenHertzAndF5SavesPng()
    {
        using var ros = Linked();
        Assert.All(Rate(ros, "/vehicle/compressedImage", "/usb_cam/image_raw"), n => Assert.InRange(n, 16, 20));
        var png = new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' };
        var image = Last(ros, "/vehicle/compressedImage", CompressedImageMsg.Deserialize);
        Assert.Equal(("png", "camera_frame"), (image.format, image.header.frame_id));
        Assert.Equal(png, image.data.Take(4));
        var raw = Last(ros, "/usb_cam/image_raw", ImageMsg.Deserialize);
        Assert.Equal(("rgb8", 640u, 480u, 1920u, 921600), (raw.encoding, raw.width, raw.height, raw.step, raw.data.Length));
        Color32 sky = Sim.Get<Camera>("Camera").backgroundColor;
        Assert.Equal(new[] { sky.r, sky.g, sky.b }, raw.data.Skip(921597));
        var start = DateTime.Now.AddSeconds(-1);
        Host.Hold(KeyCode.F5);
        Host.Step();
        var file = new DirectoryInfo(Application.persistentDataPath).GetFiles("CameraCapture_*.png").Single(f => f.LastWriteTime > start);
        Assert.Equal(png, File.ReadAllBytes(file.FullName).Take(4));
        file.Delete();
    }

    // Job 5: `screen` shows SubScreen's RawImage with the camera's last frame, 640x480.
    [Fact]
    public void SubScreenShowsTheCameraFrame()
    {
        using var ros = Linked();
        Sim.Seconds(0.1f);
        Host.Screen();
        Assert.Contains("SubScreen (0.00, 0.00, 0.00) image=640x480", Sim.Log);
    }

    // Job 6: Imu on /vehicle/Imu: the upward specific force of gravity in linear_acceleration at rest, and the
    // forward acceleration when driving: at a 10 Hz update rate, the velocity change over the 0.1 s between updates.
    [Fact]
    public void ImuCarriesGravityAndAcceleration()
    {
        using var ros = Linked();
        Sim.Set(Sim.Get<IMUSensor>("IMU"), "updateRate", 10f);
        Sim.Seconds(0.2f);
        var rest = Last(ros, "/vehicle/Imu", ImuMsg.Deserialize);
        Assert.Equal("imu_frame", rest.header.frame_id);
        var a = rest.linear_acceleration;
        Assert.True(Math.Abs(a.x) < 0.1 && Math.Abs(a.y) < 0.1 && Math.Abs(a.z - 9.81) < 0.1, $"{a.x} {a.y} {a.z}");
        ros.Send("/vehicle/Control", new NordetiaMotorMsg(new HeaderMsg(), 0f, 50f));
        Assert.True(Until(() => Sim.Get<Rigidbody>("Car").linearVelocity.z > 4));
        Last(ros, "/vehicle/Imu", ImuMsg.Deserialize, Time.timeAsDouble - 0.01);
        var drive = ros.Messages("/vehicle/Imu", ImuMsg.Deserialize).Select(m => m.linear_acceleration).MaxBy(v => v.y);
        Assert.True(drive.y > 10 && drive.y < 26 && Math.Abs(drive.x) < 0.1, $"{drive.x} {drive.y}");
    }

    // Job 7 (car moving, as frames publish on change): /tf carries odom, base_link and the sensor frames, /tf_static world->map; the overlays; the console calls.
    [Fact]
    public void TfTreeIsPublished()
    {
        using var ros = Linked();
        Assert.Equal(1, Host.Call(Sim.Find("map"), "RepublishStaticTransforms"));
        var world = Assert.Single(Last(ros, "/tf_static", TFMessageMsg.Deserialize).transforms);
        Assert.Equal(("world", "map"), (world.header.frame_id, world.child_frame_id));
        Assert.Equal(1, Host.Call(Sim.Find("TFManager"), "ResetTFTree"));
        Wait(() => ros.Received.Count(f => f.topic == "/tf_static") > 1);
        Assert.Single(Last(ros, "/tf_static", TFMessageMsg.Deserialize).transforms);
        ros.Send("/vehicle/Control", new NordetiaMotorMsg(new HeaderMsg(), 0f, 20f));
        Assert.True(Until(() => Sim.Find("Car").transform.position.z > 0.5f));
        Assert.Equal(1, Host.Call(Sim.Find("odom"), "TestPublish"));
        Host.Call(Sim.Find("odom"), "TestPublish");
        Sim.Seconds(0.1f);
        var transforms = Last(ros, "/tf", TFMessageMsg.Deserialize).transforms;
        var tf = transforms.Select(t => t.header.frame_id + ">" + t.child_frame_id);
        Assert.Equal(new[] { "base_link>camera_frame", "base_link>imu_frame", "base_link>lidar_frame", "map>odom", "odom>base_link" }, tf.OrderBy(s => s));
        var lidar = transforms.Single(t => t.child_frame_id == "lidar_frame").transform.translation;
        Assert.Equal((0.0, 0.0, 0.5), (lidar.x, lidar.y, Math.Round(lidar.z, 3)));   // from base_link, wherever the car is
        Host.Screen();
        foreach (var label in new[] { "Static Frames: 1", "Status: OK", "Sensor Frames: 3 active", "TF Tree Status: Complete" })
            Assert.Contains("GUI: " + label, Sim.Log);

        // Frames without a publisher get one from TFManager, with its connector.
        using var again = new RosListener();
        Sim.Build(again.Port);
        UnityEngine.Object.DestroyImmediate(Sim.Get<TFPublisher>("IMU"));
        UnityEngine.Object.DestroyImmediate(Sim.Get<StaticTFPublisher>("map"));
        Assert.True(Until(() => Connected));
        Host.Call(Sim.Find("IMU"), "TestPublish");
        Host.Call(Sim.Find("map"), "RepublishStaticTransforms");
        Sim.Seconds(0.1f);
        Assert.Contains("base_link>imu_frame", Last(again, "/tf", TFMessageMsg.Deserialize).transforms.Select(t => t.header.frame_id + ">" + t.child_frame_id));
        Assert.Equal("map", Last(again, "/tf_static", TFMessageMsg.Deserialize).transforms.Single().child_frame_id);
    }

    // Job 8: both Nordetia messages, registered at load, read back field for field through MessageRegistry.
    [Fact]
    public void NordetiaMessagesReadBackByName()
    {
        Sim.Build();
        Host.Step();
        var header = new HeaderMsg(7, new TimeMsg(12, 345), "base_link");
        var motor = (NordetiaMotorMsg)RoundTrip(new NordetiaMotorMsg(header, -12.5f, 42.25f));
        Assert.Equal((7u, 12u, 345u, "base_link", -12.5f, 42.25f),
            (motor.header.seq, motor.header.stamp.sec, motor.header.stamp.nanosec, motor.header.frame_id, motor.angle, motor.speed));
        var ranges = new[] { new RangeMsg(header, 0, 0.5f, 0.02f, 4f, 1.5f), new RangeMsg(new HeaderMsg(8, new TimeMsg(13, 9), "us_2"), 1, 0.25f, 0.1f, 3f, 2.75f) };
        var sonar = (NordetiaUltrasonicMsg)RoundTrip(new NordetiaUltrasonicMsg(header, ranges));
        Assert.Equal(("base_link", 2), (sonar.header.frame_id, sonar.ranges.Length));
        Func<RangeMsg, object> fields = r => (r.header.seq, r.header.stamp.sec, r.header.stamp.nanosec, r.header.frame_id, r.radiation_type, r.field_of_view, r.min_range, r.max_range, r.range);
        Assert.Equal(ranges.Select(fields), sonar.ranges.Select(fields));
    }

    // Rule: camera frames: an unknown compressed format falls back to JPEG, rgb8 keeps the pixel order, DeepCopyTexture flips the rows.
    [Fact]
    public void CameraFramesEncodeAndFlip()
    {
        Sim.Build();
        Host.Step();
        var texture = new Texture2D(1, 2, TextureFormat.RGB24, false);
        texture.SetPixels32(new[] { new Color32(1, 2, 3, 255), new Color32(4, 5, 6, 255) });
        var connector = Sim.Get<ROSConnector>("Car");
        connector.SetCameraData(texture, "BMP");
        var jpeg = (CompressedImageMsg)Sim.Invoke(connector, "CreateCompressedImageMessage");
        Assert.Equal(("jpeg", 0xFF, 0xD8), (jpeg.format, jpeg.data[0], jpeg.data[1]));
        var raw = (ImageMsg)Sim.Invoke(connector, "CreateRawImageMessage");
        Assert.Equal(3u, raw.step);
        Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6 }, raw.data);
        var flipped = (Texture2D)Sim.Invoke(Sim.Get<CameraSensor>("Camera"), "DeepCopyTexture", texture);
        Assert.Equal(new[] { 4, 5, 6, 1, 2, 3 }, flipped.GetPixels32().SelectMany(c => new int[] { c.r, c.g, c.b }));
    }

    static Message RoundTrip(Message message)
    {
        var serializer = new MessageSerializer();
        message.SerializeTo(serializer);
        return MessageRegistry.Deserialize(message.RosMessageName, serializer.GetBytes());
    }
}
