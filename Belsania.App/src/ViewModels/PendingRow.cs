/*
 * Wraps a PendingCard as a list row, showing its card number, punch count, devices and the span it
 * was seen, while an HrEmployee can be assigned with change notification.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Belsania.Data.Hr;

namespace Belsania.App.ViewModels;

public partial class PendingRow : ObservableObject
{
    public PendingRow(PendingCard card)
    {
        Card = card;
    }

    public PendingCard Card { get; }

    public string CardNo => Card.CardNo;

    public int Punches => Card.Punches;

    /// <summary>
    /// One date when the first and last punch share a day; otherwise a range with the year shown
    /// only on the last date.
    /// </summary>
    public string Seen => Card.First.Date == Card.Last.Date
        ? $"{Card.First:dd MMM yyyy}"
        : $"{Card.First:dd MMM} – {Card.Last:dd MMM yyyy}";

    public string Devices => Card.Devices;

    [ObservableProperty]
    private HrEmployee? employee;
}
