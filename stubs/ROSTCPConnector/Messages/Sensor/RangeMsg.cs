// Stand-in for the ROS TCP connector's generated sensor_msgs/Range, written from the calls src/ makes.
using System;
using RosMessageTypes.Std;
using Unity.Robotics.ROSTCPConnector.MessageGeneration;

namespace RosMessageTypes.Sensor
{
    [Serializable]
    public class RangeMsg : Message
    {
        /// <summary>
        /// Unlike the connector's generated class, this one declares no ULTRASOUND (0) and INFRARED
        /// (1) constants for radiation_type, so callers pass the raw byte.
        /// </summary>
        public const string k_RosMessageName = "sensor_msgs/Range";
        public HeaderMsg header;
        public byte radiation_type;
        public float field_of_view;
        public float min_range;
        public float max_range;
        public float range;
        public override string RosMessageName => k_RosMessageName;

        public RangeMsg()
        {
            this.header = new HeaderMsg();
        }

        public RangeMsg(HeaderMsg header, byte radiation_type, float field_of_view, float min_range, float max_range, float range)
        {
            this.header = header;
            this.radiation_type = radiation_type;
            this.field_of_view = field_of_view;
            this.min_range = min_range;
            this.max_range = max_range;
            this.range = range;
        }

        public static RangeMsg Deserialize(MessageDeserializer deserializer) => new RangeMsg(deserializer);

        private RangeMsg(MessageDeserializer deserializer)
        {
            this.header = HeaderMsg.Deserialize(deserializer);
            deserializer.Read(out this.radiation_type);
            deserializer.Read(out this.field_of_view);
            deserializer.Read(out this.min_range);
            deserializer.Read(out this.max_range);
            deserializer.Read(out this.range);
        }

        public override void SerializeTo(MessageSerializer serializer)
        {
            serializer.Write(this.header);
            serializer.Write(this.radiation_type);
            serializer.Write(this.field_of_view);
            serializer.Write(this.min_range);
            serializer.Write(this.max_range);
            serializer.Write(this.range);
        }

        /// <summary>
        /// Prints the fields on one line and leaves the header out, unlike the generated ToString,
        /// which also prints the header.
        /// </summary>
        public override string ToString() => $"RangeMsg: radiation_type: {radiation_type} field_of_view: {field_of_view} min_range: {min_range} max_range: {max_range} range: {range}";

        [UnityEngine.RuntimeInitializeOnLoadMethod]
        public static void Register()
        {
            MessageRegistry.Register(k_RosMessageName, Deserialize);
        }
    }
}
