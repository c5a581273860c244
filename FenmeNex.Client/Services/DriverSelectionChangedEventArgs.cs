using System;

namespace FenmeNex.Client.Services;

/// <summary>Announces a driver selection made from one view.</summary>
public sealed class DriverSelectionChangedEventArgs : EventArgs
{
    public DriverSelectionChangedEventArgs(int? driverNumber, object source)
    {
        DriverNumber = driverNumber;
        Source = source;
    }

    // Null when no driver is selected.
    public int? DriverNumber { get; }
    /// <summary>
    /// The view that made the selection, so listeners can tell their own announcements apart.
    /// </summary>
    public object Source { get; }
}
