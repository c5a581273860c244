/*
 * An immutable title and message pair with record value equality.
 */
namespace FenmeNex.Client.Services;

public sealed record SanctionNotification(string Title, string Message);
