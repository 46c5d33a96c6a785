namespace VLANClient
{
    /// <summary>
    /// 按网络字节序（大端）读写整数
    /// </summary>
    static class ArrayHelper
    {
        /// <summary>
        /// Reads length bytes big-endian. Lengths over 4 lose the high bytes, and 4 bytes with the
        /// top bit set give a negative value.
        /// </summary>
        public static int extractInteger(byte[] data, int offset, int length)
        {
            int value = 0;
            for (int i = 0; i < length; i++)
                value = (value << 8) | data[offset + i];
            return value;
        }

        public static void insertInt32(byte[] data, int value, int offset)
        {
            toBytes(value, 4).CopyTo(data, offset);
        }

        /// <summary>
        /// Keeps the low length bytes big-endian. For example, toBytes(43200, 4) gives 0, 0, 0xA8,
        /// 0xC0.
        /// </summary>
        public static byte[] toBytes(int value, int length)
        {
            byte[] data = new byte[length];
            for (int i = length - 1; i >= 0; i--, value >>= 8)
                data[i] = (byte)value;
            return data;
        }
    }
}
