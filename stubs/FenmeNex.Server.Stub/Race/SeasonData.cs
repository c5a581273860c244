using System.Text.Json;

namespace FenmeNex.Server.Stub.Race;

public sealed record TeamData(string Name, string Color, double Pace);

public sealed record DriverData(int Number, string Code, string Name, string Team, double Skill);

public sealed record CircuitData(string Name, double LengthMeters, int Laps, double BaseLapSeconds);

/// <summary>The drivers, teams and circuits the simulated season runs with (Data/season.json).</summary>
public sealed record SeasonData(List<TeamData> Teams, List<DriverData> Drivers, List<CircuitData> Circuits)
{
    public static SeasonData Load(string? path = null)
    {
        path ??= Path.Combine(AppContext.BaseDirectory, "Data", "season.json");
        var data = JsonSerializer.Deserialize<SeasonData>(File.ReadAllText(path),
            new JsonSerializerOptions { PropertyNameCaseInsensitive = true })
            ?? throw new InvalidDataException("season.json is empty.");
        if (data.Drivers.Count < 2 || data.Circuits.Count == 0)
        {
            throw new InvalidDataException("season.json needs at least two drivers and one circuit.");
        }
        foreach (var driver in data.Drivers)
        {
            if (data.Teams.All(team => team.Name != driver.Team))
            {
                throw new InvalidDataException($"Unknown team '{driver.Team}' for driver {driver.Code}.");
            }
        }
        return data;
    }

    public TeamData TeamOf(DriverData driver) => Teams.First(team => team.Name == driver.Team);
}
