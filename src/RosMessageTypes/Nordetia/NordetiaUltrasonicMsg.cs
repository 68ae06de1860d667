using System;
using System.Linq;
using RosMessageTypes.BuiltinInterfaces;
using RosMessageTypes.Sensor;
using RosMessageTypes.Std;
using Unity.Robotics.ROSTCPConnector.MessageGeneration;

namespace RosMessageTypes.Nordetia
{
    [Serializable]
    public class NordetiaUltrasonicMsg : Message
    {
        public const string k_RosMessageName = "nordetia_msgs/NordetiaUltrasonic";
        public RosMessageTypes.Std.HeaderMsg header;
        public RosMessageTypes.Sensor.RangeMsg[] ranges;
        public override string RosMessageName => k_RosMessageName;

        public NordetiaUltrasonicMsg()
        {
            this.header = new RosMessageTypes.Std.HeaderMsg();
            this.ranges = new RosMessageTypes.Sensor.RangeMsg[0];
        }

        public NordetiaUltrasonicMsg(RosMessageTypes.Std.HeaderMsg header, RosMessageTypes.Sensor.RangeMsg[] ranges)
        {
            this.header = header;
            this.ranges = ranges;
        }

        public static NordetiaUltrasonicMsg Deserialize(MessageDeserializer deserializer) => new NordetiaUltrasonicMsg(deserializer);

        private NordetiaUltrasonicMsg(MessageDeserializer deserializer)
        {
            this.header = RosMessageTypes.Std.HeaderMsg.Deserialize(deserializer);
            deserializer.Read(out this.ranges, RosMessageTypes.Sensor.RangeMsg.Deserialize, deserializer.ReadLength());
        }

        public override void SerializeTo(MessageSerializer serializer)
        {
            serializer.Write(this.header);
            serializer.WriteLength(this.ranges);
            serializer.Write(this.ranges);
        }

        public override string ToString()
        {
            return "NordetiaUltrasonicMsg: " +
            "\nheader: " + header.ToString() +
            "\nranges: " + System.String.Join(", ", ranges.ToList());
        }

        #if UNITY_EDITOR
        [UnityEditor.InitializeOnLoadMethod]
        #else
        [UnityEngine.RuntimeInitializeOnLoadMethod]
        #endif
        public static void Register()
        {
            MessageRegistry.Register(k_RosMessageName, Deserialize);
        }
    }
}
