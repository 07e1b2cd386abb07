/*
 * Keeps users downloaded from devices, their credentials and the per-device holdings in the local
 * database through LocalDatabase's Open and Command. Every method opens and disposes its own
 * connection. SaveUsers and SetHoldings replace whole sets inside a transaction. GetUsers and
 * Holdings read rows back in rowid order, which is the order they were inserted. Summaries merges
 * the stored users with the holdings of the given devices into one row per enroll id for a
 * listing.
 */
using Belsania.App.Services;
using Belsania.Core.Devices;
using Belsania.Core.Enrollment;
using static Belsania.Data.LocalDatabase;

namespace Belsania.Data;

/// <summary>
/// The users downloaded from devices, with their templates kept byte-exact, and what each device
/// was last seen to hold.
/// </summary>
public sealed class EnrollmentRepository(AppPaths paths)
{
    /// <summary>Each user's stored credentials are replaced by the ones given.</summary>
    public void SaveUsers(IEnumerable<EnrolledUser> users)
    {
        // All users in the batch share one connection and one transaction.
        using var db = Open(paths);
        using var transaction = db.BeginTransaction();
        foreach (var user in users)
        {
            // The upsert keeps one users row per enroll_id. Deleting that user's credentials
            // straight after means the loop below leaves exactly the credentials given, and any
            // credential not passed in is dropped.
            Command(db, "INSERT INTO users (enroll_id, name, role) VALUES (@id, @name, @role) " +
                "ON CONFLICT (enroll_id) DO UPDATE SET name = excluded.name, role = excluded.role; DELETE FROM credentials WHERE enroll_id = @id",
                ("@id", user.EnrollId), ("@name", user.Name), ("@role", (int)user.Role)).ExecuteNonQuery();
            // Each credential becomes one row. A null SourceFamily is cast to int? so it is stored
            // as NULL, and Data is stored as the given bytes.
            foreach (var c in user.Credentials)
                Command(db, "INSERT INTO credentials (enroll_id, kind, idx, password, source_family, data) VALUES (@id, @kind, @idx, @password, @family, @data)",
                    ("@id", user.EnrollId), ("@kind", (int)c.Credential.Kind), ("@idx", c.Credential.Index), ("@password", c.Password),
                    ("@family", (int?)c.SourceFamily), ("@data", c.Data)).ExecuteNonQuery();
        }
        // If anything throws before this point, disposing the uncommitted transaction rolls back,
        // so no part of the batch is kept.
        transaction.Commit();
    }

    /// <summary>The stored users among <paramref name="enrollIds"/>; ids not stored are left out.</summary>
    public IReadOnlyList<EnrolledUser> GetUsers(IEnumerable<string> enrollIds)
    {
        using var db = Open(paths);
        var users = new List<EnrolledUser>();
        // Distinct returns a repeated id once, and the results keep the order in which ids first
        // appear in the input.
        foreach (var id in enrollIds.Distinct())
        {
            using var reader = Command(db, "SELECT name, role FROM users WHERE enroll_id = @id", ("@id", id)).ExecuteReader();
            // An id with no users row is skipped, so the result may be shorter than the input.
            if (!reader.Read()) continue;
            var user = new EnrolledUser { EnrollId = id, Name = reader.GetString(0), Role = (UserRole)reader.GetInt32(1) };
            // Ordering by rowid returns credentials in the order SaveUsers inserted them, which is
            // the order they had in the EnrolledUser.
            using var credentials = Command(db, "SELECT kind, idx, password, source_family, data FROM credentials WHERE enroll_id = @id ORDER BY rowid",
                ("@id", id)).ExecuteReader();
            while (credentials.Read())
                user.Credentials.Add(new EnrolledCredential
                {
                    Credential = new Credential((CredentialKind)credentials.GetInt32(0), credentials.GetInt32(1)),
                    Password = credentials.GetInt32(2),
                    SourceFamily = credentials.IsDBNull(3) ? null : (DriverFamily)credentials.GetInt32(3),
                    Data = (byte[])credentials.GetValue(4),
                });
            // A user with no credential rows is still returned, with an empty Credentials list.
            users.Add(user);
        }
        return users;
    }

    /// <summary>Replaces what the store knows one device to hold.</summary>
    public void SetHoldings(long deviceId, IReadOnlyList<DeviceEnrollmentEntry> entries)
    {
        using var db = Open(paths);
        using var transaction = db.BeginTransaction();
        // Deleting first makes the call a full replacement: an empty entries list leaves the
        // device holding nothing.
        Command(db, "DELETE FROM holdings WHERE device_id = @device", ("@device", deviceId)).ExecuteNonQuery();
        foreach (var e in entries)
            Command(db, "INSERT INTO holdings (device_id, enroll_id, kind, idx, role, enabled) VALUES (@device, @id, @kind, @idx, @role, @enabled)",
                ("@device", deviceId), ("@id", e.EnrollId), ("@kind", (int)e.Credential.Kind), ("@idx", e.Credential.Index),
                ("@role", (int)e.Role), ("@enabled", e.Enabled)).ExecuteNonQuery();
        transaction.Commit();
    }

    /// <summary>
    /// Entries come back in the order SetHoldings wrote them.
    /// </summary>
    public IReadOnlyList<DeviceEnrollmentEntry> Holdings(long deviceId)
    {
        using var db = Open(paths);
        using var reader = Command(db, "SELECT enroll_id, kind, idx, role, enabled FROM holdings WHERE device_id = @device ORDER BY rowid",
            ("@device", deviceId)).ExecuteReader();
        var entries = new List<DeviceEnrollmentEntry>();
        while (reader.Read())
            entries.Add(new DeviceEnrollmentEntry(reader.GetString(0), new Credential((CredentialKind)reader.GetInt32(1), reader.GetInt32(2)),
                (UserRole)reader.GetInt32(3), reader.GetBoolean(4)));
        return entries;
    }

    /// <summary>Everyone stored or held by one of <paramref name="activeDevices"/>, by enroll id.</summary>
    public IReadOnlyList<EnrollmentSummary> Summaries(IReadOnlyList<DeviceConfig> activeDevices)
    {
        // Holdings opens a separate connection for each device. Every entry is tagged with its
        // device's name for the OnDevices column.
        var held = activeDevices.SelectMany(d => Holdings(d.Id).Select(e => (Device: d.Name, Entry: e))).ToList();
        var stored = new Dictionary<string, (string Name, UserRole Role, List<CredentialKind> Kinds)>();
        using (var db = Open(paths))
        using (var reader = Command(db, "SELECT u.enroll_id, u.name, u.role, c.kind FROM users u LEFT JOIN credentials c ON c.enroll_id = u.enroll_id").ExecuteReader())
        {
            while (reader.Read())
            {
                // The first row of a user creates the entry. The tuple is a copy, but its Kinds
                // list is shared by reference, so adding through user also updates the
                // dictionary's value.
                if (!stored.TryGetValue(reader.GetString(0), out var user))
                    stored[reader.GetString(0)] = user = (reader.GetString(1), (UserRole)reader.GetInt32(2), []);
                if (!reader.IsDBNull(3)) user.Kinds.Add((CredentialKind)reader.GetInt32(3));
            }
        }

        // Union deduplicates ids that are both stored and held. Sorting by length and then
        // ordinally puts numeric ids in numeric order: "9", "10", "100" rather than "10", "100",
        // "9".
        return stored.Keys.Union(held.Select(h => h.Entry.EnrollId))
            .OrderBy(id => id.Length).ThenBy(id => id, StringComparer.Ordinal)
            .Select(id =>
            {
                // Distinct is needed because one person can hold several credentials on the same
                // device.
                var devices = held.Where(h => h.Entry.EnrollId == id).Select(h => h.Device).Distinct().ToList();
                // A person who is only held, not stored, gets an empty name and templates text,
                // and takes the role from their first holding entry.
                return stored.TryGetValue(id, out var user)
                    ? new EnrollmentSummary(id, true, user.Name, user.Role, TemplatesText(user.Kinds), devices)
                    : new EnrollmentSummary(id, false, "", held.First(h => h.Entry.EnrollId == id).Entry.Role, "", devices);
            })
            .ToList();
    }

    /// <summary>E.g. "2 fingerprints, card".</summary>
    private static string TemplatesText(List<CredentialKind> kinds) =>
        string.Join(", ", kinds.GroupBy(k => k).OrderBy(g => g.Key).Select(g => g.Key switch
        {
            CredentialKind.Fingerprint => g.Count() == 1 ? "1 fingerprint" : $"{g.Count()} fingerprints",
            CredentialKind.PalmVein => "palm vein",
            CredentialKind.VisibleFace => "visible face",
            _ => g.Key.ToString().ToLowerInvariant(),
        }));
}
