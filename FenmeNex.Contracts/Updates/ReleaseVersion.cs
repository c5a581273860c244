namespace FenmeNex.Contracts.Updates;

public static class ReleaseVersion
{
    public static Version? Parse(string? value)
        => Version.TryParse(value, out var version) && version.Build >= 0 && version.Revision < 0 ? version : null;
}
