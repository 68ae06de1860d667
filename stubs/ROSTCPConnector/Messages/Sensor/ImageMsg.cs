// Stand-in for the ROS TCP connector's generated sensor_msgs/Image, written from the calls src/ makes.
using System;
using RosMessageTypes.Std;
using Unity.Robotics.ROSTCPConnector.MessageGeneration;

namespace RosMessageTypes.Sensor
{
    [Serializable]
    public class ImageMsg : Message
    {
        public const string k_RosMessageName = "sensor_msgs/Image";
        public HeaderMsg header;
        public uint height;
        public uint width;
        public string encoding;
        public byte is_bigendian;
        public uint step;
        public byte[] data;
        public override string RosMessageName => k_RosMessageName;

        public ImageMsg()
        {
            this.header = new HeaderMsg();
            this.encoding = "";
            this.data = new byte[0];
        }

        public ImageMsg(HeaderMsg header, uint height, uint width, string encoding, byte is_bigendian, uint step, byte[] data)
        {
            this.header = header;
            this.height = height;
            this.width = width;
            this.encoding = encoding;
            this.is_bigendian = is_bigendian;
            this.step = step;
            this.data = data;
        }

        public static ImageMsg Deserialize(MessageDeserializer deserializer) => new ImageMsg(deserializer);

        private ImageMsg(MessageDeserializer deserializer)
        {
            this.header = HeaderMsg.Deserialize(deserializer);
            deserializer.Read(out this.height);
            deserializer.Read(out this.width);
            deserializer.Read(out this.encoding);
            deserializer.Read(out this.is_bigendian);
            deserializer.Read(out this.step);
            deserializer.Read(out this.data, deserializer.ReadLength());
        }

        public override void SerializeTo(MessageSerializer serializer)
        {
            serializer.Write(this.header);
            serializer.Write(this.height);
            serializer.Write(this.width);
            serializer.Write(this.encoding);
            serializer.Write(this.is_bigendian);
            serializer.Write(this.step);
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
