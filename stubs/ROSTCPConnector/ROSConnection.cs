// Stand-in for the ROS TCP connector's ROSConnection, written from the calls src/ makes.
// A frame, both ways: topic, message name, payload, each prefixed by its uint32 little-endian byte length.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Unity.Robotics.ROSTCPConnector.MessageGeneration;
using UnityEngine;

namespace Unity.Robotics.ROSTCPConnector
{
    public class ROSConnection : MonoBehaviour
    {
        private const int k_MaxBlock = 64 * 1024 * 1024;
        private static ROSConnection s_Instance;

        public bool ConnectOnStart { get; set; } = true;
        public string RosIPAddress { get; set; } = "127.0.0.1";
        public int RosPort { get; set; } = 10000;
        // True while a connection to the endpoint is up and its reading runs.
        public bool HasConnectionThread => m_Reading;

        private readonly object m_Lock = new object();
        private readonly HashSet<string> m_Publishers = new HashSet<string>();
        private readonly HashSet<string> m_Warned = new HashSet<string>();
        private readonly Dictionary<string, List<Action<Message>>> m_Subscribers = new Dictionary<string, List<Action<Message>>>();
        private readonly Dictionary<string, byte[]> m_Latest = new Dictionary<string, byte[]>();
        private readonly Queue<KeyValuePair<string, byte[]>> m_Outgoing = new Queue<KeyValuePair<string, byte[]>>();
        private readonly Queue<(string topic, string name, byte[] payload)> m_Incoming = new Queue<(string topic, string name, byte[] payload)>();
        private readonly ManualResetEvent m_StopEvent = new ManualResetEvent(false);
        private Thread m_Thread;
        private TcpClient m_Client;
        private bool m_Connected;
        private volatile bool m_Reading;
        private volatile bool m_Stop;

        // The one instance; made again when the old one's object was destroyed.
        public static ROSConnection GetOrCreateInstance()
        {
            if (s_Instance == null)
                s_Instance = new GameObject("ROSConnection").AddComponent<ROSConnection>();
            return s_Instance;
        }

        /// <summary>
        /// This stub only records the topic here, and nothing is sent. The connector's
        /// RegisterPublisher also tells the endpoint to set up a ROS publisher for the topic and
        /// its message type.
        /// </summary>
        public void RegisterPublisher<T>(string topic) where T : Message
        {
            lock (m_Lock) m_Publishers.Add(topic);
        }

        /// <summary>
        /// This stub keeps the callback locally and sends nothing. The connector's Subscribe also
        /// asks the endpoint to subscribe to the ROS topic and pass its messages on.
        /// </summary>
        public void Subscribe<T>(string topic, Action<T> callback) where T : Message
        {
            lock (m_Lock)
            {
                if (!m_Subscribers.TryGetValue(topic, out List<Action<Message>> list))
                    m_Subscribers[topic] = list = new List<Action<Message>>();
                list.Add(message =>
                {
                    if (message is T typed) callback(typed);
                    else Debug.LogWarning($"ROSConnection: {message.RosMessageName} on {topic} is not {typeof(T).Name}");
                });
            }
        }

        public void Publish(string topic, Message message)
        {
            MessageSerializer serializer = new MessageSerializer();
            message.SerializeTo(serializer);
            byte[] frame = MakeFrame(topic, message.RosMessageName, serializer.GetBytes());
            bool unregistered;
            lock (m_Lock)
            {
                unregistered = !m_Publishers.Contains(topic) && m_Warned.Add(topic);
                if (m_Connected)
                {
                    m_Outgoing.Enqueue(new KeyValuePair<string, byte[]>(topic, frame));
                    Monitor.PulseAll(m_Lock);
                }
                else
                {
                    m_Latest[topic] = frame;
                }
            }
            if (unregistered) Debug.LogWarning($"ROSConnection: publishing on {topic}, which has no RegisterPublisher");
        }

        private void Start()
        {
            if (ConnectOnStart && m_Thread == null)
            {
                m_Thread = new Thread(Run) { IsBackground = true, Name = "ROSConnection" };
                m_Thread.Start();
            }
        }

        private void Update()
        {
            (string topic, string name, byte[] payload)[] received;
            lock (m_Lock)
            {
                received = m_Incoming.ToArray();
                m_Incoming.Clear();
            }
            foreach ((string topic, string rosMessageName, byte[] payload) in received)
            {
                Message message;
                try
                {
                    // This stub picks the type from the message name that arrives with each frame.
                    // The connector reads incoming data as the type given to Subscribe for that
                    // topic.
                    message = MessageRegistry.Deserialize(rosMessageName, payload);
                }
                catch (Exception e)
                {
                    Debug.LogError($"ROSConnection: cannot read {rosMessageName} on {topic}: {e.Message}");
                    continue;
                }
                if (message == null)
                {
                    Debug.LogWarning($"ROSConnection: no message type registered as {rosMessageName} (topic {topic})");
                    continue;
                }
                Action<Message>[] callbacks;
                lock (m_Lock) callbacks = m_Subscribers[topic].ToArray();
                foreach (Action<Message> callback in callbacks)
                {
                    try { callback(message); }
                    catch (Exception e) { Debug.LogError($"ROSConnection: subscriber of {topic} failed: {e}"); }
                }
            }
        }

        private void OnDestroy()
        {
            m_Stop = true;
            m_StopEvent.Set();
            lock (m_Lock)
            {
                if (m_Client != null) m_Client.Close();
                Monitor.PulseAll(m_Lock);
            }
            if (ReferenceEquals(s_Instance, this)) s_Instance = null;
        }

        // Connects, serves the connection until it goes, and tries again every second.
        private void Run()
        {
            string host = RosIPAddress;
            int port = RosPort;
            while (!m_Stop)
            {
                TcpClient client = new TcpClient();
                try
                {
                    using (CancellationTokenSource timeout = new CancellationTokenSource(3000))
                        client.ConnectAsync(host, port, timeout.Token).AsTask().Wait();
                }
                catch (Exception)
                {
                    client.Dispose();
                    m_StopEvent.WaitOne(1000);
                    continue;
                }
                Serve(client);
                m_StopEvent.WaitOne(1000);
            }
        }

        // Reads on a thread of its own; writes the outgoing frames here.
        private void Serve(TcpClient client)
        {
            client.NoDelay = true;
            NetworkStream stream = client.GetStream();
            lock (m_Lock)
            {
                if (m_Stop) { client.Close(); return; }
                m_Client = client;
                m_Connected = true;
                foreach (KeyValuePair<string, byte[]> latest in m_Latest) m_Outgoing.Enqueue(latest);
                m_Latest.Clear();
            }
            m_Reading = true;
            Thread reader = new Thread(() => ReadFrames(stream)) { IsBackground = true, Name = "ROSConnection reader" };
            reader.Start();

            KeyValuePair<string, byte[]> item = default;
            try
            {
                while (true)
                {
                    lock (m_Lock)
                    {
                        while (m_Outgoing.Count == 0 && m_Reading && !m_Stop) Monitor.Wait(m_Lock, 500);
                        if (!m_Reading || m_Stop) break;
                        item = m_Outgoing.Dequeue();
                    }
                    stream.Write(item.Value, 0, item.Value.Length);
                    item = default;
                }
            }
            catch (Exception) { }

            lock (m_Lock)
            {
                m_Connected = false;
                m_Client = null;
                // What was not sent waits, latest per topic, for the next connection.
                if (item.Value != null) m_Latest[item.Key] = item.Value;
                foreach (KeyValuePair<string, byte[]> pending in m_Outgoing) m_Latest[pending.Key] = pending.Value;
                m_Outgoing.Clear();
            }
            client.Close();
            reader.Join();
        }

        private void ReadFrames(Stream stream)
        {
            try
            {
                while (true)
                {
                    string topic = Encoding.UTF8.GetString(ReadBlock(stream));
                    string rosMessageName = Encoding.UTF8.GetString(ReadBlock(stream));
                    byte[] payload = ReadBlock(stream);
                    lock (m_Lock)
                    {
                        if (!m_Subscribers.ContainsKey(topic)) continue;
                        m_Incoming.Enqueue((topic, rosMessageName, payload));
                    }
                }
            }
            catch (Exception) { }
            finally
            {
                lock (m_Lock)
                {
                    m_Reading = false;
                    Monitor.PulseAll(m_Lock);
                }
            }
        }

        private static byte[] ReadBlock(Stream stream)
        {
            byte[] lengthBytes = new byte[4];
            stream.ReadExactly(lengthBytes, 0, 4);
            uint length = BinaryPrimitives.ReadUInt32LittleEndian(lengthBytes);
            if (length > k_MaxBlock) throw new InvalidDataException($"frame part of {length} bytes");
            byte[] block = new byte[length];
            stream.ReadExactly(block, 0, block.Length);
            return block;
        }

        private static byte[] MakeFrame(string topic, string rosMessageName, byte[] payload)
        {
            byte[] topicBytes = Encoding.UTF8.GetBytes(topic);
            byte[] nameBytes = Encoding.UTF8.GetBytes(rosMessageName);
            byte[] frame = new byte[12 + topicBytes.Length + nameBytes.Length + payload.Length];
            int offset = 0;
            foreach (byte[] part in new[] { topicBytes, nameBytes, payload })
            {
                BinaryPrimitives.WriteUInt32LittleEndian(frame.AsSpan(offset), (uint)part.Length);
                part.CopyTo(frame, offset + 4);
                offset += 4 + part.Length;
            }
            return frame;
        }
    }
}
