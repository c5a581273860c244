/*
 * Keeps a Discord rich presence up for as long as the caller's token runs. RunAsync loops: it
 * connects (by default to the first local pipe from discord-ipc-0 to discord-ipc-9 that answers),
 * runs one connection, disposes the pipe, waits 30 seconds and tries again. A connection sends the
 * handshake, waits for a READY dispatch, sends SET_ACTIVITY once, then answers pings until a close
 * frame or an ERROR event. Expected I/O, timeout, access and JSON failures only end the current
 * connection; only cancellation of the caller's token ends the loop.
 */
using System.Text.Json;

namespace FenmeNex.Client.Core.Discord;

public sealed class DiscordPresenceService
{
    private readonly DiscordPresenceOptions _options;
    private readonly Func<CancellationToken, Task<Stream>> _connect;
    /// <summary>
    /// Taken once at construction, so every reconnection reports the same start time and the
    /// elapsed timer does not reset.
    /// </summary>
    private readonly long _startedUnix = DateTimeOffset.UtcNow.ToUnixTimeSeconds();

    public DiscordPresenceService(
        DiscordPresenceOptions options,
        Func<CancellationToken, Task<Stream>>? connect = null)
    {
        // Bad options throw ArgumentException here, before any connection is tried.
        options.Validate();
        _options = options;
        // Any delegate that returns a connected Stream can replace the named-pipe scan.
        _connect = connect ?? ConnectLocalAsync;
    }

    public async Task RunAsync(CancellationToken ct)
    {
        while (!ct.IsCancellationRequested)
        {
            try
            {
                var pipe = await _connect(ct).ConfigureAwait(false);
                // The pipe is disposed after each connection, whether it returned or threw.
                await using (pipe)
                {
                    await RunConnectionAsync(pipe, ct).ConfigureAwait(false);
                }
            }
            catch (OperationCanceledException) when (ct.IsCancellationRequested)
            {
                // Only cancellation of the caller's token stops the loop; an
                // OperationCanceledException from the 10-second startup timeout reaches the next
                // catch instead, and the loop retries.
                break;
            }
            catch (Exception ex) when (ex is IOException or TimeoutException or OperationCanceledException or JsonException or UnauthorizedAccessException)
            {
                // Discord can be absent or replace its IPC endpoint; never disturb the racing UI.
            }

            // The delay also follows a normal return (a close frame or an ERROR event), so
            // connections are attempted at most once every 30 seconds.
            try
            {
                await Task.Delay(TimeSpan.FromSeconds(30), ct).ConfigureAwait(false);
            }
            catch (OperationCanceledException) when (ct.IsCancellationRequested)
            {
                break;
            }
        }
    }

    public async Task RunConnectionAsync(Stream pipe, CancellationToken ct)
    {
        // The handshake, the READY wait and the activity write share one 10-second budget; the
        // read loop below uses only ct, so an idle connection can stay open without limit.
        using var startup = CancellationTokenSource.CreateLinkedTokenSource(ct);
        startup.CancelAfter(TimeSpan.FromSeconds(10));
        // Opcode 0 is the handshake frame.
        await DiscordPresenceProtocol.WriteAsync(pipe, 0, DiscordPresenceProtocol.Handshake(_options), startup.Token)
            .ConfigureAwait(false);
        await ReadUntilReadyAsync(pipe, startup.Token).ConfigureAwait(false);
        // Opcode 1 carries the SET_ACTIVITY command, sent only after READY.
        await DiscordPresenceProtocol.WriteAsync(
            pipe,
            1,
            DiscordPresenceProtocol.Activity(_options, Environment.ProcessId, _startedUnix),
            startup.Token).ConfigureAwait(false);

        while (!ct.IsCancellationRequested)
        {
            var (opcode, payload) = await DiscordPresenceProtocol.ReadAsync(pipe, ct).ConfigureAwait(false);
            // Opcode 3 is a ping, answered with opcode 4 echoing the same payload; opcodes other
            // than 1, 2 and 3 are ignored.
            if (opcode == 3)
            {
                // PONG must contain the exact application payload received. It carries no user data.
                await DiscordPresenceProtocol.WriteAsync(pipe, 4, payload, ct).ConfigureAwait(false);
            }
            else if (opcode == 2)
            {
                // Opcode 2 closes the connection; RunAsync disposes the pipe and retries after its
                // delay.
                return;
            }
            else if (opcode == 1)
            {
                // Malformed JSON throws JsonException, which RunAsync treats as a dropped
                // connection.
                using var doc = JsonDocument.Parse(payload);
                if (doc.RootElement.ValueKind != JsonValueKind.Object)
                {
                    throw new InvalidDataException("Invalid Discord message.");
                }

                // Dispatch events other than ERROR are ignored.
                if (doc.RootElement.TryGetProperty("evt", out var evt)
                    && evt.ValueKind == JsonValueKind.String && evt.GetString() == "ERROR")
                {
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Answers pings while waiting. The first frame that is not a ping must be an opcode 1 JSON
    /// object whose evt is READY; anything else throws, so the loop only repeats for pings.
    /// </summary>
    private static async Task ReadUntilReadyAsync(Stream pipe, CancellationToken ct)
    {
        while (true)
        {
            var (opcode, payload) = await DiscordPresenceProtocol.ReadAsync(pipe, ct).ConfigureAwait(false);
            if (opcode == 3)
            {
                await DiscordPresenceProtocol.WriteAsync(pipe, 4, payload, ct).ConfigureAwait(false);
                continue;
            }

            if (opcode != 1)
            {
                throw new IOException("Discord handshake rejected.");
            }

            using var doc = JsonDocument.Parse(payload);
            if (doc.RootElement.ValueKind != JsonValueKind.Object)
            {
                throw new InvalidDataException("Invalid Discord handshake.");
            }

            if (doc.RootElement.TryGetProperty("evt", out var evt)
                && evt.ValueKind == JsonValueKind.String && evt.GetString() == "READY")
            {
                return;
            }

            throw new IOException("Discord is not ready.");
        }
    }

    /// <summary>
    /// Tries the pipe indexes 0 to 9 in order, 200 ms each, so the whole scan fails after about 2
    /// seconds when no pipe answers.
    /// </summary>
    private static async Task<Stream> ConnectLocalAsync(CancellationToken ct)
    {
        for (var index = 0; index < 10; index++)
        {
            var pipe = new System.IO.Pipes.NamedPipeClientStream(
                ".",
                $"discord-ipc-{index}",
                System.IO.Pipes.PipeDirection.InOut,
                System.IO.Pipes.PipeOptions.Asynchronous);
            try
            {
                // The 200 ms overload throws TimeoutException when the pipe does not accept in
                // time.
                await pipe.ConnectAsync(200, ct).ConfigureAwait(false);
                return pipe;
            }
            catch (Exception ex) when (ex is IOException or TimeoutException or OperationCanceledException or UnauthorizedAccessException)
            {
                // Each failed pipe is disposed before the next index, and cancellation is rethrown
                // instead of moving on to the next index.
                await pipe.DisposeAsync().ConfigureAwait(false);
                ct.ThrowIfCancellationRequested();
                continue;
            }
        }

        // RunAsync swallows this IOException and waits 30 seconds before scanning again.
        throw new IOException("Discord desktop is not available.");
    }
}
