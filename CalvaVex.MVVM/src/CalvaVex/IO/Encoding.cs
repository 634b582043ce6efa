/*
 * Turns a byte array into uppercase hex without dashes, e.g. {0x1A, 0x2B} gives "1A2B".
 */
using System;

namespace CalvaVex.IO
{
    public static class Encoding
    {
        public static string ToHex(byte[] ba)
        {
            return BitConverter.ToString(ba).Replace("-", "");
        }
    }
}
