/*
 * Parses assembler operands and formats encoded words: an operand starting with # names a V
 * register by its hex index, and numbers are hex after 0x or h and decimal otherwise.
 */
using System;
using System.Globalization;

namespace Chip8Compiler
{
    public static class Helpers
    {
        public static bool IsRegister(string s, out int r)
        {
            r = 0;
            // For example #A becomes hA and yields register 10.
            if (s.StartsWith("#")) return ParseNumber($"h{s.Substring(1)}", out r);
            return false;
        }

        public static bool ParseNumber(string s, out int r)
        {
            if (s.StartsWith("0x")) return HexToInt(s.Substring(2), out r);
            if (s.StartsWith("h")) return HexToInt(s.Substring(1), out r);

            return Int32.TryParse(s, out r);
        }

        public static bool HexToInt(string s, out int r)
        {
            return Int32.TryParse(s, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out r);
        }

        public static string IntToHex(int i)
        {
            return i.ToString("X4");
        }

        public static string ShortToHex(short i)
        {
            return i.ToString("X4");
        }

        public static Char ToHexSingle(int i)
        {
            // Keeps only the last of the four hex digits, so 0x1F gives F.
            return IntToHex(i)[3];
        }
    }
}
