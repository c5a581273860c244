using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace FenmeNex.Client.Services;

public sealed class AppSettings
{
    public Dictionary<string, ModuleState> Modules { get; set; } = new();
    public int? FollowedDriverNumber { get; set; }
}

[JsonSourceGenerationOptions(WriteIndented = true)]
[JsonSerializable(typeof(AppSettings))]
internal sealed partial class AppSettingsJsonContext : JsonSerializerContext
{
}
