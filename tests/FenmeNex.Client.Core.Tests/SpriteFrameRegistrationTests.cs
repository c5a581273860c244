/*
 * Checks SpriteFrameRegistration.Register, which turns a width × height RGBA buffer into a square
 * frame of Size × Size pixels by scaling the opaque body in the central band and placing it at a
 * fixed spot, and which throws ArgumentException for input it cannot anchor.
 */
using FenmeNex.Client.Services.Experience;

namespace FenmeNex.Client.Core.Tests;

public sealed class SpriteFrameRegistrationTests
{
    private const int Side = 100;
    private static readonly byte[] Body = [200, 10, 20, 255];
    private static readonly byte[] Clear = [0, 0, 0, 0];

    [Fact]
    public void Register_ScalesTheOpaqueCentralBodyTo280PixelsAndCentresItsTop()
    {
        var pixels = new byte[Side * Side * 4];
        Fill(pixels, 40, 60, 10, 80, Body);           // body: 20 × 70 px, top at y = 10
        Fill(pixels, 5, 6, 0, Side, [1, 2, 3, 255]);  // arm outside the central band
        Fill(pixels, 40, 60, 90, 96, [9, 9, 9, 100]); // translucent shadow below

        // The opaque block alone sets the scale: 70 px tall becomes 280, a factor of 4, so the 20
        // px width becomes about 80 px centred on x = 160, and the body runs from about y = 20 to
        // y = 300, as the probes just inside and outside each edge check.
        var frame = SpriteFrameRegistration.Register(pixels, Side, Side);

        Assert.Equal(SpriteFrameRegistration.Size * SpriteFrameRegistration.Size * 4, frame.Length);
        Assert.Equal(Clear, Pixel(frame, 160, 14));
        Assert.Equal(Body, Pixel(frame, 160, 20));
        Assert.Equal(Body, Pixel(frame, 160, 300));
        Assert.Equal(Clear, Pixel(frame, 160, 306));
        Assert.Equal(Clear, Pixel(frame, 116, 150));
        Assert.Equal(Body, Pixel(frame, 122, 150));
        Assert.Equal(Body, Pixel(frame, 200, 150));
        Assert.Equal(Clear, Pixel(frame, 206, 150));
    }

    [Theory]
    [InlineData(0, 10, 0, false)]    // empty size
    [InlineData(10, 10, 399, false)] // buffer does not match the size
    [InlineData(10, 10, 400, true)]  // a body one row tall has no height to scale
    public void Register_RejectsFramesItCannotAnchor(int width, int height, int length, bool oneOpaquePixel)
    {
        var pixels = new byte[length];
        if (oneOpaquePixel)
        {
            // The +3 offset addresses the alpha byte of pixel (5, 5), making it the single opaque
            // pixel.
            pixels[(5 * width + 5) * 4 + 3] = 255;
        }

        Assert.Throws<ArgumentException>(() => SpriteFrameRegistration.Register(pixels, width, height));
    }

    private static void Fill(byte[] pixels, int x0, int x1, int y0, int y1, byte[] rgba)
    {
        for (var y = y0; y < y1; y++)
        {
            for (var x = x0; x < x1; x++)
            {
                // Pixels are row-major with 4 bytes each, over rows Side pixels wide.
                rgba.CopyTo(pixels, (y * Side + x) * 4);
            }
        }
    }

    private static byte[] Pixel(byte[] frame, int x, int y)
        => frame.AsSpan((y * SpriteFrameRegistration.Size + x) * 4, 4).ToArray();
}
