// Stand-in for the ROS TCP connector's MessageDeserializer, written from the calls src/ makes.
// Reads back what MessageSerializer writes (ROS1 wire format, little-endian).
using System;
using System.Buffers.Binary;
using System.IO;
using System.Text;

namespace Unity.Robotics.ROSTCPConnector.MessageGeneration
{
    public class MessageDeserializer
    {
        private readonly byte[] m_Data;
        private int m_Offset;

        public MessageDeserializer(byte[] data) { m_Data = data ?? new byte[0]; }

        private ReadOnlySpan<byte> Take(long count)
        {
            if (count < 0 || count > m_Data.Length - m_Offset)
                throw new InvalidDataException($"message too short: {count} bytes wanted at offset {m_Offset} of {m_Data.Length}");
            ReadOnlySpan<byte> span = new ReadOnlySpan<byte>(m_Data, m_Offset, (int)count);
            m_Offset += (int)count;
            return span;
        }

        public void Read(out byte value) { value = Take(1)[0]; }
        public void Read(out uint value) { value = BinaryPrimitives.ReadUInt32LittleEndian(Take(4)); }
        public void Read(out int value) { value = BinaryPrimitives.ReadInt32LittleEndian(Take(4)); }
        public void Read(out float value) { value = BinaryPrimitives.ReadSingleLittleEndian(Take(4)); }
        public void Read(out double value) { value = BinaryPrimitives.ReadDoubleLittleEndian(Take(8)); }
        public void Read(out string value) { value = Encoding.UTF8.GetString(Take(ReadLength())); }

        public void Read(out float[] values, int length)
        {
            ReadOnlySpan<byte> span = Take(4L * length);
            values = new float[length];
            for (int i = 0; i < length; i++) values[i] = BinaryPrimitives.ReadSingleLittleEndian(span.Slice(4 * i));
        }

        public void Read(out double[] values, int length)
        {
            ReadOnlySpan<byte> span = Take(8L * length);
            values = new double[length];
            for (int i = 0; i < length; i++) values[i] = BinaryPrimitives.ReadDoubleLittleEndian(span.Slice(8 * i));
        }

        public void Read(out byte[] values, int length) { values = Take(length).ToArray(); }

        public void Read<T>(out T[] values, Func<MessageDeserializer, T> deserialize, int length) where T : Message
        {
            if (length < 0 || length > m_Data.Length - m_Offset)
                throw new InvalidDataException($"array of {length} messages cannot fit in {m_Data.Length - m_Offset} bytes");
            values = new T[length];
            for (int i = 0; i < length; i++) values[i] = deserialize(this);
        }

        public int ReadLength()
        {
            Read(out uint length);
            if (length > int.MaxValue) throw new InvalidDataException($"length {length} too large");
            return (int)length;
        }
    }
}
