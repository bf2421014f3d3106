using Xunit;

namespace Chip8Compiler.Tests
{
    public class HelpersTests
    {
        [Fact]
        public void RegisterIsHashAndHexDigits()
        {
            // "#A" yields 10, the hex value of the digit after the hash; the same digit without
            // the hash is not a register.
            Assert.True(Helpers.IsRegister("#A", out var r));
            Assert.Equal(10, r);
            Assert.False(Helpers.IsRegister("A", out _));
        }

        [Fact]
        public void NumberIsDecimalOrMarkedHex()
        {
            Assert.True(Helpers.ParseNumber("10", out var dec));
            Assert.Equal(10, dec);
            // Hex values need a marker, "0x" or a leading "h"; unmarked "10" parses as decimal
            // ten, while "h10" gives sixteen.
            Assert.True(Helpers.ParseNumber("0x1A", out var hex));
            Assert.Equal(26, hex);
            Assert.True(Helpers.ParseNumber("h10", out var h));
            Assert.Equal(16, h);
            Assert.False(Helpers.ParseNumber("loop", out _));
        }

        [Fact]
        public void HexIsPaddedToFourDigitsAndSingleKeepsTheLast()
        {
            // 26 is 0x1A, so IntToHex pads it to four digits and ToHexSingle keeps only the last
            // digit, 'A'.
            Assert.Equal("001A", Helpers.IntToHex(26));
            Assert.Equal('A', Helpers.ToHexSingle(26));
        }
    }
}
