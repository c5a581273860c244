namespace FenmeNex.Server.Stub.Race;

/// <summary>
/// Team-radio clips the stand-in makes itself: a squelch click, a voice-like buzz cut into syllables, radio hiss
/// and a closing click, as 8 kHz mono 16-bit WAV. The same clip id always gives the same audio.
/// </summary>
public static class RadioSynth
{
    private const int Rate = 8000;

    public static byte[] Wav(string clipId, int durationMs)
    {
        var random = new Random(StableHash(clipId));
        var samples = new short[Math.Clamp(durationMs, 300, 10_000) * Rate / 1000];
        var pitch = 105 + random.NextDouble() * 60;
        var phase = 0d;
        var syllableEnd = 0;
        var syllableLength = 1;
        var voiced = false;
        for (var i = 0; i < samples.Length; i++)
        {
            if (i >= syllableEnd)
            {
                voiced = random.NextDouble() < 0.75;
                syllableLength = random.Next(Rate / 12, Rate / 4);
                syllableEnd = i + syllableLength;
            }
            var position = 1 - (syllableEnd - i) / (double)syllableLength;
            var envelope = voiced ? Math.Sin(Math.PI * position) : 0;
            phase += Math.Tau * pitch * (1 + 0.08 * Math.Sin(i / 900d)) / Rate;
            var voice = Math.Sin(phase) + 0.6 * Math.Sin(2 * phase) + 0.4 * Math.Sin(3 * phase + 0.5)
                + 0.25 * Math.Sin(7 * phase);
            var hiss = (random.NextDouble() * 2 - 1) * 0.08;
            var click = i < Rate / 40 || i > samples.Length - Rate / 40 ? (random.NextDouble() * 2 - 1) * 0.6 : 0;
            samples[i] = (short)(Math.Clamp(0.35 * envelope * voice + hiss + click, -1, 1) * short.MaxValue * 0.8);
        }
        using var stream = new MemoryStream(44 + samples.Length * 2);
        using var writer = new BinaryWriter(stream);
        writer.Write("RIFF"u8);
        writer.Write(36 + samples.Length * 2);
        writer.Write("WAVEfmt "u8);
        writer.Write(16);
        writer.Write((short)1);
        writer.Write((short)1);
        writer.Write(Rate);
        writer.Write(Rate * 2);
        writer.Write((short)2);
        writer.Write((short)16);
        writer.Write("data"u8);
        writer.Write(samples.Length * 2);
        foreach (var sample in samples) writer.Write(sample);
        writer.Flush();
        return stream.ToArray();
    }

    private static int StableHash(string value)
    {
        var hash = 2166136261u;
        foreach (var character in value) hash = (hash ^ character) * 16777619u;
        return unchecked((int)hash);
    }
}
