// Stand-in for the maker's ElvaVio.Util library, which no package registry serves: only the bit
// helpers that the assembler and the emulator call. Bits are numbered 1 (lowest) to 16 (sign).
namespace ElvaVio.Util
{
    public static class BitHelper
    {
        /// <summary>
        /// Returns target with count bits of source, taken from sourceStart, placed at targetStart.
        /// </summary>
        public static int SetBits(int target, int source, int sourceStart, int targetStart, int count)
        {
            int mask = (1 << count) - 1;
            int bits = (source >> (sourceStart - 1)) & mask;
            return (target & ~(mask << (targetStart - 1))) | (bits << (targetStart - 1));
        }

        public static short GetBits(this short value, int position)
        {
            return value.GetBits(position, 1);
        }

        /// <summary>
        /// Returns count bits from start, moved down to bit 1.
        /// </summary>
        public static short GetBits(this short value, int start, int count)
        {
            return (short)SetBits(0, value, start, 1, count);
        }

        public static short SetBit(this short value, int position, bool bit)
        {
            return (short)SetBits(value, bit ? 1 : 0, 1, position, 1);
        }

        /// <summary>
        /// Returns value with the bits from start to start + count - 1 taken from source.
        /// </summary>
        public static short SetBits(this short value, short source, int start, int count)
        {
            return (short)SetBits(value, source, start, start, count);
        }

        public static bool IsNegative(this short value)
        {
            return value.GetBits(16) == 1;
        }
    }
}
