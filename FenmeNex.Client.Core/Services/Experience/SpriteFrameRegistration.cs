/*
 * Resamples a sprite frame into a fixed 320 by 320 image so that each body appears at the same
 * size and position. The opaque rows in the middle columns set the vertical span, and the first
 * few of those rows set the horizontal centre. The code then scales that span to 280 output rows,
 * places it from row 20, and centres it on column 160 using nearest-neighbour sampling. Input uses
 * four bytes per pixel, with the fourth byte read as alpha.
 */
namespace FenmeNex.Client.Services.Experience;

public static class SpriteFrameRegistration
{
    public const int Size = 320;

    public static byte[] Register(byte[] pixels, int width, int height)
    {
        // The checked product makes an oversized width or height throw instead of wrapping past
        // the length test.
        if (width <= 0 || height <= 0 || pixels.Length != checked(width * height * 4))
        {
            throw new ArgumentException("Invalid sprite frame.");
        }

        // Only columns from 30% to 70% of the width are scanned. For example, a width of 10 gives
        // columns 3 to 6, so opaque pixels near the side edges never move the anchor.
        var left = width * 3 / 10;
        var right = width * 7 / 10;
        var top = height;
        var bottom = -1;
        for (var y = 0; y < height; y++)
        {
            for (var x = left; x < right; x++)
            {
                if (pixels[(y * width + x) * 4 + 3] >= 192)
                {
                    top = Math.Min(top, y);
                    bottom = Math.Max(bottom, y);
                }
            }
        }
        // Throws when there are no opaque pixels, and also when they lie on a single row, because
        // the scale below divides by the span.
        if (bottom <= top)
        {
            throw new ArgumentException("Sprite has no opaque body anchor.");
        }

        long centreSum = 0, centreCount = 0;
        // Averages the band from the top row down to max(2, height/30) rows below it. For example,
        // a height of 600 gives 21 rows.
        for (var y = top; y <= Math.Min(bottom, top + Math.Max(2, height / 30)); y++)
        {
            for (var x = left; x < right; x++)
            {
                if (pixels[(y * width + x) * 4 + 3] >= 192)
                {
                    centreSum += x;
                    centreCount++;
                }
            }
        }
        var centreX = centreCount == 0 ? width / 2d : centreSum / (double)centreCount;
        // For example, a span of 140 rows gives a scale of 2. Output row 20 then reads source row
        // top, and output row 300 reads top+140.
        var scale = 280d / (bottom - top);
        var output = new byte[Size * Size * 4];
        for (var y = 0; y < Size; y++)
        {
            // Rows and columns that map outside the source are skipped, so they stay zero-filled.
            var sourceY = (int)Math.Round(top + (y - 20) / scale);
            if (sourceY < 0 || sourceY >= height)
            {
                continue;
            }

            for (var x = 0; x < Size; x++)
            {
                var sourceX = (int)Math.Round(centreX + (x - 160) / scale);
                if (sourceX < 0 || sourceX >= width)
                {
                    continue;
                }
                Buffer.BlockCopy(pixels, (sourceY * width + sourceX) * 4, output, (y * Size + x) * 4, 4);
            }
        }

        return output;
    }
}
