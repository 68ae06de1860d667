// Stand-in for the ROS TCP connector's generated sensor_msgs/LaserScan, written from the calls src/ makes.
using System;
using RosMessageTypes.Std;
using Unity.Robotics.ROSTCPConnector.MessageGeneration;

namespace RosMessageTypes.Sensor
{
    [Serializable]
    public class LaserScanMsg : Message
    {
        public const string k_RosMessageName = "sensor_msgs/LaserScan";
        public HeaderMsg header;
        public float angle_min;
        public float angle_max;
        public float angle_increment;
        public float time_increment;
        public float scan_time;
        public float range_min;
        public float range_max;
        public float[] ranges;
        public float[] intensities;
        public override string RosMessageName => k_RosMessageName;

        public LaserScanMsg()
        {
            this.header = new HeaderMsg();
            this.ranges = new float[0];
            this.intensities = new float[0];
        }

        public LaserScanMsg(HeaderMsg header, float angle_min, float angle_max, float angle_increment, float time_increment,
            float scan_time, float range_min, float range_max, float[] ranges, float[] intensities)
        {
            this.header = header;
            this.angle_min = angle_min;
            this.angle_max = angle_max;
            this.angle_increment = angle_increment;
            this.time_increment = time_increment;
            this.scan_time = scan_time;
            this.range_min = range_min;
            this.range_max = range_max;
            this.ranges = ranges;
            this.intensities = intensities;
        }

        public static LaserScanMsg Deserialize(MessageDeserializer deserializer) => new LaserScanMsg(deserializer);

        private LaserScanMsg(MessageDeserializer deserializer)
        {
            this.header = HeaderMsg.Deserialize(deserializer);
            deserializer.Read(out this.angle_min);
            deserializer.Read(out this.angle_max);
            deserializer.Read(out this.angle_increment);
            deserializer.Read(out this.time_increment);
            deserializer.Read(out this.scan_time);
            deserializer.Read(out this.range_min);
            deserializer.Read(out this.range_max);
            deserializer.Read(out this.ranges, deserializer.ReadLength());
            deserializer.Read(out this.intensities, deserializer.ReadLength());
        }

        public override void SerializeTo(MessageSerializer serializer)
        {
            serializer.Write(this.header);
            serializer.Write(this.angle_min);
            serializer.Write(this.angle_max);
            serializer.Write(this.angle_increment);
            serializer.Write(this.time_increment);
            serializer.Write(this.scan_time);
            serializer.Write(this.range_min);
            serializer.Write(this.range_max);
            serializer.WriteLength(this.ranges);
            serializer.Write(this.ranges);
            serializer.WriteLength(this.intensities);
            serializer.Write(this.intensities);
        }

        /// <summary>
        /// This registers only when the player loads, unlike the connector's generated class, which
        /// in the editor registers through InitializeOnLoadMethod instead.
        /// </summary>
        [UnityEngine.RuntimeInitializeOnLoadMethod]
        public static void Register()
        {
            MessageRegistry.Register(k_RosMessageName, Deserialize);
        }
    }
}
