namespace MELDEREL.Core.Extensions
{
    public static class Int32Extensions
    {
        /// <summary>
        /// Returns a flag indicating whether a bit is set.
        /// </summary>
        /// <param name="value">The value on which the operation will be performed.</param>
        /// <param name="index">The bit index.</param>
        /// <returns>True if the given bit is set; false otherwise.</returns>
        public static bool GetBit(this int value, int index)
        {
            // An index of 32 or more is masked to its low five bits by the shift, so index 33
            // reads bit 1.
            return (((value >> index) & 1) != 0);
        }

        /// <summary>
        /// Sets or clears the specified bit within a value.
        /// </summary>
        /// <param name="value">The value on which the operation will be performed.</param>
        /// <param name="index">The index of the bit to test.</param>
        /// <param name="state">True indicates that the bit will be set; false indicates that the bit will be cleared.</param>
        /// <returns>The updated value after the bit operation.</returns>
        public static int SetBit(this int value, int index, bool state)
        {
            // For example, SetBit(5, 1, true) gives 7 and SetBit(5, 0, false) gives 4. As with
            // GetBit, the index wraps modulo 32.
            return state ? value | (1 << index) : value & ~(1 << index);
        }
    }
}
