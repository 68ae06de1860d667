// Stand-in for ROS and its ROS TCP endpoint: plays the ROS side for one simulator at a time.
// A frame, both ways: topic, message name, payload, each prefixed by its uint32 little-endian byte length.
// Typed line: `control SPEED ANGLE` sends nordetia_msgs/NordetiaMotor on /vehicle/Control.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

internal static class Program
{
    private const int k_MaxBlock = 64 * 1024 * 1024;
    private const string k_ControlTopic = "/vehicle/Control";
    private const string k_MotorMessage = "nordetia_msgs/NordetiaMotor";

    private class TopicStats
    {
        public string MessageName;
        public long Count;
        public long CountAtLastReport;
        public int LastBytes;
    }

    private static readonly object s_Lock = new object();
    private static TcpClient s_Simulator;
    private static Dictionary<string, TopicStats> s_Topics = new Dictionary<string, TopicStats>();
    private static uint s_Seq;

    private static int Main(string[] args)
    {
        int port = 10000;
        if (args.Length > 0 && (!int.TryParse(args[0], out port) || port < 1 || port > 65535))
        {
            Console.Error.WriteLine("usage: RosEndpoint [PORT]   (default 10000)");
            return 2;
        }
        TcpListener listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Log($"ROS endpoint listening on 127.0.0.1:{port}; type `control SPEED ANGLE` to drive, Ctrl+C to stop");
        new Thread(ReadCommands) { IsBackground = true }.Start();
        new Thread(Report) { IsBackground = true }.Start();

        while (true)
        {
            TcpClient client = listener.AcceptTcpClient();
            lock (s_Lock)
            {
                if (s_Simulator != null)
                {
                    Log($"refused {client.Client.RemoteEndPoint}: a simulator is already connected");
                    client.Close();
                    continue;
                }
                s_Simulator = client;
                s_Topics = new Dictionary<string, TopicStats>();
            }
            new Thread(() => Serve(client)) { IsBackground = true }.Start();
        }
    }

    /// <summary>
    /// This stub only counts and logs each frame. The ROS TCP endpoint publishes what it receives
    /// on the named ROS topic.
    /// </summary>
    private static void Serve(TcpClient client)
    {
        string who = client.Client.RemoteEndPoint.ToString();
        Log($"simulator connected from {who}");
        client.NoDelay = true;
        try
        {
            NetworkStream stream = client.GetStream();
            while (true)
            {
                string topic = Encoding.UTF8.GetString(ReadBlock(stream));
                string name = Encoding.UTF8.GetString(ReadBlock(stream));
                byte[] payload = ReadBlock(stream);
                bool first = false;
                lock (s_Lock)
                {
                    if (!s_Topics.TryGetValue(topic, out TopicStats stats))
                    {
                        s_Topics[topic] = stats = new TopicStats();
                        first = true;
                    }
                    stats.MessageName = name;
                    stats.Count++;
                    stats.LastBytes = payload.Length;
                }
                if (first) Log($"first message on {topic}: {name}, {payload.Length} bytes");
            }
        }
        catch (Exception e)
        {
            if (!(e is EndOfStreamException)) Log($"connection error: {e.Message}");
        }
        lock (s_Lock) s_Simulator = null;
        client.Close();
        Log($"simulator {who} disconnected");
    }

    private static void Report()
    {
        while (true)
        {
            Thread.Sleep(5000);
            List<string> lines = new List<string>();
            lock (s_Lock)
            {
                if (s_Simulator == null) continue;
                foreach (KeyValuePair<string, TopicStats> topic in s_Topics)
                {
                    TopicStats stats = topic.Value;
                    lines.Add($"  {topic.Key} ({stats.MessageName}): {stats.Count} messages (+{stats.Count - stats.CountAtLastReport} in 5 s), last {stats.LastBytes} bytes");
                    stats.CountAtLastReport = stats.Count;
                }
            }
            if (lines.Count == 0) continue;
            Log($"topics ({lines.Count}):");
            foreach (string line in lines) Console.WriteLine(line);
        }
    }

    // Standard input: one command a line. End of input only stops the reading; the server keeps running.
    private static void ReadCommands()
    {
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) continue;
            if (words[0] == "control" && words.Length == 3
                && float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float speed)
                && float.TryParse(words[2], NumberStyles.Float, CultureInfo.InvariantCulture, out float angle))
                SendControl(speed, angle);
            else
                Log($"unknown command `{line.Trim()}`; use: control SPEED ANGLE");
        }
    }

    private static void SendControl(float speed, float angle)
    {
        // nordetia_msgs/NordetiaMotor: std_msgs/Header (seq, stamp sec and nanosec, frame_id), float32 angle, float32 speed.
        TimeSpan sinceEpoch = DateTime.UtcNow - DateTime.UnixEpoch;
        MemoryStream payload = new MemoryStream();
        BinaryWriter writer = new BinaryWriter(payload);
        lock (s_Lock) writer.Write(s_Seq++);
        writer.Write((uint)(sinceEpoch.Ticks / TimeSpan.TicksPerSecond));
        writer.Write((uint)(sinceEpoch.Ticks % TimeSpan.TicksPerSecond * 100));
        writer.Write(0u);   // frame_id: empty string
        writer.Write(angle);
        writer.Write(speed);
        writer.Flush();

        // This stub sends the control frame whether or not the simulator subscribed to
        // /vehicle/Control. The ROS TCP endpoint forwards a ROS topic only to a simulator that has
        // subscribed to it.
        byte[] frame = MakeFrame(k_ControlTopic, k_MotorMessage, payload.ToArray());
        lock (s_Lock)
        {
            if (s_Simulator == null)
            {
                Log("no simulator connected; control not sent");
                return;
            }
            try
            {
                s_Simulator.GetStream().Write(frame, 0, frame.Length);
            }
            catch (Exception e)
            {
                Log($"control not sent: {e.Message}");
                return;
            }
        }
        Log($"sent {k_MotorMessage} on {k_ControlTopic}: speed {speed.ToString(CultureInfo.InvariantCulture)}, angle {angle.ToString(CultureInfo.InvariantCulture)}");
    }

    private static byte[] ReadBlock(Stream stream)
    {
        byte[] lengthBytes = new byte[4];
        stream.ReadExactly(lengthBytes, 0, 4);
        uint length = BinaryPrimitives.ReadUInt32LittleEndian(lengthBytes);
        if (length > k_MaxBlock) throw new IOException($"frame part of {length} bytes");
        byte[] block = new byte[length];
        stream.ReadExactly(block, 0, block.Length);
        return block;
    }

    private static byte[] MakeFrame(string topic, string name, byte[] payload)
    {
        MemoryStream frame = new MemoryStream();
        BinaryWriter writer = new BinaryWriter(frame);
        foreach (byte[] part in new[] { Encoding.UTF8.GetBytes(topic), Encoding.UTF8.GetBytes(name), payload })
        {
            writer.Write((uint)part.Length);
            writer.Write(part);
        }
        writer.Flush();
        return frame.ToArray();
    }

    private static void Log(string text)
    {
        Console.WriteLine($"[{DateTime.Now:HH:mm:ss}] {text}");
    }
}
