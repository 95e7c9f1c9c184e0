// Replaces the AForge.NET imaging library, which no registry here serves. It holds only the members
// that Talrerex's MainWindow calls, written from those callers: IntRange and four colour filters.
// Every Apply returns a new 32-bit ARGB bitmap of the same size, leaves its input untouched and
// keeps alpha.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace AForge
{
    /// <summary>
    /// A range of channel values, both ends included.
    /// </summary>
    public struct IntRange
    {
        public int Min;
        public int Max;

        public IntRange(int min, int max)
        {
            this.Min = min;
            this.Max = max;
        }
    }
}

namespace AForge.Imaging.Filters
{
    /// <summary>
    /// Maps every channel value through a table of 256 entries, in one pass over the pixel data.
    /// </summary>
    internal static class ChannelTables
    {
        public static byte[] Build(Func<int, int> Map)
        {
            byte[] Table = new byte[256];
            for (int i = 0; i < 256; i++)
                Table[i] = Clip(Map(i));
            return Table;
        }

        public static byte Clip(int Value)
        {
            return (byte)Math.Max(0, Math.Min(255, Value));
        }

        public static Bitmap Apply(Bitmap image, byte[] Red, byte[] Green, byte[] Blue)
        {
            return Edit(image, (Pixels, i) =>
            {
                Pixels[i] = Blue[Pixels[i]];
                Pixels[i + 1] = Green[Pixels[i + 1]];
                Pixels[i + 2] = Red[Pixels[i + 2]];
            });
        }

        /// <summary>
        /// Copies image to a new 32-bit ARGB bitmap and calls Change for each pixel's offset in its
        /// data, where blue, green, red and alpha follow one another.
        /// </summary>
        public static Bitmap Edit(Bitmap image, Action<byte[], int> Change)
        {
            Bitmap Result = new Bitmap(image.Width, image.Height, PixelFormat.Format32bppArgb);
            using (Graphics gfx = Graphics.FromImage(Result))
            {
                gfx.CompositingMode = CompositingMode.SourceCopy;
                gfx.DrawImage(image, 0, 0, image.Width, image.Height);
            }

            BitmapData Data = Result.LockBits(new Rectangle(0, 0, Result.Width, Result.Height), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
            byte[] Pixels = new byte[Data.Stride * Data.Height];
            Marshal.Copy(Data.Scan0, Pixels, 0, Pixels.Length);
            for (int i = 0; i < Pixels.Length; i += 4)
                Change(Pixels, i);
            Marshal.Copy(Pixels, 0, Data.Scan0, Pixels.Length);
            Result.UnlockBits(Data);
            return Result;
        }
    }

    /// <summary>
    /// Stretches each channel's input range linearly onto 0–255.
    /// </summary>
    public class LevelsLinear
    {
        public IntRange InRed { get; set; } = new IntRange(0, 255);
        public IntRange InGreen { get; set; } = new IntRange(0, 255);
        public IntRange InBlue { get; set; } = new IntRange(0, 255);

        public Bitmap Apply(Bitmap image)
        {
            return ChannelTables.Apply(image, Stretch(this.InRed), Stretch(this.InGreen), Stretch(this.InBlue));
        }

        private static byte[] Stretch(IntRange Range)
        {
            return ChannelTables.Build(Value =>
            {
                if (Value <= Range.Min)
                    return 0;
                if (Value >= Range.Max)
                    return 255;
                return (int)Math.Round((Value - Range.Min) * 255.0 / (Range.Max - Range.Min));
            });
        }
    }

    /// <summary>
    /// Moves each channel away from mid-grey for a positive factor and toward it for a negative
    /// one.
    /// </summary>
    public class ContrastCorrection
    {
        private int Factor;

        public ContrastCorrection(int factor)
        {
            this.Factor = factor;
        }

        public Bitmap Apply(Bitmap image)
        {
            byte[] Table = ChannelTables.Build(Value => 128 + (Value - 128) * (100 + this.Factor) / 100);
            return ChannelTables.Apply(image, Table, Table, Table);
        }
    }

    /// <summary>
    /// Adds the value to every channel.
    /// </summary>
    public class BrightnessCorrection
    {
        private int AdjustValue;

        public BrightnessCorrection(int adjustValue)
        {
            this.AdjustValue = adjustValue;
        }

        public Bitmap Apply(Bitmap image)
        {
            byte[] Table = ChannelTables.Build(Value => Value + this.AdjustValue);
            return ChannelTables.Apply(image, Table, Table, Table);
        }
    }

    /// <summary>
    /// Gives every pixel the same hue, keeping its saturation and lightness (HSL).
    /// </summary>
    public class HueModifier
    {
        private int Hue;

        public HueModifier(int hue)
        {
            this.Hue = hue;
        }

        public Bitmap Apply(Bitmap image)
        {
            double H = (((this.Hue % 360) + 360) % 360) / 360.0;
            return ChannelTables.Edit(image, (Pixels, i) =>
            {
                double B = Pixels[i] / 255.0, G = Pixels[i + 1] / 255.0, R = Pixels[i + 2] / 255.0;
                double Max = Math.Max(R, Math.Max(G, B)), Min = Math.Min(R, Math.Min(G, B));
                double L = (Max + Min) / 2;
                double S = Max == Min ? 0 : (Max - Min) / (1 - Math.Abs(2 * L - 1));

                // Back from hue, saturation and lightness to red, green and blue.
                double Q = L < 0.5 ? L * (1 + S) : L + S - L * S;
                double P = 2 * L - Q;
                Pixels[i + 2] = ChannelTables.Clip((int)Math.Round(255 * HueToChannel(P, Q, H + 1 / 3.0)));
                Pixels[i + 1] = ChannelTables.Clip((int)Math.Round(255 * HueToChannel(P, Q, H)));
                Pixels[i] = ChannelTables.Clip((int)Math.Round(255 * HueToChannel(P, Q, H - 1 / 3.0)));
            });
        }

        private static double HueToChannel(double P, double Q, double T)
        {
            if (T < 0) T += 1;
            if (T > 1) T -= 1;
            if (T < 1 / 6.0) return P + (Q - P) * 6 * T;
            if (T < 1 / 2.0) return Q;
            if (T < 2 / 3.0) return P + (Q - P) * (2 / 3.0 - T) * 6;
            return P;
        }
    }
}
