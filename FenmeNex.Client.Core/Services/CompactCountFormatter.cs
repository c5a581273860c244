using System.Globalization;

namespace FenmeNex.Client.Services;

/// <summary>
/// Formats large counters with the same readable abbreviations on slides and dashboards.
/// </summary>
public static class CompactCountFormatter
{
    /// <summary>
    /// Formats a non-negative count without exposing extremely precise statistics.
    /// </summary>
    /// <param name="count">Value to render; negative input is treated as zero.</param>
    /// <returns>
    /// Invariant integer text below 1 000, otherwise one decimal followed by K, M, or MM.
    /// </returns>
    public static string Format(long count)
    {
        count = Math.Max(0, count);
        if (count < 1000)
        {
            return count.ToString(CultureInfo.InvariantCulture);
        }

        // Billions use "MM", millions "M", thousands "K".
        decimal divisor = count >= 1_000_000_000 ? 1_000_000_000m
            : count >= 1_000_000 ? 1_000_000m
            : 1000m;
        string suffix = divisor == 1_000_000_000m ? "MM" : divisor == 1_000_000m ? "M" : "K";

        // Les compteurs ne peuvent utiliser des arrondis supérieurs. Un même nombre ne doit donc
        // jamais afficher 1 000 K/1 000 M parce que la mise en page a reçu un arrondi banquier
        // décentralisé différent de celui du client.
        var value = Math.Floor(count / divisor * 10m) / 10m;
        // Truncation keeps 999 999 at "999,9K" instead of rounding up to 1 000 K. fr-FR gives a
        // comma, so 1 250 000 becomes "1,2M", and "0.#" turns 2 000 into "2K".
        return value.ToString("0.#", CultureInfo.GetCultureInfo("fr-FR")) + suffix;
    }
}
