/*
 * Records job runs in the local SQLite file, and each call opens its own connection through
 * LocalDatabase.Open and closes it on return. Start inserts the job and returns a Job carrying its
 * new id, which AddLine and Finish then need. Finish updates that row and also sets the fields on
 * the Job passed in. Recent and Lines read jobs and their lines back.
 */
using Belsania.App.Services;
using Belsania.Core.Jobs;
using static Belsania.Data.LocalDatabase;

namespace Belsania.Data;

/// <summary>The record of what ran: jobs and the lines each wrote.</summary>
public sealed class JobRepository(AppPaths paths)
{
    public Job Start(string name, string kind)
    {
        var job = new Job { Name = name, Kind = kind, Started = DateTime.Now };
        using var db = Open(paths);
        // Both statements run in one command on one connection, which last_insert_rowid needs.
        // SQLite hands the id back as a 64-bit integer, hence the cast to long.
        job.Id = (long)Command(db, "INSERT INTO jobs (name, kind, started) VALUES (@name, @kind, @started); SELECT last_insert_rowid();",
            ("@name", name), ("@kind", kind), ("@started", job.Started)).ExecuteScalar()!;
        return job;
    }

    public void AddLine(long jobId, string text, bool isError)
    {
        using var db = Open(paths);
        Command(db, "INSERT INTO job_lines (job_id, at, text, is_error) VALUES (@job, @at, @text, @error)",
            ("@job", jobId), ("@at", DateTime.Now), ("@text", text), ("@error", isError)).ExecuteNonQuery();
    }

    public void Finish(Job job, JobResult result, string summary)
    {
        job.Finished = DateTime.Now;
        job.Result = result;
        job.Summary = summary;
        using var db = Open(paths);
        // The result is stored as its int value and cast back to JobResult in Recent.
        Command(db, "UPDATE jobs SET finished = @finished, result = @result, summary = @summary WHERE id = @id",
            ("@finished", job.Finished), ("@result", (int)result), ("@summary", summary), ("@id", job.Id)).ExecuteNonQuery();
    }

    /// <summary>Newest first.</summary>
    public IReadOnlyList<Job> Recent(int count)
    {
        using var db = Open(paths);
        // Ids grow with each insert, so descending id order lists the newest jobs first.
        using var reader = Command(db, "SELECT id, name, kind, started, finished, result, summary FROM jobs ORDER BY id DESC LIMIT @count",
            ("@count", count)).ExecuteReader();
        var jobs = new List<Job>();
        while (reader.Read())
            jobs.Add(new Job
            {
                Id = reader.GetInt64(0), Name = reader.GetString(1), Kind = reader.GetString(2), Started = reader.GetDateTime(3),
                Finished = reader.IsDBNull(4) ? null : reader.GetDateTime(4), Result = (JobResult)reader.GetInt32(5), Summary = reader.GetString(6),
            });
        return jobs;
    }

    public IReadOnlyList<JobLine> Lines(long jobId)
    {
        using var db = Open(paths);
        // Id order keeps the lines in the order AddLine wrote them.
        using var reader = Command(db, "SELECT at, is_error, text FROM job_lines WHERE job_id = @job ORDER BY id", ("@job", jobId)).ExecuteReader();
        var lines = new List<JobLine>();
        while (reader.Read())
            lines.Add(new JobLine { At = reader.GetDateTime(0), IsError = reader.GetBoolean(1), Message = reader.GetString(2) });
        return lines;
    }
}
