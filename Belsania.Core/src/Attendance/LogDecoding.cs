namespace Belsania.Core.Attendance;

/// <summary>
/// Decodes a device attendance record's 32-bit <c>InOutMode</c> word into the punch direction,
/// the door mode and the temperature reading, and names verify modes.
/// </summary>
public static class LogDecoding
{
    private static readonly string[] Kinds = ["", "Fingerprint", "Password", "Card", "Face", "Finger vein", "Iris", "Palm vein", "Voice", "Visible face"];

    /// <summary>Bits 0-7 of the <c>InOutMode</c> word - the punch direction or door event code.</summary>
    public static int InOutMode(int raw) => raw & 0xFF;

    /// <summary>Bits 8-31 of the <c>InOutMode</c> word - the door mode.</summary>
    public static int DoorMode(int raw) => raw >> 8 & 0xFFFFFF;

    /// <summary>
    /// The temperature in degrees C carried in the <c>InOutMode</c> word, in 0.1 degree steps
    /// above a 25.0 degree base.
    /// </summary>
    public static decimal TemperatureFromInOutMode(int raw) => (250m + (raw % 256) * 16 + raw / 256) / 10m;

    /// <summary>
    /// The Verify Mode a punch authorized under: 1 Fingerprint, 2 Password, 3 Card,
    /// 4 Fingerprint+Password, 5 Fingerprint+Card, 6 Password+Fingerprint, 7 Card+Fingerprint,
    /// 8 Job Number, 9 Card+Password, 10-17 Door event, 20 Face, 21 Face+Card, 22 Face+Password,
    /// 23 Card+Face, 24 Password+Face, 25 Face+Fingerprint.
    /// </summary>
    public static string VerifyModeName(int verifyMode)
    {
        // Negative values and values of 256 or more are read as packed credential kinds rather
        // than a small mode code.
        if (verifyMode >= 256 || verifyMode < 0)
        {
            return VerifyKindsName(verifyMode);
        }

        // Only the low five bits select the mode, so 33 names the same mode as 1.
        return (verifyMode % 32) switch
        {
            1 => "Fingerprint",
            2 => "Password",
            3 => "Card",
            4 => "Fingerprint + Password",
            5 => "Fingerprint + Card",
            6 => "Password + Fingerprint",
            7 => "Card + Fingerprint",
            8 => "Job number",
            9 => "Card + Password",
            >= 10 and <= 17 => "Door event",
            20 => "Face",
            21 => "Face + Card",
            22 => "Face + Password",
            23 => "Card + Face",
            24 => "Password + Face",
            25 => "Face + Fingerprint",
            _ => $"Mode {verifyMode % 32}",
        };
    }

    /// <summary>
    /// Reads nibble pairs from the most significant byte down, each nibble indexing Kinds; a zero
    /// nibble ends the list.
    /// </summary>
    private static string VerifyKindsName(int verifyMode)
    {
        List<string> names = [];
        // The loop treats bytes[3] as the top byte, which holds on little-endian machines.
        var bytes = BitConverter.GetBytes(verifyMode);
        for (var i = 3; i >= 0; i--)
        {
            var high = bytes[i] >> 4;
            var low = bytes[i] & 0x0F;
            if (high == 0) break;
            // Nibbles beyond the Kinds table are shown by number instead of throwing.
            names.Add(high < Kinds.Length ? Kinds[high] : $"Kind {high}");
            if (low == 0) break;
            names.Add(low < Kinds.Length ? Kinds[low] : $"Kind {low}");
        }
        // If the top nibble is zero, no kind is named and the raw value is shown instead.
        return names.Count > 0 ? string.Join(" + ", names) : $"Mode {verifyMode}";
    }
}
