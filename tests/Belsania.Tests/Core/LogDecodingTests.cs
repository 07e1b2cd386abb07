/*
 * Checks how raw log values decode: the in/out word splits into a low-byte direction and a door
 * mode above it, and verify modes are named either from small codes or from kinds packed in the
 * top byte.
 */
using Belsania.Core.Attendance;

namespace Belsania.Tests.Core;

public class LogDecodingTests
{
    [Fact]
    public void The_in_out_word_splits_into_direction_and_door_mode()
    {
        Assert.Equal(0x21, LogDecoding.InOutMode(0x0304_21));
        Assert.Equal(0x0304, LogDecoding.DoorMode(0x0304_21));
    }

    /// <summary>
    /// Both 1 and 33 name Fingerprint, 18 has no name, and a packed kind with no name shows as
    /// "Kind 10".
    /// </summary>
    [Theory]
    [InlineData(1, "Fingerprint")]
    [InlineData(33, "Fingerprint")]
    [InlineData(12, "Door event")]
    [InlineData(23, "Card + Face")]
    [InlineData(18, "Mode 18")]
    [InlineData(0x1300_0000, "Fingerprint + Card")]
    [InlineData(0x4A00_0000, "Face + Kind 10")]
    public void Verify_modes_are_named_as_small_codes_or_packed_kinds(int mode, string name) =>
        Assert.Equal(name, LogDecoding.VerifyModeName(mode));
}
