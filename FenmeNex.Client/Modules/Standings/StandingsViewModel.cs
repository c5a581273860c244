/*
 * Keeps a live standings table of driver rows, keyed by driver number. Session info and a driver
 * list are applied separately. Timing updates then create rows on first sight, copy driver details
 * when known, refresh position and gaps, and reorder the bound collection in place. Layout changes
 * recompute a row height and scale factor that all row sizes derive from, and new rows get the
 * same values.
 */
using System.Collections.Generic;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using FenmeNex.Client.Services;
using FenmeNex.Contracts.Session;
using FenmeNex.Contracts.Timing;

namespace FenmeNex.Client.Modules.Standings;

public partial class StandingsViewModel : ObservableObject
{
    public event EventHandler? RankChanging;
    public event EventHandler<IReadOnlyList<DriverRowViewModel>>? RankChanged;

    /// <summary>
    /// Takes effect only when the next timing update reaches each row, since IsFollowed is set
    /// there.
    /// </summary>
    public void SetFollowedDriver(int? driverNumber)
    {
        _followedDriverNumber = driverNumber;
    }

    /// <summary>
    /// Both the collection and the lookup are cleared so that later updates create fresh rows
    /// instead of finding rows no longer shown.
    /// </summary>
    public void ClearRows()
    {
        Rows.Clear();
        _rowsByDriverNumber.Clear();
    }

    public ObservableCollection<DriverRowViewModel> Rows { get; } = new();

    private readonly Dictionary<int, DriverRowViewModel> _rowsByDriverNumber = new();
    private readonly Dictionary<int, Driver> _driversByNumber = new();
    private int? _followedDriverNumber;
    private double _rowHeight = 26;
    private double _layoutScale = 1;

    [ObservableProperty]
    private string _circuitName = "";

    [ObservableProperty]
    private int _currentLap;

    [ObservableProperty]
    private int _totalLaps;

    [ObservableProperty]
    private ModuleSize _size = ModuleSize.Medium;

    [ObservableProperty]
    private double _titleFontSize = 16;

    public void ApplySessionInfo(SessionInfo info)
    {
        CircuitName = info.CircuitName;
        CurrentLap = info.CurrentLap;
        TotalLaps = info.TotalLaps;
    }

    public void ApplyDrivers(DriverList drivers)
    {
        // Replaces the whole lookup, but rows keep the details already copied onto them.
        _driversByNumber.Clear();
        foreach (var driver in drivers.Drivers)
            _driversByNumber[driver.DriverNumber] = driver;
    }

    public void ApplyTimingUpdates(IReadOnlyList<TimingUpdate> updates)
    {
        var rankChanged = new List<DriverRowViewModel>();
        foreach (var update in updates)
        {
            if (!_rowsByDriverNumber.TryGetValue(update.DriverNumber, out var row))
            {
                row = new DriverRowViewModel { DriverNumber = update.DriverNumber };
                ApplyAdaptiveValues(row);
                _rowsByDriverNumber[update.DriverNumber] = row;
                Rows.Add(row);
            }

            if (_driversByNumber.TryGetValue(update.DriverNumber, out var driver))
            {
                row.Code = driver.Code;
                row.FullName = driver.FullName;
                row.TeamName = driver.TeamName;
                row.HeadshotUri = "ms-appx:///Assets/Drivers/" + driver.Code + ".png";
                row.TeamColorHex = driver.TeamColorHex;
            }

            // The flag passed to UpdatePosition is true only when the driver was in the race
            // before this update and still is after it. Rows for which UpdatePosition returns true
            // are collected.
            var wasInRace = !row.IsOutOfRace;
            row.RaceStatus = update.RaceStatus;
            if (row.UpdatePosition(update.Position, !row.IsOutOfRace && wasInRace))
                rankChanged.Add(row);
            row.GapToLeader = update.GapToLeader;
            row.Interval = update.Interval;
            row.IsFollowed = _followedDriverNumber == update.DriverNumber;
            // Each update overwrites the lap, so the last update in the batch wins.
            CurrentLap = update.CurrentLap;
        }

        // Both events fire only if at least one row changed rank. RankChanging fires before the
        // reorder and RankChanged after it.
        if (rankChanged.Count > 0)
            RankChanging?.Invoke(this, EventArgs.Empty);
        Resort();
        if (rankChanged.Count > 0)
            RankChanged?.Invoke(this, rankChanged);
    }

    public void UpdateLayout(double width, double height)
    {
        // For example, a height of 600 gives (600 - 118) / 22 ≈ 21.9, and a height of 300 gives
        // about 8.3, which is clamped up to 21.
        _rowHeight = Math.Clamp((height - 118) / 22, 21, 42);
        // With width 280 and row height 28, min(0.8, 1) = 0.8, which is clamped up to 0.82.
        _layoutScale = Math.Clamp(Math.Min(width / 350, _rowHeight / 28), 0.82, 1.3);
        TitleFontSize = 16 * _layoutScale;
        foreach (var row in Rows)
            ApplyAdaptiveValues(row);
    }

    private void ApplyAdaptiveValues(DriverRowViewModel row)
    {
        row.RowHeight = _rowHeight;
        row.PortraitSize = Math.Clamp(_rowHeight - 4, 20, 34);
        row.PositionFontSize = Math.Max(11.5, 13 * _layoutScale);
        row.DriverFontSize = Math.Max(9.5, 10 * _layoutScale);
        row.TeamFontSize = 8 * _layoutScale;
        row.GapFontSize = Math.Max(14.5, 13.5 * _layoutScale);
        row.DeltaFontSize = 7 * _layoutScale;
        row.TeamMaxWidth = 108 * Math.Clamp(_layoutScale, 0.9, 1.35);
        // The team name is hidden once the scale drops below 0.94.
        row.ShowTeamName = _layoutScale >= 0.94;
    }

    private void Resort()
    {
        // false sorts before true, so out-of-race rows go last. Ties in position keep their
        // current order because OrderBy is stable.
        var ordered = Rows
            .OrderBy(r => r.IsOutOfRace)
            .ThenBy(r => r.Position)
            .ToList();
        // Rows before index i are already final, so each target row sits at index i or later.
        // Moving rows keeps the same items and raises move notifications.
        for (var i = 0; i < ordered.Count; i++)
        {
            var currentIndex = Rows.IndexOf(ordered[i]);
            if (currentIndex != i)
                Rows.Move(currentIndex, i);
        }
    }
}
