using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace Talrerex
{
    /// <summary>
    /// The image effects behind the filters, borders and rotation. Every member returns a new
    /// 32-bit ARGB bitmap and leaves its input untouched, since the input may be OriginalBitmap.
    /// </summary>
    public static class Effects
    {
        public static Bitmap Grayscale(Bitmap bmp)
        {
            return EditPixels(bmp, (Pixels, i, x, y) =>
            {
                byte Grey = Clip(Luminance(Pixels, i));
                Pixels[i] = Pixels[i + 1] = Pixels[i + 2] = Grey;
            });
        }

        /// <summary>
        /// The grey level tinted warm, so that red ≥ green ≥ blue.
        /// </summary>
        public static Bitmap Sepia(Bitmap bmp)
        {
            return EditPixels(bmp, (Pixels, i, x, y) =>
            {
                double Grey = Luminance(Pixels, i);
                Pixels[i + 2] = Clip(Grey + 40);
                Pixels[i + 1] = Clip(Grey + 20);
                Pixels[i] = Clip(Grey - 20);
            });
        }

        /// <summary>
        /// Scales each pixel's distance from its grey level by factor: 0 gives grey, 1 leaves it.
        /// </summary>
        public static Bitmap Saturation(Bitmap bmp, float factor)
        {
            return EditPixels(bmp, (Pixels, i, x, y) =>
            {
                double Grey = Luminance(Pixels, i);
                for (int c = i; c < i + 3; c++)
                    Pixels[c] = Clip(Grey + (Pixels[c] - Grey) * factor);
            });
        }

        public static Bitmap Vignette(Bitmap bmp)
        {
            return ColorVignette(bmp, Color.Black);
        }

        /// <summary>
        /// Blends toward color by the square of the distance from the centre, measured so that
        /// the corners are at 1: the centre stays as it is and the corners take the colour.
        /// </summary>
        public static Bitmap ColorVignette(Bitmap bmp, Color color)
        {
            double HalfWidth = bmp.Width / 2.0, HalfHeight = bmp.Height / 2.0;
            byte[] Target = { color.B, color.G, color.R };
            return EditPixels(bmp, (Pixels, i, x, y) =>
            {
                double dx = (x + 0.5 - HalfWidth) / HalfWidth, dy = (y + 0.5 - HalfHeight) / HalfHeight;
                double Amount = (dx * dx + dy * dy) / 2;
                for (int c = 0; c < 3; c++)
                    Pixels[i + c] = Clip(Pixels[i + c] + (Target[c] - Pixels[i + c]) * Amount);
            });
        }

        /// <summary>
        /// Paints every pixel outside a rounded rectangle of the given corner radius with color.
        /// </summary>
        public static Bitmap RoundCorners(Bitmap bmp, int radius, Color color)
        {
            int Width = bmp.Width, Height = bmp.Height;
            return EditPixels(bmp, (Pixels, i, x, y) =>
            {
                // The centre of the nearest corner's circle. Pixels away from the corners are
                // their own centre, so they stay.
                double cx = Math.Min(Math.Max(x + 0.5, radius), Width - radius);
                double cy = Math.Min(Math.Max(y + 0.5, radius), Height - radius);
                double dx = x + 0.5 - cx, dy = y + 0.5 - cy;
                if (dx * dx + dy * dy > radius * radius)
                {
                    Pixels[i] = color.B;
                    Pixels[i + 1] = color.G;
                    Pixels[i + 2] = color.R;
                    Pixels[i + 3] = color.A;
                }
            });
        }

        /// <summary>
        /// A frame of width pixels on every side around the unscaled image.
        /// </summary>
        public static Bitmap Border(Bitmap bmp, int width, Color color)
        {
            return Copy(bmp, width, color);
        }

        /// <summary>
        /// Turns the image clockwise by 90, 180 or 270 degrees. Any other angle leaves it as it is.
        /// </summary>
        public static Bitmap Rotate(Bitmap bmp, int degrees)
        {
            Bitmap Result = Copy(bmp, 0, Color.Transparent);
            if (degrees == 90)
                Result.RotateFlip(RotateFlipType.Rotate90FlipNone);
            else if (degrees == 180)
                Result.RotateFlip(RotateFlipType.Rotate180FlipNone);
            else if (degrees == 270)
                Result.RotateFlip(RotateFlipType.Rotate270FlipNone);
            return Result;
        }

        /// <summary>
        /// A 32-bit ARGB copy of bmp, drawn unscaled inside a margin filled with color.
        /// </summary>
        private static Bitmap Copy(Bitmap bmp, int margin, Color color)
        {
            Bitmap Result = new Bitmap(bmp.Width + 2 * margin, bmp.Height + 2 * margin, PixelFormat.Format32bppArgb);
            using (Graphics gfx = Graphics.FromImage(Result))
            {
                gfx.Clear(color);
                gfx.DrawImage(bmp, margin, margin, bmp.Width, bmp.Height);
            }
            return Result;
        }

        /// <summary>
        /// Copies bmp and calls Change once a pixel with its offset in the pixel data, where
        /// blue, green, red and alpha follow one another, and its position.
        /// </summary>
        private static Bitmap EditPixels(Bitmap bmp, Action<byte[], int, int, int> Change)
        {
            Bitmap Result = Copy(bmp, 0, Color.Transparent);
            BitmapData Data = Result.LockBits(new Rectangle(0, 0, Result.Width, Result.Height), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
            byte[] Pixels = new byte[Data.Stride * Data.Height];
            Marshal.Copy(Data.Scan0, Pixels, 0, Pixels.Length);
            for (int y = 0; y < Data.Height; y++)
                for (int x = 0; x < Data.Width; x++)
                    Change(Pixels, y * Data.Stride + x * 4, x, y);
            Marshal.Copy(Pixels, 0, Data.Scan0, Pixels.Length);
            Result.UnlockBits(Data);
            return Result;
        }

        private static double Luminance(byte[] Pixels, int i)
        {
            return 0.299 * Pixels[i + 2] + 0.587 * Pixels[i + 1] + 0.114 * Pixels[i];
        }

        private static byte Clip(double Value)
        {
            return (byte)Math.Max(0, Math.Min(255, Math.Round(Value)));
        }
    }
}
