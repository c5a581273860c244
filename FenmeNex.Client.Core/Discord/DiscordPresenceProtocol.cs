/*
 * Builds the JSON handshake and SET_ACTIVITY payloads for Discord's local IPC, and frames them on
 * a stream. Each frame is an 8-byte header (opcode, then payload length, both little-endian 32-bit
 * integers) followed by the payload bytes. The same size cap applies when writing and when
 * reading, so neither side allocates or sends more than 64 KiB of payload per frame.
 */
using System.Buffers.Binary;
using System.Text.Json;

namespace FenmeNex.Client.Core.Discord;

public static class DiscordPresenceProtocol
{
    /// <summary>
    /// 65,536 bytes, checked against the payload only; the 8-byte header comes on top.
    /// </summary>
    public const int MaximumPayloadBytes = 64 * 1024;

    /// <summary>
    /// Version 1 handshake; client_id is sent as the ID text, not as a number.
    /// </summary>
    public static byte[] Handshake(DiscordPresenceOptions options)
        => JsonSerializer.SerializeToUtf8Bytes(new { v = 1, client_id = options.ApplicationId });

    /// <summary>
    /// startedUnix is in epoch seconds, and each call makes a fresh nonce of 32 hex digits from a
    /// new GUID.
    /// </summary>
    public static byte[] Activity(DiscordPresenceOptions options, int processId, long startedUnix)
        => JsonSerializer.SerializeToUtf8Bytes(new
        {
            cmd = "SET_ACTIVITY",
            args = new
            {
                pid = processId,
                activity = new
                {
                    type = 0,
                    details = "La course. À ton rythme.",
                    state = "Modules FenmeNex",
                    timestamps = new { start = startedUnix },
                    assets = new { large_image = options.LargeImageKey, large_text = "FenmeNex" },
                    // Discord masque les boutons hébergés par l'utilisateur courant.
                    buttons = new[] { new { label = "Ouvrir Melralix", url = "https://racing-hub.example/" } },
                },
            },
            nonce = Guid.NewGuid().ToString("N"),
        });

    public static async Task WriteAsync(Stream stream, int opcode, byte[] payload, CancellationToken ct)
    {
        // Oversized payloads are rejected before the frame buffer is allocated.
        if (payload.Length > MaximumPayloadBytes)
        {
            throw new InvalidDataException("Discord frame too large.");
        }

        // Un seul tampon complet garantit l'atomicité des messages sur des transports partiels.
        var frame = new byte[8 + payload.Length];
        // Example: opcode 1 with a 10-byte payload gives the header 01 00 00 00 0A 00 00 00.
        BinaryPrimitives.WriteInt32LittleEndian(frame.AsSpan(0, 4), opcode);
        BinaryPrimitives.WriteInt32LittleEndian(frame.AsSpan(4, 4), payload.Length);
        payload.CopyTo(frame, 8);
        await stream.WriteAsync(frame, ct).ConfigureAwait(false);
    }

    public static async Task<(int Opcode, byte[] Payload)> ReadAsync(Stream stream, CancellationToken ct)
    {
        var header = new byte[8];
        // ReadExactlyAsync throws EndOfStreamException, an IOException, if the stream ends before
        // all 8 bytes arrive.
        await stream.ReadExactlyAsync(header, ct).ConfigureAwait(false);
        var opcode = BinaryPrimitives.ReadInt32LittleEndian(header.AsSpan(0, 4));
        var length = BinaryPrimitives.ReadInt32LittleEndian(header.AsSpan(4, 4));
        // A corrupt or hostile length is rejected before it can size the payload buffer; zero is
        // allowed and yields an empty payload.
        if (length < 0 || length > MaximumPayloadBytes)
        {
            throw new InvalidDataException("Invalid Discord frame size.");
        }

        var payload = new byte[length];
        await stream.ReadExactlyAsync(payload, ct).ConfigureAwait(false);
        return (opcode, payload);
    }
}
