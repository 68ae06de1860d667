// Builds the start's scene for a test and runs it as the host does; a ROS listener of the test's own.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using TMPro;
using Unity.Robotics.ROSTCPConnector.MessageGeneration;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class Sim
{
    static StringWriter output = new StringWriter();

    // The log and console output since the scene was built.
    public static string Log => output.ToString();

    // Builds the scene of the start. Tests begin behind the expiry check: its object is taken out
    // unless asked for. The ROS connector points at the given port (port 1: nothing answers).
    public static void Build(int rosPort = 1, bool expiryCheck = false)
    {
        Host.Reset();
        output = new StringWriter();
        Console.SetOut(TextWriter.Synchronized(output));
        SimulatorScene.Build();
        if (!expiryCheck) UnityEngine.Object.DestroyImmediate(GameObject.Find("TimeServerValidator"));
        Set(Get<ROSConnector>("Car"), "rosPort", rosPort);
    }

    public static GameObject Find(string name) => GameObject.Find(name);
    public static T Get<T>(string name) => GameObject.Find(name).GetComponent<T>();
    public static string Text(string name) => Get<TextMeshProUGUI>(name).text;
    public static void Seconds(float seconds) => Host.Step((int)Math.Round(seconds / Host.FrameTime));

    // Steps frames until the condition holds, at most the given game time; returns whether it held.
    public static bool Until(Func<bool> condition, float seconds = 10f)
    {
        for (int i = 0; i < seconds / Host.FrameTime; i++)
        {
            if (condition()) return true;
            Host.Step();
        }
        return condition();
    }

    static FieldInfo FieldOf(Type type, string name) =>
        type.GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
        ?? FieldOf(type.BaseType, name);

    public static T Field<T>(object target, string name) => (T)FieldOf(target.GetType(), name).GetValue(target);
    public static void Set(object target, string name, object value) => FieldOf(target.GetType(), name).SetValue(target, value);

    public static object Invoke(object target, string method, params object[] args) =>
        target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
            .First(m => m.Name == method && m.GetParameters().Length == args.Length).Invoke(target, args);
}

// Plays the ROS side of the TCP endpoint on a free loopback port: keeps every frame received and
// sends frames of its own.
sealed class RosListener : IDisposable
{
    readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
    TcpClient client;
    public readonly ConcurrentQueue<(string topic, string type, byte[] payload)> Received = new ConcurrentQueue<(string, string, byte[])>();
    public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

    public RosListener()
    {
        listener.Start();
        new Thread(Serve) { IsBackground = true }.Start();
    }

    void Serve()
    {
        try
        {
            client = listener.AcceptTcpClient();
            var stream = client.GetStream();
            while (true)
                Received.Enqueue((Encoding.UTF8.GetString(Block(stream)), Encoding.UTF8.GetString(Block(stream)), Block(stream)));
        }
        catch (Exception) { }
    }

    static byte[] Block(Stream stream)
    {
        var length = new byte[4];
        stream.ReadExactly(length);
        var block = new byte[BitConverter.ToUInt32(length)];
        stream.ReadExactly(block);
        return block;
    }

    public List<T> Messages<T>(string topic, Func<MessageDeserializer, T> read) =>
        Received.Where(f => f.topic == topic).Select(f => read(new MessageDeserializer(f.payload))).ToList();

    public void Send(string topic, Message message)
    {
        var serializer = new MessageSerializer();
        message.SerializeTo(serializer);
        var stream = client.GetStream();
        foreach (var part in new[] { Encoding.UTF8.GetBytes(topic), Encoding.UTF8.GetBytes(message.RosMessageName), serializer.GetBytes() })
        {
            stream.Write(BitConverter.GetBytes((uint)part.Length));
            stream.Write(part);
        }
    }

    public void Dispose()
    {
        client?.Close();
        listener.Stop();
    }
}
