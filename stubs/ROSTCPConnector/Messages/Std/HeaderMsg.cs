// Stand-in for the ROS TCP connector's generated std_msgs/Header (ROS1: seq, stamp, frame_id), written from the calls src/ makes.
using System;
using RosMessageTypes.BuiltinInterfaces;
using Unity.Robotics.ROSTCPConnector.MessageGeneration;

namespace RosMessageTypes.Std
{
    [Serializable]
    public class HeaderMsg : Message
    {
        public const string k_RosMessageName = "std_msgs/Header";
        /// <summary>
        /// seq is always declared in this stub, while the connector's generated Header has seq only
        /// when ROS2 is not defined.
        /// </summary>
        public uint seq;
        public TimeMsg stamp;
        public string frame_id;
        public override string RosMessageName => k_RosMessageName;

        public HeaderMsg()
        {
            this.seq = 0;
            this.stamp = new TimeMsg();
            this.frame_id = "";
        }

        public HeaderMsg(uint seq, TimeMsg stamp, string frame_id)
        {
            this.seq = seq;
            this.stamp = stamp;
            this.frame_id = frame_id;
        }

        public static HeaderMsg Deserialize(MessageDeserializer deserializer) => new HeaderMsg(deserializer);

        private HeaderMsg(MessageDeserializer deserializer)
        {
            deserializer.Read(out this.seq);
            this.stamp = TimeMsg.Deserialize(deserializer);
            deserializer.Read(out this.frame_id);
        }

        public override void SerializeTo(MessageSerializer serializer)
        {
            serializer.Write(this.seq);
            serializer.Write(this.stamp);
            serializer.Write(this.frame_id);
        }

        public override string ToString() => $"HeaderMsg: seq: {seq} stamp: {stamp.sec}.{stamp.nanosec:D9} frame_id: {frame_id}";

        [UnityEngine.RuntimeInitializeOnLoadMethod]
        public static void Register()
        {
            MessageRegistry.Register(k_RosMessageName, Deserialize);
        }
    }
}
