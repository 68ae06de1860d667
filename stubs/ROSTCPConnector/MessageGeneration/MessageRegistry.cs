// Stand-in for the ROS TCP connector's MessageRegistry, written from the calls src/ makes:
// message types register their Deserialize under their ROS name; a payload is read back by that name.
using System;
using System.Collections.Generic;

namespace Unity.Robotics.ROSTCPConnector.MessageGeneration
{
    public static class MessageRegistry
    {
        private static readonly Dictionary<string, Func<MessageDeserializer, Message>> s_Deserializers =
            new Dictionary<string, Func<MessageDeserializer, Message>>();

        public static void Register<T>(string rosMessageName, Func<MessageDeserializer, T> deserialize) where T : Message
        {
            lock (s_Deserializers) s_Deserializers[rosMessageName] = deserialize;
        }

        // The message read from the payload, or null when no type is registered under that name.
        public static Message Deserialize(string rosMessageName, byte[] payload)
        {
            Func<MessageDeserializer, Message> deserialize;
            lock (s_Deserializers)
                if (!s_Deserializers.TryGetValue(rosMessageName, out deserialize)) return null;
            return deserialize(new MessageDeserializer(payload));
        }
    }
}
