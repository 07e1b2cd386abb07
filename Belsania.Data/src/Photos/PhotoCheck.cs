namespace Belsania.Data.Photos;

/// <summary>Whether a photo file can go to a device, and if not, why.</summary>
public enum PhotoCheck
{
    Ready,
    NameNotEnrollId,
    NotJpeg,
    TooLarge,
}
