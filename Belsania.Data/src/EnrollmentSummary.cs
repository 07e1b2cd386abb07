using Belsania.Core.Enrollment;

namespace Belsania.Data;

/// <summary>One person as the enrollment page lists them: what the store holds and where they are enrolled.</summary>
public sealed record EnrollmentSummary(
    string EnrollId,
    bool InStore,
    string Name,
    UserRole Role,
    string TemplatesText,
    IReadOnlyList<string> OnDevices)
{
    public string EnrolledOnText => string.Join(", ", OnDevices);
}
