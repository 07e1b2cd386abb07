/*
 * Holds an enrollment id and a message; records with equal values compare equal.
 */
namespace Belsania.Core.Enrollment;

public sealed record EnrollmentIssue(
    string EnrollId, string Message);
