/*
 * Draws a captcha. RefreshCode picks four characters from Chars into CheckCode, stores a new seed
 * and asks for a redraw. OnRender rebuilds all noise lines, colours and tilts from that seed, so
 * repeated renders of one code draw the same picture.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Media;

namespace K8S.Controls
{
    /// <summary>
    /// 验证码：画出随机的 4 位码，CheckCode 是用户要输入的码。
    /// </summary>
    public class IdentifyControl : FrameworkElement
    {
        /// <summary>
        /// 31 characters, leaving out the digits 0 and 1 and the letters I, L and O.
        /// </summary>
        private const string Chars = "23456789ABCDEFGHJKMNPQRSTUVWXYZ";
        private static readonly Random random = new Random();

        // Seeds the noise and colours of OnRender, so a redraw keeps the same picture.
        private int seed;

        public string CheckCode { get; private set; }

        public IdentifyControl()
        {
            RefreshCode();
        }

        public void RefreshCode()
        {
            char[] code = new char[4];
            for (int i = 0; i < code.Length; i++)
            {
                code[i] = Chars[random.Next(Chars.Length)];
            }
            CheckCode = new string(code);
            seed = random.Next();
            InvalidateVisual();
        }

        protected override void OnRender(DrawingContext dc)
        {
            // A new Random built from the stored seed yields the same sequence on every render
            // until RefreshCode changes the seed.
            Random r = new Random(seed);
            double w = ActualWidth, h = ActualHeight;
            dc.DrawRectangle(new SolidColorBrush(Color.FromRgb(0xF0, 0xF0, 0xF0)), null, new Rect(0, 0, w, h));
            for (int i = 0; i < 4; i++)
            {
                dc.DrawLine(new Pen(RandomBrush(r), 1), new Point(r.NextDouble() * w, r.NextDouble() * h),
                    new Point(r.NextDouble() * w, r.NextDouble() * h));
            }
            Typeface face = new Typeface(new FontFamily("Arial"), FontStyles.Italic, FontWeights.Bold, FontStretches.Normal);
            double pixelsPerDip = VisualTreeHelper.GetDpi(this).PixelsPerDip;
            // Each character gets an equal slot at 70% of the height; in a 100-wide control, each
            // of the four characters is centred in a 25-wide slot.
            double step = w / CheckCode.Length;
            for (int i = 0; i < CheckCode.Length; i++)
            {
                FormattedText text = new FormattedText(CheckCode[i].ToString(), CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                    face, h * 0.7, RandomBrush(r), pixelsPerDip);
                Point origin = new Point(i * step + (step - text.Width) / 2, (h - text.Height) / 2);
                // Next's upper bound is exclusive, so each character tilts between -20 and 20
                // degrees about its own centre.
                dc.PushTransform(new RotateTransform(r.Next(-20, 21), origin.X + text.Width / 2, origin.Y + text.Height / 2));
                dc.DrawText(text, origin);
                dc.Pop();
            }
        }

        private static Brush RandomBrush(Random r)
        {
            // Each channel stays below 160, which keeps the lines and text darker than the light
            // grey background.
            return new SolidColorBrush(Color.FromRgb((byte)r.Next(160), (byte)r.Next(160), (byte)r.Next(160)));
        }
    }
}
