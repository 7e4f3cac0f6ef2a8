/*
 * Checks pieces that need no reader: the frame escaping round trip, the ISO 15693 CRC check value
 * and the random hex string generator.
 */
using System.Linq;
using Xunit;

namespace Iso14443aReader.Tests
{
    public class RulesTests
    {
        [Fact]
        public void Escaped_frame_goes_out_and_comes_back_whole()
        {
            byte[] frame = { 0xFE, 0xC2, 0xFD, 0xFE, 0xEF, 0x01, 0xEF };
            byte[] sent = Iso15693Commands.transfer_chage(frame);
            // The outer FE and EF stay as they are; inner FD, FE and EF become FD 01, FD 00 and FD
            // 02.
            Assert.Equal(new byte[] { 0xFE, 0xC2, 0xFD, 0x01, 0xFD, 0x00, 0xFD, 0x02, 0x01, 0xEF }, sent);
            Assert.Equal(frame, Iso15693Commands.resive_chage(sent));
        }

        [Fact]
        public void Crc15693_of_123456789_is_the_check_value()
        {
            string crc = null;
            // ASCII "123456789" over 9 bytes from preset FFFF gives the standard check value
            // 0x906E, written low byte first.
            Iso15693Commands.ComputeCrc15693("FFFF", "313233343536373839", 9, ref crc);
            Assert.Equal("6E90", crc);
        }

        [Fact]
        public void Random_number_has_the_asked_hex_digits()
        {
            string s = Iso15693Commands.GenerateRandomNumber(12);
            Assert.Equal(12, s.Length);
            // Digits are lower case only.
            Assert.True(s.All(c => "0123456789abcdef".IndexOf(c) >= 0));
        }
    }
}
