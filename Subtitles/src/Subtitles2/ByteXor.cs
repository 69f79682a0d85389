namespace Subtitles2
{
    /// <summary>
    /// Stand-in for the helper the program hides its own strings with. By the project owner's rule
    /// no working decoder is written: it does not decode, it returns a copy of data unchanged.
    /// </summary>
    public static class ByteXor
    {
        public static byte[] Xor(byte[] data, byte[] key)
        {
            return data == null ? null : (byte[])data.Clone();
        }
    }
}
