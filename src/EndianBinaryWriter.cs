/*
 * Writes numeric values with their bytes in the reverse of the host's order, so on a little-endian
 * machine the output is big-endian. Each overridden overload takes the value's BitConverter bytes,
 * reverses them and passes the array to the base writer. Overloads not overridden here keep the
 * base behavior.
 */
using System;

namespace xlast2c
{
    /// <summary>
    /// Only the stream is handed to the base class, so the base writer's default text encoding is
    /// used.
    /// </summary>
    public class EndianBinaryWriter : System.IO.BinaryWriter
    {
        public EndianBinaryWriter(System.IO.Stream stream) : base(stream)
        {
            // nothing
        }

        public override void Write(float value)
        {
            // GetBytes returns bytes in host order; on a little-endian host the int 1 gives 01 00
            // 00 00.
            Byte[] buffer = BitConverter.GetBytes(value);
            // Reversing gives 00 00 00 01 for that example, so the most significant byte is
            // written first.
            Array.Reverse(buffer);
            // This resolves to the base byte-array overload, which is not overridden here, so the
            // call does not recurse.
            Write(buffer);
        }

        public override void Write(double value)
        {
            Byte[] buffer = BitConverter.GetBytes(value);
            Array.Reverse(buffer);
            Write(buffer);
        }

        public override void Write(int value)
        {
            Byte[] buffer = BitConverter.GetBytes(value);
            Array.Reverse(buffer);
            Write(buffer);
        }

        public override void Write(uint value)
        {
            Byte[] buffer = BitConverter.GetBytes(value);
            Array.Reverse(buffer);
            Write(buffer);
        }

        public override void Write(short value)
        {
            Byte[] buffer = BitConverter.GetBytes(value);
            Array.Reverse(buffer);
            Write(buffer);
        }

        public override void Write(ushort value)
        {
            Byte[] buffer = BitConverter.GetBytes(value);
            Array.Reverse(buffer);
            Write(buffer);
        }

        public override void Write(long value)
        {
            Byte[] buffer = BitConverter.GetBytes(value);
            Array.Reverse(buffer);
            Write(buffer);
        }

        public override void Write(ulong value)
        {
            Byte[] buffer = BitConverter.GetBytes(value);
            Array.Reverse(buffer);
            Write(buffer);
        }
    }
}
