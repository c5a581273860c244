/*
 * Builds a prediction request from a title and newline-separated answers, then returns the first
 * rule broken as a user-facing message, or null when valid. Request is filled even when invalid.
 * Lines are trimmed and whitespace-only lines dropped. Checks run in order: title length 1–120
 * without control characters, 2–8 answers, at most 60 characters each, then case-insensitive
 * uniqueness. For example, "Oui" and " oui " fail only the last check.
 */
using FenmeNex.Contracts.Paddock;

namespace FenmeNex.Client.Services;

public static class PredictionDraftValidator
{
    public static string? Validate(string title, string options, out CreatePredictionRequest request)
    {
        request = new CreatePredictionRequest { Title = title.Trim() };
        request.Choices.AddRange(options
            .Split(['\r', '\n'], StringSplitOptions.RemoveEmptyEntries)
            .Select(x => x.Trim())
            .Where(x => x.Length > 0));
        if (request.Title.Length is < 1 or > 120 || request.Title.Any(char.IsControl))
        {
            return "Saisis un titre de 1 à 120 caractères.";
        }
        if (request.Choices.Count is < 2 or > 8)
        {
            return "Ajoute de 2 à 8 réponses, avec une réponse par ligne.";
        }
        if (request.Choices.Any(x => x.Length > 60 || x.Any(char.IsControl)))
        {
            return "Chaque réponse doit contenir au maximum 60 caractères, sans caractères de contrôle.";
        }
        if (request.Choices.Distinct(StringComparer.OrdinalIgnoreCase).Count() != request.Choices.Count)
        {
            return "Les réponses doivent être différentes.";
        }
        return null;
    }
}
