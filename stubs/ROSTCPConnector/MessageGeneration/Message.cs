// Stand-in for the ROS TCP connector's Message base class, written from the calls src/ makes.
using System;

namespace Unity.Robotics.ROSTCPConnector.MessageGeneration
{
    [Serializable]
    public abstract class Message
    {
        public abstract string RosMessageName { get; }
        public abstract void SerializeTo(MessageSerializer serializer);
    }
}
