/*
 * Maps a race-control feed entry to a 32-bit colour value. Team radio and committee calls get
 * fixed colours by type, other entries are coloured by their flag label, and labels that match no
 * flag fall back to their severity, with grey as the last fallback.
 */
using FenmeNex.Contracts.Timing;

namespace FenmeNex.Client.Core.Timing;

public static class RaceControlPalette
{
    public static uint Color(RaceControlFeedType type, RaceControlSeverity severity, string label)
    {
        // The type checks come first, so a team-radio entry labelled RED still gets the team-radio
        // colour.
        if (type == RaceControlFeedType.TeamRadio) return 0xFF0A84FF;
        if (type == RaceControlFeedType.CommitteeInterventionCall)
        {
            return 0xFFBF5AF2;
        }

        return Normalise(label) switch
        {
            "YELLOW" or "SAFETY CAR" => 0xFFFFD60A,
            "DOUBLE YELLOW" => 0xFFFFB800,
            "VIRTUAL SAFETY CAR" => 0xFFFF9F0A,
            "RED" => 0xFFFF453A,
            "GREEN" or "CLEAR" => 0xFF30D158,
            "BLUE" => 0xFF0A84FF,
            "CHEQUERED" or "BLACK AND WHITE" => 0xFFF2F2F7,
            _ => severity switch
            {
                RaceControlSeverity.Danger => 0xFFFF453A,
                RaceControlSeverity.Warning => 0xFFFFD60A,
                RaceControlSeverity.Success => 0xFF30D158,
                _ => 0xFF9BA3B2,
            },
        };

        // Example: " double_yellow " becomes "DOUBLE YELLOW" and matches its flag.
        static string Normalise(string label) => label.Trim().ToUpperInvariant().Replace('_', ' ');
    }
}
