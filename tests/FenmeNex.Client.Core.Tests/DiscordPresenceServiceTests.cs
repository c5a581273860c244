/*
 * Plays the desktop client's end of the Discord IPC named pipe to check what
 * DiscordPresenceService sends and answers: the handshake, ping replies, the SET_ACTIVITY command
 * after READY, and the hang-up when Discord closes the connection or reports an error. WriteFrame
 * and ReadFrame build and parse the frames both sides use, a little-endian 32-bit opcode and a
 * little-endian 32-bit payload length followed by UTF-8 JSON. The second test hands the service a
 * pipe that is already connected, so it can use a random pipe name instead of the fixed one.
 */
using System.Buffers.Binary;
using System.IO.Pipes;
using System.Text;
using System.Text.Json;
using FenmeNex.Client.Core.Discord;

namespace FenmeNex.Client.Core.Tests;

/// The test plays the Discord desktop client at the other end of the IPC pipe.
public sealed class DiscordPresenceServiceTests
{
    /// <summary>
    /// The application id is checked in the handshake and the image key in the activity's assets.
    /// </summary>
    private static readonly DiscordPresenceOptions Options = new() { ApplicationId = "1234567890", LargeImageKey = "fenmenex_logo" };

    [Theory]
    [InlineData(2, "{}")]                          // CLOSE frame
    [InlineData(1, """{"evt":"ERROR","data":{}}""")] // ERROR event
    public async Task RunAsync_SetsActivityOnTheDiscordPipeAndHoldsItUntilDiscordEndsIt(int closeOpcode, string closePayload)
    {
        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(20));
        // On Unix .NET places pipe "discord-ipc-0" in the temp directory: use a private one.
        var directory = Directory.CreateTempSubdirectory("discord-peer-");
        // The previous value is kept so that the finally block can restore it and the change does
        // not leak into other tests.
        var previousTemp = Environment.GetEnvironmentVariable("TMPDIR");
        Environment.SetEnvironmentVariable("TMPDIR", directory.FullName);
        try
        {
            // The server allows one instance, so the service under test is the only client that
            // can connect.
            await using var discord = new NamedPipeServerStream(
                "discord-ipc-0", PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
            // The run starts before the server waits for its client and is awaited only at the
            // end, after the whole exchange.
            var run = new DiscordPresenceService(Options).RunAsync(timeout.Token);
            await discord.WaitForConnectionAsync(timeout.Token);

            // Opcode 0 is the handshake, which must carry protocol version 1 and the configured
            // client id.
            var (opcode, handshake) = await ReadFrame(discord, timeout.Token);
            Assert.Equal(0, opcode);
            Assert.Equal(1, handshake.GetProperty("v").GetInt32());
            Assert.Equal("1234567890", handshake.GetProperty("client_id").GetString());

            // A ping sent before READY must already be answered.
            await AssertPingAnswered(discord, """{"n":1}""", timeout.Token);
            await WriteFrame(discord, 1, """{"cmd":"DISPATCH","evt":"READY","data":{"v":1}}""", timeout.Token);

            (opcode, var command) = await ReadFrame(discord, timeout.Token);
            Assert.Equal(1, opcode);
            Assert.Equal("SET_ACTIVITY", command.GetProperty("cmd").GetString());
            // Each command must carry a non-empty nonce.
            Assert.False(string.IsNullOrEmpty(command.GetProperty("nonce").GetString()));
            var args = command.GetProperty("args");
            Assert.Equal(Environment.ProcessId, args.GetProperty("pid").GetInt32());
            var activity = args.GetProperty("activity");
            Assert.Equal("fenmenex_logo", activity.GetProperty("assets").GetProperty("large_image").GetString());
            var started = activity.GetProperty("timestamps").GetProperty("start").GetInt64();
            // The activity's start timestamp is in Unix seconds and must lie within the last
            // minute.
            Assert.InRange(DateTimeOffset.UtcNow.ToUnixTimeSeconds() - started, 0, 60);

            // After Discord's reply to SET_ACTIVITY the service must keep the connection open,
            // which the second answered ping shows.
            await WriteFrame(discord, 1, """{"cmd":"SET_ACTIVITY","evt":null,"data":{}}""", timeout.Token);
            await AssertPingAnswered(discord, """{"n":2}""", timeout.Token);

            await WriteFrame(discord, closeOpcode, closePayload, timeout.Token);
            // Reading zero bytes means end of stream: the service closed its end after the close
            // frame or the error event.
            Assert.Equal(0, await discord.ReadAsync(new byte[1], timeout.Token)); // the service hung up

            // Cancelling lets RunAsync finish, so it can be awaited before TMPDIR is restored and
            // the directory removed.
            timeout.Cancel();
            await run;
        }
        finally
        {
            Environment.SetEnvironmentVariable("TMPDIR", previousTemp);
            // Deleted only after TMPDIR is restored and the server pipe has been disposed by the
            // using block.
            directory.Delete(recursive: true);
        }
    }

    [Fact]
    public async Task RunConnectionAsync_SendsNoActivityWhenDiscordIsNotReady()
    {
        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(20));
        // A random name keeps this pipe from colliding with the fixed name used by the other test.
        var name = "fenmenex-test-" + Guid.NewGuid().ToString("N")[..8];
        await using var discord = new NamedPipeServerStream(
            name, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
        var client = new NamedPipeClientStream(".", name, PipeDirection.InOut, PipeOptions.Asynchronous);
        // Both ends connect at the same time because each waits for the other.
        await Task.WhenAll(discord.WaitForConnectionAsync(timeout.Token), client.ConnectAsync(timeout.Token));

        var run = new DiscordPresenceService(Options).RunConnectionAsync(client, timeout.Token);
        Assert.Equal(0, (await ReadFrame(discord, timeout.Token)).Opcode);
        // An ERROR event arrives where READY is expected, with no activity yet sent.
        await WriteFrame(discord, 1, """{"cmd":"DISPATCH","evt":"ERROR","data":{"code":4000}}""", timeout.Token);

        // The failure comes out of RunConnectionAsync as an IOException.
        await Assert.ThrowsAsync<IOException>(() => run);
        await client.DisposeAsync();
        // After the client is disposed the server reads end of stream at once, so nothing, no
        // activity included, followed the handshake.
        Assert.Equal(0, await discord.ReadAsync(new byte[1], timeout.Token));
    }

    private static async Task AssertPingAnswered(Stream discord, string payload, CancellationToken ct)
    {
        // Opcode 3 is a ping and opcode 4 its reply, whose JSON must match the ping's payload
        // exactly, compared as raw text.
        await WriteFrame(discord, 3, payload, ct);
        var (opcode, pong) = await ReadFrame(discord, ct);
        Assert.Equal(4, opcode);
        Assert.Equal(payload, pong.GetRawText());
    }

    private static async Task WriteFrame(Stream stream, int opcode, string json, CancellationToken ct)
    {
        var payload = Encoding.UTF8.GetBytes(json);
        var frame = new byte[8 + payload.Length];
        BinaryPrimitives.WriteInt32LittleEndian(frame, opcode);
        BinaryPrimitives.WriteInt32LittleEndian(frame.AsSpan(4), payload.Length);
        payload.CopyTo(frame, 8);
        await stream.WriteAsync(frame, ct);
    }

    private static async Task<(int Opcode, JsonElement Payload)> ReadFrame(Stream stream, CancellationToken ct)
    {
        var header = new byte[8];
        await stream.ReadExactlyAsync(header, ct);
        // Bytes 4 to 7 of the header size the payload; ReadExactlyAsync throws if the stream ends
        // before that many bytes arrive.
        var payload = new byte[BinaryPrimitives.ReadInt32LittleEndian(header.AsSpan(4))];
        await stream.ReadExactlyAsync(payload, ct);
        // Clone makes the returned element independent of the parsed document.
        return (BinaryPrimitives.ReadInt32LittleEndian(header), JsonDocument.Parse(payload).RootElement.Clone());
    }
}
