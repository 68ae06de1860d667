// Stand-in for the ROS TCP connector's generated geometry_msgs/Transform, written from the calls src/ makes.
using System;
using Unity.Robotics.ROSTCPConnector.MessageGeneration;

namespace RosMessageTypes.Geometry
{
    [Serializable]
    public class TransformMsg : Message
    {
        public const string k_RosMessageName = "geometry_msgs/Transform";
        public Vector3Msg translation;
        public QuaternionMsg rotation;
        public override string RosMessageName => k_RosMessageName;

        public TransformMsg()
        {
            this.translation = new Vector3Msg();
            this.rotation = new QuaternionMsg();
        }

        public TransformMsg(Vector3Msg translation, QuaternionMsg rotation)
        {
            this.translation = translation;
            this.rotation = rotation;
        }

        public static TransformMsg Deserialize(MessageDeserializer deserializer) => new TransformMsg(deserializer);

        private TransformMsg(MessageDeserializer deserializer)
        {
            this.translation = Vector3Msg.Deserialize(deserializer);
            this.rotation = QuaternionMsg.Deserialize(deserializer);
        }

        public override void SerializeTo(MessageSerializer serializer)
        {
            serializer.Write(this.translation);
            serializer.Write(this.rotation);
        }

        [UnityEngine.RuntimeInitializeOnLoadMethod]
        public static void Register()
        {
            MessageRegistry.Register(k_RosMessageName, Deserialize);
        }
    }
}
