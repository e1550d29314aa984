/*
 * Checks ImageHelper's crop and shrink routines. Each test draws PNG pictures from flat colour
 * rectangles, runs a routine that writes a JPEG, and samples pixels of the result. Every test
 * instance gets its own temporary folder, created in the constructor and deleted with its contents
 * in Dispose, which xUnit calls after each test. Colour checks go through Near because JPEG
 * compression shifts pixel values.
 */
using System;
using System.Drawing;
using System.IO;
using mscfg;
using Xunit;

namespace altaTec.Tests
{
    public class ImageTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "imagetests-" + Guid.NewGuid().ToString("N"));

        public ImageTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        /// <summary>A picture of the background colour with the given rectangles painted on it, saved as PNG.</summary>
        private string Picture(string name, int width, int height, Color background, params object[] rectangles)
        {
            string path = Path.Combine(dir, name);
            using (var bitmap = new Bitmap(width, height))
            {
                using (var g = Graphics.FromImage(bitmap))
                {
                    g.Clear(background);
                    // The rectangles argument alternates Rectangle and Color, so the loop steps by
                    // two; later rectangles paint over earlier ones.
                    for (int i = 0; i < rectangles.Length; i += 2)
                    {
                        using (var brush = new SolidBrush((Color)rectangles[i + 1]))
                        {
                            g.FillRectangle(brush, (Rectangle)rectangles[i]);
                        }
                    }
                }
                bitmap.Save(path);
            }
            return path;
        }

        private static bool Near(Color c, int r, int g, int b)
        {
            // Each channel may differ from the target by at most 39, which absorbs JPEG error and
            // blending at colour edges.
            return Math.Abs(c.R - r) < 40 && Math.Abs(c.G - g) < 40 && Math.Abs(c.B - b) < 40;
        }

        private static void AssertColumnsOf(Bitmap result, int y, int r, int g, int b, params int[] xs)
        {
            foreach (int x in xs)
            {
                Assert.True(Near(result.GetPixel(x, y), r, g, b), "pixel " + x + "," + y + " is " + result.GetPixel(x, y));
            }
        }

        [Fact]
        public void CropFillsTheSizeFromTheCentre()
        {
            // wider than the target: red | blue (the centre square) | green
            string wide = Picture("wide.png", 1000, 500, Color.Red, new Rectangle(250, 0, 500, 500), Color.Blue, new Rectangle(750, 0, 250, 500), Color.Green);
            // Cutting 1000x500 to 200x200 keeps the centred 500x500 square (the blue band) scaled
            // down, so columns 1, 100 and 198 of the middle row must all be blue with no red or
            // green at the edges.
            ImageHelper.CutForCustom(wide, Path.Combine(dir, "wide.jpg"), 200, 200, 95);
            using (var result = new Bitmap(Path.Combine(dir, "wide.jpg")))
            {
                Assert.Equal(new Size(200, 200), result.Size);
                AssertColumnsOf(result, 100, 0, 0, 255, 1, 100, 198);
            }

            // narrower than the target: the 400x200 band in the middle of the height is kept
            string tall = Picture("tall.png", 400, 1000, Color.Red, new Rectangle(0, 400, 400, 200), Color.Blue, new Rectangle(0, 600, 400, 400), Color.Green);
            // 400x1000 to 300x150 keeps the full width and cuts a 400x200 band from the middle of
            // the height: (1000-200)/2 = 400, so rows 400 to 600, which is the blue stripe, at
            // every sampled edge and centre point.
            ImageHelper.CutForCustom(tall, Path.Combine(dir, "tall.jpg"), 300, 150, 95);
            using (var result = new Bitmap(Path.Combine(dir, "tall.jpg")))
            {
                Assert.Equal(new Size(300, 150), result.Size);
                foreach (int y in new[] { 1, 75, 148 })
                {
                    AssertColumnsOf(result, y, 0, 0, 255, 1, 150, 298);
                }
            }
        }

        [Fact]
        public void CropKeepsSmallPicturesAndScalesSameShape()
        {
            string small = Picture("small.png", 100, 50, Color.Red, new Rectangle(50, 0, 50, 50), Color.Blue);
            // A picture smaller than the target both ways keeps its 100x50 size without
            // enlargement, and its red left and blue right halves stay in place.
            ImageHelper.CutForCustom(small, Path.Combine(dir, "small.jpg"), 300, 150, 95);
            using (var result = new Bitmap(Path.Combine(dir, "small.jpg")))
            {
                Assert.Equal(new Size(100, 50), result.Size);
                AssertColumnsOf(result, 25, 255, 0, 0, 10);
                AssertColumnsOf(result, 25, 0, 0, 255, 90);
            }

            string same = Picture("same.png", 800, 600, Color.Red, new Rectangle(400, 0, 400, 600), Color.Blue);
            // The same 4:3 shape scales without cropping, so the red/blue boundary stays at the
            // middle column, 200 of 400.
            ImageHelper.CutForCustom(same, Path.Combine(dir, "same.jpg"), 400, 300, 95);
            using (var result = new Bitmap(Path.Combine(dir, "same.jpg")))
            {
                Assert.Equal(new Size(400, 300), result.Size);
                AssertColumnsOf(result, 150, 255, 0, 0, 1, 190);
                AssertColumnsOf(result, 150, 0, 0, 255, 210, 398);
            }
        }

        /// <summary>40x20: white left half, pure green (made transparent) right half.</summary>
        private string Mark()
        {
            return Picture("mark.png", 40, 20, Color.FromArgb(0, 255, 0), new Rectangle(0, 0, 20, 20), Color.White);
        }

        private static int BrightPixels(Bitmap image, Rectangle area)
        {
            int count = 0;
            for (int x = area.Left; x < area.Right; x++)
            {
                for (int y = area.Top; y < area.Bottom; y++)
                {
                    // Counts pixels with red above 128, which picks out white text or mark pixels
                    // on the black photos.
                    count += image.GetPixel(x, y).R > 128 ? 1 : 0;
                }
            }
            return count;
        }

        [Fact]
        public void ShrinkKeepsProportionAndAddsWatermarks()
        {
            string photo = Picture("photo.png", 1000, 500, Color.Black);
            string saved = Path.Combine(dir, "new/photo.jpg");
            // 1000x500 within 200x200 is halved both ways to 200x100. The new folder does not
            // exist yet, so the call has to create it before saving. 'ABC' is the text mark and
            // Mark() the image mark.
            ImageHelper.ZoomAuto(photo, saved, 200, 200, "ABC", Mark(), 95);
            using (var result = new Bitmap(saved))
            {
                Assert.Equal(new Size(200, 100), result.Size);
                // text at the top left, nothing bright elsewhere above the mark
                Assert.True(BrightPixels(result, new Rectangle(10, 10, 50, 20)) > 10);
                Assert.Equal(0, BrightPixels(result, new Rectangle(0, 0, 10, 80)) + BrightPixels(result, new Rectangle(70, 0, 130, 80)));
                // the mark in the bottom right corner, white at half opacity, its green part transparent
                AssertColumnsOf(result, 90, 0, 0, 0, 150, 190);
                AssertColumnsOf(result, 90, 128, 128, 128, 163, 177);
                AssertColumnsOf(result, 98, 128, 128, 128, 163, 177);
            }
        }

        [Fact]
        public void ShrinkFitsBothLimitsAndMarksPicturesThatFit()
        {
            string photo = Picture("photo.png", 1000, 500, Color.Black);
            // Limits of 500x100: the height limit wins, and a factor of 0.2 turns 1000x500 into
            // 200x100. Empty text and mark arguments add nothing.
            ImageHelper.ZoomAuto(photo, Path.Combine(dir, "flat.jpg"), 500, 100, "", "", 95);
            using (var result = new Bitmap(Path.Combine(dir, "flat.jpg")))
            {
                Assert.Equal(new Size(200, 100), result.Size);
            }
            string portrait = Picture("portrait.png", 400, 1000, Color.Black);
            // 400x1000 within 300x300 scales by 0.3 to 120x300; the missing mark file is skipped,
            // and the call completes.
            ImageHelper.ZoomAuto(portrait, Path.Combine(dir, "portrait.jpg"), 300, 300, "", Path.Combine(dir, "missing.png"), 95);
            using (var result = new Bitmap(Path.Combine(dir, "portrait.jpg")))
            {
                Assert.Equal(new Size(120, 300), result.Size);
            }

            string small = Picture("small.png", 150, 100, Color.Black);
            // A 150x100 picture already within the limits keeps its size but still gets the image
            // mark: grey at x 115 on row 90, black at 100 outside the mark and at 140 in its
            // transparent part.
            ImageHelper.ZoomAuto(small, Path.Combine(dir, "small.jpg"), 200, 200, "", Mark(), 95);
            using (var result = new Bitmap(Path.Combine(dir, "small.jpg")))
            {
                Assert.Equal(new Size(150, 100), result.Size);
                AssertColumnsOf(result, 90, 128, 128, 128, 115);
                AssertColumnsOf(result, 90, 0, 0, 0, 100, 140);
            }
        }
    }
}
