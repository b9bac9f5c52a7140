using System;
using System.IO;
using Geometry;

namespace Lander
{
    /// <summary>
    /// Writes and reads the numbers of a saved game: ints as Geometry.VarInt, floats as four bytes, bools as one.
    /// </summary>
    static class IntSerializer
    {
        public static void Serialize(Stream stream, int value)
        {
            VarInt.Write(stream, value);
        }

        public static void Serialize(Stream stream, float value)
        {
            stream.Write(BitConverter.GetBytes(value), 0, 4);
        }

        public static void Serialize(Stream stream, bool value)
        {
            stream.WriteByte(value ? (byte)1 : (byte)0);
        }

        public static void Deserialize(Stream stream, out int value)
        {
            value = 0;
            VarInt.Read(stream, ref value);
        }

        public static void Deserialize(Stream stream, ref float value)
        {
            byte[] bytes = new byte[4];
            if (stream.Read(bytes, 0, 4) != 4)
                throw new EndOfStreamException();
            value = BitConverter.ToSingle(bytes, 0);
        }

        public static void Deserialize(Stream stream, ref bool value)
        {
            int next = stream.ReadByte();
            if (next < 0)
                throw new EndOfStreamException();
            value = next != 0;
        }
    }
}
