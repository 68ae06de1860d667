// Stand-in for the ROS TCP connector's generated time message (ROS1 time: sec, nanosec), written from the calls src/ makes.
using System;
using Unity.Robotics.ROSTCPConnector.MessageGeneration;

namespace RosMessageTypes.BuiltinInterfaces
{
    [Serializable]
    public class TimeMsg : Message
    {
        public const string k_RosMessageName = "builtin_interfaces/Time";
        public uint sec;
        public uint nanosec;
        public override string RosMessageName => k_RosMessageName;

        public TimeMsg()
        {
            this.sec = 0;
            this.nanosec = 0;
        }

        public TimeMsg(uint sec, uint nanosec)
        {
            this.sec = sec;
            this.nanosec = nanosec;
        }

        public static TimeMsg Deserialize(MessageDeserializer deserializer) => new TimeMsg(deserializer);

        private TimeMsg(MessageDeserializer deserializer)
        {
            deserializer.Read(out this.sec);
            deserializer.Read(out this.nanosec);
        }

        public override void SerializeTo(MessageSerializer serializer)
        {
            serializer.Write(this.sec);
            serializer.Write(this.nanosec);
        }

        public override string ToString() => $"TimeMsg: sec: {sec} nanosec: {nanosec}";

        [UnityEngine.RuntimeInitializeOnLoadMethod]
        public static void Register()
        {
            MessageRegistry.Register(k_RosMessageName, Deserialize);
        }
    }
}
