using System;
using RosMessageTypes.BuiltinInterfaces;
using RosMessageTypes.Std;
using Unity.Robotics.ROSTCPConnector.MessageGeneration;

namespace RosMessageTypes.Nordetia
{
    [Serializable]
    public class NordetiaMotorMsg : Message
    {
        public const string k_RosMessageName = "nordetia_msgs/NordetiaMotor";
        public RosMessageTypes.Std.HeaderMsg header;
        public float angle;
        public float speed;
        public override string RosMessageName => k_RosMessageName;

        public NordetiaMotorMsg()
        {
            this.header = new RosMessageTypes.Std.HeaderMsg();
            this.angle = 0.0f;
            this.speed = 0.0f;
        }

        public NordetiaMotorMsg(RosMessageTypes.Std.HeaderMsg header, float angle, float speed)
        {
            this.header = header;
            this.angle = angle;
            this.speed = speed;
        }

        public static NordetiaMotorMsg Deserialize(MessageDeserializer deserializer) => new NordetiaMotorMsg(deserializer);

        private NordetiaMotorMsg(MessageDeserializer deserializer)
        {
            this.header = RosMessageTypes.Std.HeaderMsg.Deserialize(deserializer);
            deserializer.Read(out this.angle);
            deserializer.Read(out this.speed);
        }

        public override void SerializeTo(MessageSerializer serializer)
        {
            serializer.Write(this.header);
            serializer.Write(this.angle);
            serializer.Write(this.speed);
        }

        public override string ToString()
        {
            return "NordetiaMotorMsg: " +
            "\nheader: " + header.ToString() +
            "\nangle: " + angle.ToString() +
            "\nspeed: " + speed.ToString();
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
