// Stand-in for the ROS TCP connector's generated sensor_msgs/Imu, written from the calls src/ makes.
// The three covariances are fixed arrays of 9: written without a count.
using System;
using RosMessageTypes.Geometry;
using RosMessageTypes.Std;
using Unity.Robotics.ROSTCPConnector.MessageGeneration;

namespace RosMessageTypes.Sensor
{
    [Serializable]
    public class ImuMsg : Message
    {
        public const string k_RosMessageName = "sensor_msgs/Imu";
        public HeaderMsg header;
        public QuaternionMsg orientation;
        public double[] orientation_covariance;
        public Vector3Msg angular_velocity;
        public double[] angular_velocity_covariance;
        public Vector3Msg linear_acceleration;
        public double[] linear_acceleration_covariance;
        public override string RosMessageName => k_RosMessageName;

        public ImuMsg()
        {
            this.header = new HeaderMsg();
            this.orientation = new QuaternionMsg();
            this.orientation_covariance = new double[9];
            this.angular_velocity = new Vector3Msg();
            this.angular_velocity_covariance = new double[9];
            this.linear_acceleration = new Vector3Msg();
            this.linear_acceleration_covariance = new double[9];
        }

        public ImuMsg(HeaderMsg header, QuaternionMsg orientation, double[] orientation_covariance, Vector3Msg angular_velocity,
            double[] angular_velocity_covariance, Vector3Msg linear_acceleration, double[] linear_acceleration_covariance)
        {
            this.header = header;
            this.orientation = orientation;
            this.orientation_covariance = orientation_covariance;
            this.angular_velocity = angular_velocity;
            this.angular_velocity_covariance = angular_velocity_covariance;
            this.linear_acceleration = linear_acceleration;
            this.linear_acceleration_covariance = linear_acceleration_covariance;
        }

        public static ImuMsg Deserialize(MessageDeserializer deserializer) => new ImuMsg(deserializer);

        private ImuMsg(MessageDeserializer deserializer)
        {
            this.header = HeaderMsg.Deserialize(deserializer);
            this.orientation = QuaternionMsg.Deserialize(deserializer);
            deserializer.Read(out this.orientation_covariance, 9);
            this.angular_velocity = Vector3Msg.Deserialize(deserializer);
            deserializer.Read(out this.angular_velocity_covariance, 9);
            this.linear_acceleration = Vector3Msg.Deserialize(deserializer);
            deserializer.Read(out this.linear_acceleration_covariance, 9);
        }

        public override void SerializeTo(MessageSerializer serializer)
        {
            serializer.Write(this.header);
            serializer.Write(this.orientation);
            serializer.Write(Fixed9(this.orientation_covariance, nameof(orientation_covariance)));
            serializer.Write(this.angular_velocity);
            serializer.Write(Fixed9(this.angular_velocity_covariance, nameof(angular_velocity_covariance)));
            serializer.Write(this.linear_acceleration);
            serializer.Write(Fixed9(this.linear_acceleration_covariance, nameof(linear_acceleration_covariance)));
        }

        /// <summary>
        /// In this stub, a covariance array that is null or not 9 values long makes SerializeTo
        /// throw. The connector's generated ImuMsg writes each fixed-size array as given, with no
        /// length check.
        /// </summary>
        private static double[] Fixed9(double[] values, string field)
        {
            if (values == null || values.Length != 9)
                throw new InvalidOperationException($"ImuMsg.{field} must hold 9 values, not {(values == null ? 0 : values.Length)}");
            return values;
        }

        [UnityEngine.RuntimeInitializeOnLoadMethod]
        public static void Register()
        {
            MessageRegistry.Register(k_RosMessageName, Deserialize);
        }
    }
}
