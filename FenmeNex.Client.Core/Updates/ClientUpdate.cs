/*
 * Carries an available update's version text, which the coordinator compares to avoid downloading
 * the same update twice.
 */
namespace FenmeNex.Client.Core.Updates;

public sealed record ClientUpdate(string Version);
