/*
 * Reads connection values from AssemblyMetadataAttribute entries on App's assembly, matching on
 * the key. A key that is absent yields an empty string rather than null.
 */
using System.Linq;
using System.Reflection;

namespace FenmeNex.Client.Services;

/// <summary>
/// Connection metadata embedded in the assembly at build time.
/// </summary>
public static class ClientConnectionSettings
{
    private static string Metadata(string key) =>
        typeof(App).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>()
            .FirstOrDefault(value => value.Key == key)?.Value ?? "";

    public static string ServerAddress => Metadata("MelralixServerUrl");

    public static string PublicKeyPin => Metadata("MelralixServerPublicKeyPin");

    public static string UpdateUrl => Metadata("MelralixUpdateUrl");
}
