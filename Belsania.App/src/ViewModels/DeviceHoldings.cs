using System.Globalization;
using Belsania.Core.Enrollment;

namespace Belsania.App.ViewModels;

/// <summary>
/// What a person holds on one device, summarised per credential kind for display.
///
/// "—" means the person does not hold that credential kind on that device.
/// </summary>
public sealed record DeviceHoldings(
    string Device,
    string Fingerprints,
    string Face,
    string Card,
    string Password,
    string Photo)
{
    /// <summary>Summarise what one person holds on one device.</summary>
    /// <param name="held">The person's credentials on that device; null or empty when they hold none there.</param>
    public static DeviceHoldings For(string device, IReadOnlyCollection<Credential>? held) =>
        held is not null && held.Count > 0
            ? new DeviceHoldings(
                device,
                Fingerprints: CountTemplates(held, CredentialKind.Fingerprint),
                Face: Has(held, CredentialKind.Face, CredentialKind.VisibleFace),
                Card: Has(held, CredentialKind.Card),
                Password: Has(held, CredentialKind.Password),
                Photo: Has(held, CredentialKind.Photo))
            : new DeviceHoldings(device, "—", "—", "—", "—", "—");

    /// <summary>
    /// The number of fingerprint templates held, or "—" when there are none.
    /// </summary>
    private static string CountTemplates(IReadOnlyCollection<Credential> held, CredentialKind kind)
    {
        // Every credential of the kind counts as one template. For example, three fingerprint
        // entries show "3".
        var count = held.Count(c => c.Kind == kind);
        // Zero gives "—", the same mark as holding nothing on the device. Invariant culture keeps
        // the digits independent of the user's locale.
        return count == 0 ? "—" : count.ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// A ✓ when any of the given credential kinds is held, otherwise "—".
    /// </summary>
    private static string Has(IReadOnlyCollection<Credential> held, params CredentialKind[] kinds) =>
        held.Any(c => kinds.Contains(c.Kind)) ? "✓" : "—";
}
