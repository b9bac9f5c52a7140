using System;
using System.IO;

namespace Geometry
{
    /// <summary>
    /// Integers written 7 bits a byte, low bits first; the high bit says another byte follows.
    /// </summary>
    public static class VarInt
    {
        public static void Write(
            Stream stream,
            int value)
        {
            uint rest = (uint)value;
            while (rest >= 0x80)
            {
                stream.WriteByte((byte)(rest | 0x80));
                rest >>= 7;
            }
            stream.WriteByte((byte)rest);
        }

        public static void Read(
            Stream stream,
            ref int value)
        {
            uint result = 0;
            int shift = 0;
            int next;
            do
            {
                next = stream.ReadByte();
                if (next < 0)
                {
                    throw new EndOfStreamException();
                }
                result |= (uint)(next & 0x7F) << shift;
                shift += 7;
            }
            while ((next & 0x80) != 0);
            value = (int)result;
        }
    }
}
