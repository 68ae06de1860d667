// Stand-in for the ROS TCP connector's generated sensor_msgs/CompressedImage, written from the calls src/ makes.
using System;
using RosMessageTypes.Std;
using Unity.Robotics.ROSTCPConnector.MessageGeneration;

namespace RosMessageTypes.Sensor
{
    [Serializable]
    public class CompressedImageMsg : Message
    {
        public const string k_RosMessageName = "sensor_msgs/CompressedImage";
        public HeaderMsg header;
        public string format;
        public byte[] data;
        public override string RosMessageName => k_RosMessageName;

        public CompressedImageMsg()
        {
            this.header = new HeaderMsg();
            this.format = "";
            this.data = new byte[0];
        }

        public CompressedImageMsg(HeaderMsg header, string format, byte[] data)
        {
            this.header = header;
            this.format = format;
            this.data = data;
        }

        public static CompressedImageMsg Deserialize(MessageDeserializer deserializer) => new CompressedImageMsg(deserializer);

        private CompressedImageMsg(MessageDeserializer deserializer)
        {
            this.header = HeaderMsg.Deserialize(deserializer);
            deserializer.Read(out this.format);
            deserializer.Read(out this.data, deserializer.ReadLength());
        }

        public override void SerializeTo(MessageSerializer serializer)
        {
            serializer.Write(this.header);
            serializer.Write(this.format);
            serializer.WriteLength(this.data);
            serializer.Write(this.data);
        }

        [UnityEngine.RuntimeInitializeOnLoadMethod]
        public static void Register()
        {
            MessageRegistry.Register(k_RosMessageName, Deserialize);
        }
    }
}
