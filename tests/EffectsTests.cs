/*
 * Checks each Effects method on small solid bitmaps, comparing pixels against values worked out
 * from the formulas in Effects, and that inputs stay unchanged.
 */
using System.Drawing;
using Xunit;

namespace Talrerex.Tests
{
    public class EffectsTests
    {
        /// <summary>
        /// Clear paints every pixel, so any pixel read gives the same starting colour.
        /// </summary>
        private static Bitmap Filled(int Width, int Height, Color Fill)
        {
            Bitmap Result = new Bitmap(Width, Height);
            using (Graphics gfx = Graphics.FromImage(Result))
                gfx.Clear(Fill);
            return Result;
        }

        [Fact]
        public void GrayscaleGivesLuminanceGreyAndLeavesInput()
        {
            Bitmap Input = Filled(2, 2, Color.FromArgb(200, 100, 50));

            Color Grey = Effects.Grayscale(Input).GetPixel(1, 1);

            // 0.299 * 200 + 0.587 * 100 + 0.114 * 50 = 124.2
            Assert.Equal(Color.FromArgb(255, 124, 124, 124), Grey);
            // The input still holds its colour because Grayscale edits a copy.
            Assert.Equal(Color.FromArgb(200, 100, 50), Input.GetPixel(1, 1));
        }

        [Fact]
        public void SepiaTintsWarm()
        {
            Color Tinted = Effects.Sepia(Filled(2, 2, Color.FromArgb(40, 90, 220))).GetPixel(0, 0);

            // Grey is 89.87, so red, green and blue become 130, 110 and 70.
            Assert.True(Tinted.R >= Tinted.G && Tinted.G >= Tinted.B);
            Assert.True(Tinted.R > Tinted.B);
        }

        [Fact]
        public void SaturationScalesDistanceFromGrey()
        {
            // Grey level 0.299 * 150 + 0.587 * 100 + 0.114 * 100 = 114.95
            Bitmap Input = Filled(2, 2, Color.FromArgb(150, 100, 100));

            // Factor 2 gives 114.95 + 35.05 × 2 ≈ 185 and 114.95 − 14.95 × 2 ≈ 85; factor 0 rounds
            // the grey to 115.
            Assert.Equal(Color.FromArgb(185, 85, 85), Effects.Saturation(Input, 2.0F).GetPixel(0, 0));
            Assert.Equal(Color.FromArgb(115, 115, 115), Effects.Saturation(Input, 0F).GetPixel(0, 0));
        }

        [Fact]
        public void VignettesKeepCentreAndColourCorners()
        {
            // An odd size of 21 puts pixel 10's centre at 10.5, the exact middle, so Amount is 0
            // there; a corner gets Amount ≈ 0.907, taking blue 200 to about 19 and white-blended
            // red 100 to about 241.
            Bitmap Input = Filled(21, 21, Color.FromArgb(100, 150, 200));

            Bitmap Dark = Effects.Vignette(Input);
            Assert.Equal(Color.FromArgb(100, 150, 200), Dark.GetPixel(10, 10));
            Assert.True(Dark.GetPixel(0, 0).B < 25 && Dark.GetPixel(20, 20).B < 25);

            Bitmap Light = Effects.ColorVignette(Input, Color.White);
            Assert.Equal(Color.FromArgb(100, 150, 200), Light.GetPixel(10, 10));
            Assert.True(Light.GetPixel(0, 20).R > 230);
        }

        [Fact]
        public void RoundCornersPaintsOnlyOutsideTheRoundedRectangle()
        {
            Bitmap Input = Filled(40, 30, Color.Red);

            // With radius 10, pixel (0,0) lies 9.5 from its corner centre on both axes, 180.5 >
            // 100, so it is painted; (3,3) gives 84.5 and (0,15) gives 90.25, so both stay red.
            Bitmap Clear = Effects.RoundCorners(Input, 10, Color.Transparent);
            Assert.Equal(new Size(40, 30), Clear.Size);
            Assert.Equal(0, Clear.GetPixel(0, 0).A);
            Assert.Equal(0, Clear.GetPixel(39, 29).A);
            Assert.Equal(Color.Red.ToArgb(), Clear.GetPixel(3, 3).ToArgb());
            Assert.Equal(Color.Red.ToArgb(), Clear.GetPixel(0, 15).ToArgb());

            Bitmap White = Effects.RoundCorners(Input, 10, Color.White);
            Assert.Equal(Color.White.ToArgb(), White.GetPixel(39, 0).ToArgb());
        }

        [Fact]
        public void BorderFramesTheUnscaledImage()
        {
            Bitmap Input = Filled(10, 8, Color.Red);
            Input.SetPixel(9, 7, Color.Lime);

            // A margin of 3 on each side grows 10 × 8 to 16 × 14 and moves input (9,7) to (12,10).
            Bitmap Framed = Effects.Border(Input, 3, Color.Blue);

            Assert.Equal(new Size(16, 14), Framed.Size);
            Assert.Equal(Color.Blue.ToArgb(), Framed.GetPixel(0, 0).ToArgb());
            Assert.Equal(Color.Blue.ToArgb(), Framed.GetPixel(13, 11).ToArgb());
            Assert.Equal(Color.Red.ToArgb(), Framed.GetPixel(3, 3).ToArgb());
            Assert.Equal(Color.Lime.ToArgb(), Framed.GetPixel(12, 10).ToArgb());
        }

        [Fact]
        public void RotateTurnsClockwise()
        {
            Bitmap Input = Filled(4, 2, Color.Black);
            Input.SetPixel(0, 0, Color.Red);

            // Turning clockwise swaps the sides and carries the top-left corner to the top-right.
            Bitmap Quarter = Effects.Rotate(Input, 90);
            Assert.Equal(new Size(2, 4), Quarter.Size);
            Assert.Equal(Color.Red.ToArgb(), Quarter.GetPixel(1, 0).ToArgb());

            Assert.Equal(Color.Red.ToArgb(), Effects.Rotate(Input, 180).GetPixel(3, 1).ToArgb());
            Assert.Equal(Color.Red.ToArgb(), Effects.Rotate(Input, 270).GetPixel(0, 3).ToArgb());
        }
    }
}
