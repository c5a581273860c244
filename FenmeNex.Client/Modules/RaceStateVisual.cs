/*
 * Maps a session status or a track flag to a display preset made of a label, a colour, an alert
 * flag and whether a session is active, so both sources resolve to the same presets. Each From
 * method falls back to Green for any value it does not list.
 */
using Microsoft.UI;
using Windows.UI;

namespace FenmeNex.Client.Modules;

internal readonly record struct RaceStateVisual(string Label, Color Color, bool IsAlert, bool HasActiveSession = true)
{
    /// <summary>
    /// InsideGarage maps to NoSession; for example, Yellow gives the label DRAPEAU JAUNE with
    /// IsAlert true.
    /// </summary>
    public static RaceStateVisual From(Contracts.Session.SessionStatus status)
        => status switch
        {
            Contracts.Session.SessionStatus.Waiting => Waiting,
            Contracts.Session.SessionStatus.Yellow => Yellow,
            Contracts.Session.SessionStatus.SafetyCar => SafetyCar,
            Contracts.Session.SessionStatus.VirtualSafetyCar => VirtualSafetyCar,
            Contracts.Session.SessionStatus.Red => Red,
            Contracts.Session.SessionStatus.Finished => Finished,
            Contracts.Session.SessionStatus.InsideGarage => NoSession,
            _ => Green,
        };

    /// <summary>
    /// DoubleYellow is reachable only from a flag, and Unavailable takes the place that
    /// InsideGarage has for a status.
    /// </summary>
    public static RaceStateVisual From(Contracts.Timing.TrackFlag flag)
        => flag switch
        {
            Contracts.Timing.TrackFlag.Yellow => Yellow,
            Contracts.Timing.TrackFlag.DoubleYellow => DoubleYellow,
            Contracts.Timing.TrackFlag.Red => Red,
            Contracts.Timing.TrackFlag.Safety => SafetyCar,
            Contracts.Timing.TrackFlag.Vsc => VirtualSafetyCar,
            Contracts.Timing.TrackFlag.Finished => Finished,
            Contracts.Timing.TrackFlag.Unavailable => NoSession,
            _ => Green,
        };

    /// <summary>
    /// Each preset is an expression-bodied property, so every access builds a new value. Green is
    /// the only preset with IsAlert false.
    /// </summary>
    public static RaceStateVisual Green => new("COURSE EN DIRECT", ColorHelper.FromArgb(255, 0x32, 0xD5, 0x83), false, true);
    public static RaceStateVisual Waiting => new("EN ATTENTE DU DÉPART", ColorHelper.FromArgb(255, 0x9B, 0xA3, 0xB2), true, true);
    public static RaceStateVisual Yellow => new("DRAPEAU JAUNE", ColorHelper.FromArgb(255, 0xFF, 0xD6, 0x0A), true, true);
    public static RaceStateVisual DoubleYellow => new("DOUBLE DRAPEAU JAUNE", ColorHelper.FromArgb(255, 0xFF, 0xB8, 0x00), true, true);
    /// <summary>
    /// Same colour as Yellow, so only the label tells the two apart.
    /// </summary>
    public static RaceStateVisual SafetyCar => new("SAFETY CAR", ColorHelper.FromArgb(255, 0xFF, 0xD6, 0x0A), true, true);
    public static RaceStateVisual VirtualSafetyCar => new("VIRTUAL SAFETY CAR", ColorHelper.FromArgb(255, 0xFF, 0x9F, 0x0A), true, true);
    public static RaceStateVisual Red => new("DRAPEAU ROUGE", ColorHelper.FromArgb(255, 0xFF, 0x45, 0x3A), true, true);
    public static RaceStateVisual Finished => new("COURSE TERMINÉE", Colors.White, true, true);
    /// <summary>
    /// The only preset that passes HasActiveSession false, overriding the parameter's default of
    /// true.
    /// </summary>
    public static RaceStateVisual NoSession => new("AUCUNE COURSE ACTUELLEMENT", ColorHelper.FromArgb(255, 0x9B, 0xA3, 0xB2), true, false);
}
