using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace FenmeNex.Client.Services;

[JsonSourceGenerationOptions(WriteIndented = true)]
[JsonSerializable(typeof(AppSettings))]
internal sealed partial class AppSettingsJsonContext : JsonSerializerContext
{
}
