namespace Belsania.App.ViewModels;

/// <summary>One line of what a page command did.</summary>
public sealed record ResultLine(string Text, bool IsError);
