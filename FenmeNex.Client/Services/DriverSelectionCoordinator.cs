/*
 * Tracks the driver the user follows, starting from the persisted choice. Each real change is
 * saved to settings before SelectionChanged is raised with the caller's source object.
 */
using System.Security.Cryptography;

namespace FenmeNex.Client.Services;

public sealed class DriverSelectionCoordinator
{
    private readonly AppSettingsStore _settingsStore;

    public DriverSelectionCoordinator(AppSettingsStore settingsStore)
    {
        _settingsStore = settingsStore;
        SelectedDriverNumber = settingsStore.Load().FollowedDriverNumber;
    }

    public int? SelectedDriverNumber { get; private set; }

    public event EventHandler<DriverSelectionChangedEventArgs>? SelectionChanged;

    public void Select(int? driverNumber, object? source = null)
    {
        // Zero and negative numbers become null, meaning no driver is followed; a null input does
        // not match this pattern and stays null.
        if (driverNumber is <= 0)
        {
            driverNumber = null;
        }

        // Re-selecting the current value writes nothing and raises no event.
        if (SelectedDriverNumber == driverNumber)
        {
            return;
        }

        SelectedDriverNumber = driverNumber;
        // Persist before notifying windows so a restart can restore the same
        // selected pilot even if another window opens while handlers run.
        var settings = _settingsStore.Load();
        settings.FollowedDriverNumber = driverNumber;
        _settingsStore.Save(settings);
        SelectionChanged?.Invoke(this, new DriverSelectionChangedEventArgs(driverNumber, source));
    }

    public void ReplaceRetiredDriver(
        int retiredDriverNumber,
        IEnumerable<int> runningDrivers,
        object? source = null)
    {
        // Only acts when the retired driver is the one being followed.
        if (SelectedDriverNumber != retiredDriverNumber)
        {
            return;
        }

        // Example: retired 44 with running [44, 1, 1, 16, 0] gives candidates [1, 16], and one is
        // picked uniformly at random. If no candidates are left, the selection is cleared.
        var candidates = runningDrivers.Where(number => number > 0 && number != retiredDriverNumber).Distinct().ToArray();
        var replacement = candidates.Length == 0
            ? (int?)null
            : candidates[RandomNumberGenerator.GetInt32(candidates.Length)];

        Select(replacement, source);
    }
}
