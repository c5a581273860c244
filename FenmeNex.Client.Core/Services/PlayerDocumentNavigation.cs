/*
 * Lets a web view load exactly one prepared HTML document as a base64 data URI, with or without
 * the UTF-8 charset parameter. A match is consumed, so the same URI is refused afterwards.
 * about:blank is always allowed and any redirect is refused. Calling Prepare again replaces the
 * pending document.
 */
namespace FenmeNex.Client.Services;

public sealed class PlayerDocumentNavigation
{
    private string? _pendingContent;

    public void Prepare(string document)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(document);
        _pendingContent = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(document));
    }

    public bool TryAllow(string uri, bool redirected)
    {
        if (redirected)
        {
            return false;
        }
        if (string.Equals(uri, "about:blank", StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }
        if (_pendingContent is null)
        {
            return false;
        }
        var allowed = string.Equals(uri, "data:text/html;charset=utf-8;base64," + _pendingContent, StringComparison.Ordinal) ||
            string.Equals(uri, "data:text/html;base64," + _pendingContent, StringComparison.Ordinal);
        if (allowed)
        {
            _pendingContent = null;
        }
        return allowed;
    }
}
