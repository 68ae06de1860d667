// Stand-in for the ROS TCP connector's generated tf2_msgs/TFMessage, written from the calls src/ makes.
using System;
using RosMessageTypes.Geometry;
using Unity.Robotics.ROSTCPConnector.MessageGeneration;

namespace RosMessageTypes.Tf2
{
    [Serializable]
    public class TFMessageMsg : Message
    {
        public const string k_RosMessageName = "tf2_msgs/TFMessage";
        public TransformStampedMsg[] transforms;
        public override string RosMessageName => k_RosMessageName;

        public TFMessageMsg()
        {
            this.transforms = new TransformStampedMsg[0];
        }

        public TFMessageMsg(TransformStampedMsg[] transforms)
        {
            this.transforms = transforms;
        }

        public static TFMessageMsg Deserialize(MessageDeserializer deserializer) => new TFMessageMsg(deserializer);

        private TFMessageMsg(MessageDeserializer deserializer)
        {
            deserializer.Read(out this.transforms, TransformStampedMsg.Deserialize, deserializer.ReadLength());
        }

        public override void SerializeTo(MessageSerializer serializer)
        {
            serializer.WriteLength(this.transforms);
            serializer.Write(this.transforms);
        }

        /// <summary>
        /// This registers only when the player loads, unlike the connector's generated class, which
        /// in the editor registers through InitializeOnLoadMethod.
        /// </summary>
        [UnityEngine.RuntimeInitializeOnLoadMethod]
        public static void Register()
        {
            MessageRegistry.Register(k_RosMessageName, Deserialize);
        }
    }
}
