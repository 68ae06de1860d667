// Stand-in for the ROS TCP connector's generated geometry_msgs/TransformStamped, written from the calls src/ makes.
using System;
using RosMessageTypes.Std;
using Unity.Robotics.ROSTCPConnector.MessageGeneration;

namespace RosMessageTypes.Geometry
{
    [Serializable]
    public class TransformStampedMsg : Message
    {
        public const string k_RosMessageName = "geometry_msgs/TransformStamped";
        public HeaderMsg header;
        public string child_frame_id;
        public TransformMsg transform;
        public override string RosMessageName => k_RosMessageName;

        public TransformStampedMsg()
        {
            this.header = new HeaderMsg();
            this.child_frame_id = "";
            this.transform = new TransformMsg();
        }

        public TransformStampedMsg(HeaderMsg header, string child_frame_id, TransformMsg transform)
        {
            this.header = header;
            this.child_frame_id = child_frame_id;
            this.transform = transform;
        }

        public static TransformStampedMsg Deserialize(MessageDeserializer deserializer) => new TransformStampedMsg(deserializer);

        private TransformStampedMsg(MessageDeserializer deserializer)
        {
            this.header = HeaderMsg.Deserialize(deserializer);
            deserializer.Read(out this.child_frame_id);
            this.transform = TransformMsg.Deserialize(deserializer);
        }

        public override void SerializeTo(MessageSerializer serializer)
        {
            serializer.Write(this.header);
            serializer.Write(this.child_frame_id);
            serializer.Write(this.transform);
        }

        [UnityEngine.RuntimeInitializeOnLoadMethod]
        public static void Register()
        {
            MessageRegistry.Register(k_RosMessageName, Deserialize);
        }
    }
}
