namespace Belsania.Data.Hr;

/// <summary>An employee of the HR database.</summary>
public sealed record HrEmployee(string EmpId, string Name, string CardNo)
{
    public string Label => $"{Name} ({EmpId})";
}

/// <summary>A card whose punches wait in TRPENDING because no employee has it.</summary>
public sealed record PendingCard(string CardNo, int Punches, DateTime First, DateTime Last, string Devices);

/// <summary>What creating employees from card numbers did.</summary>
public sealed record EmployeeCreation(int Created, IReadOnlyList<string> AlreadyExisted, IReadOnlyList<(string CardNo, string Reason)> Failed);
