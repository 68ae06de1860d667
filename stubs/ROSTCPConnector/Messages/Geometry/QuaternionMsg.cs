// Stand-in for the ROS TCP connector's generated geometry_msgs/Quaternion, written from the calls src/ makes.
using System;
using Unity.Robotics.ROSTCPConnector.MessageGeneration;

namespace RosMessageTypes.Geometry
{
    [Serializable]
    public class QuaternionMsg : Message
    {
        public const string k_RosMessageName = "geometry_msgs/Quaternion";
        public double x;
        public double y;
        public double z;
        public double w;
        public override string RosMessageName => k_RosMessageName;

        public QuaternionMsg()
        {
            this.x = 0.0;
            this.y = 0.0;
            this.z = 0.0;
            this.w = 0.0;
        }

        public QuaternionMsg(double x, double y, double z, double w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static QuaternionMsg Deserialize(MessageDeserializer deserializer) => new QuaternionMsg(deserializer);

        private QuaternionMsg(MessageDeserializer deserializer)
        {
            deserializer.Read(out this.x);
            deserializer.Read(out this.y);
            deserializer.Read(out this.z);
            deserializer.Read(out this.w);
        }

        public override void SerializeTo(MessageSerializer serializer)
        {
            serializer.Write(this.x);
            serializer.Write(this.y);
            serializer.Write(this.z);
            serializer.Write(this.w);
        }

        [UnityEngine.RuntimeInitializeOnLoadMethod]
        public static void Register()
        {
            MessageRegistry.Register(k_RosMessageName, Deserialize);
        }
    }
}
