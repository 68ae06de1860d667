// Stand-in for the ROS TCP connector's generated geometry_msgs/Vector3, written from the calls src/ makes.
using System;
using Unity.Robotics.ROSTCPConnector.MessageGeneration;

namespace RosMessageTypes.Geometry
{
    [Serializable]
    public class Vector3Msg : Message
    {
        public const string k_RosMessageName = "geometry_msgs/Vector3";
        public double x;
        public double y;
        public double z;
        public override string RosMessageName => k_RosMessageName;

        public Vector3Msg()
        {
            this.x = 0.0;
            this.y = 0.0;
            this.z = 0.0;
        }

        public Vector3Msg(double x, double y, double z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3Msg Deserialize(MessageDeserializer deserializer) => new Vector3Msg(deserializer);

        private Vector3Msg(MessageDeserializer deserializer)
        {
            deserializer.Read(out this.x);
            deserializer.Read(out this.y);
            deserializer.Read(out this.z);
        }

        public override void SerializeTo(MessageSerializer serializer)
        {
            serializer.Write(this.x);
            serializer.Write(this.y);
            serializer.Write(this.z);
        }

        [UnityEngine.RuntimeInitializeOnLoadMethod]
        public static void Register()
        {
            MessageRegistry.Register(k_RosMessageName, Deserialize);
        }
    }
}
