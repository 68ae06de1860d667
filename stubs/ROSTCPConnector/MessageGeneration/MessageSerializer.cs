// Stand-in for the ROS TCP connector's MessageSerializer, written from the calls src/ makes.
// ROS1 wire format: little-endian; strings as a uint32 byte count and UTF-8; a variable array is
// its count (WriteLength) followed by its elements (Write); fixed arrays are written without a count.
using System;
using System.Buffers.Binary;
using System.IO;
using System.Text;

namespace Unity.Robotics.ROSTCPConnector.MessageGeneration
{
    public class MessageSerializer
    {
        private readonly MemoryStream m_Stream = new MemoryStream();
        private readonly byte[] m_Scratch = new byte[8];

        public void Write(byte value) { m_Stream.WriteByte(value); }
        public void Write(uint value) { BinaryPrimitives.WriteUInt32LittleEndian(m_Scratch, value); m_Stream.Write(m_Scratch, 0, 4); }
        public void Write(int value) { BinaryPrimitives.WriteInt32LittleEndian(m_Scratch, value); m_Stream.Write(m_Scratch, 0, 4); }
        public void Write(float value) { BinaryPrimitives.WriteSingleLittleEndian(m_Scratch, value); m_Stream.Write(m_Scratch, 0, 4); }
        public void Write(double value) { BinaryPrimitives.WriteDoubleLittleEndian(m_Scratch, value); m_Stream.Write(m_Scratch, 0, 8); }

        public void Write(string value)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(value ?? "");
            Write((uint)bytes.Length);
            m_Stream.Write(bytes, 0, bytes.Length);
        }

        public void Write(Message message) { message.SerializeTo(this); }

        // Arrays: elements only; a null array counts as empty.
        public void Write(Message[] values) { if (values != null) foreach (Message m in values) m.SerializeTo(this); }
        public void Write(float[] values) { if (values != null) foreach (float v in values) Write(v); }
        public void Write(double[] values) { if (values != null) foreach (double v in values) Write(v); }
        public void Write(byte[] values) { if (values != null) m_Stream.Write(values, 0, values.Length); }

        public void WriteLength<T>(T[] values) { Write((uint)(values == null ? 0 : values.Length)); }

        public byte[] GetBytes() { return m_Stream.ToArray(); }
    }
}
