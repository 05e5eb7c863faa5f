// Stand-in for the K-line chart control of the K8S.Gram library (namespace CStock), written from
// StockPage's calls. It keeps the date/open/high/low/close series it is given and paints them on
// itself: candles (OHLC bars when IsAmerica, a close line after LoadWfc("fs")), axes, grid, price
// line and a cross cursor, in the colours and switches set. LeftBar is the first bar shown (0:
// follow the newest); the user cannot scroll. SetTechs only keeps the list: no indicators are
// drawn. ShowDrawBoard draws nothing. DrawPanel is only kept. SaveImage writes a PNG of the chart
// to a file the user picks.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Globalization;
using System.Windows.Forms;

namespace CStock
{
    public enum Interval { M1, M5, M15, M30, H1, H4, D1, W1 }

    public class Bian
    {
        public List<double> value = new List<double>();
    }

    public class Graph
    {
        private readonly Dictionary<string, Bian> data = new Dictionary<string, Bian>();
        internal string Mode;
        internal Action Changed;

        public int LeftBar { get; set; }

        public void LoadWfc(string mode)
        {
            Mode = mode;
            Changed();
        }

        public Bian GetBian(string name)
        {
            Bian b;
            if (!data.TryGetValue(name, out b))
            {
                b = new Bian();
                data[name] = b;
            }
            return b;
        }

        internal void Clear()
        {
            data.Clear();
            LeftBar = 0;
        }
    }

    public class TStock : UserControl
    {
        private const int BarWidth = 8, AxisWidth = 70, AxisHeight = 20;
        private readonly Graph[] gs = { new Graph() };
        private Color gridLineColor = Color.FromArgb(46, 46, 46), xisColor = Color.Silver, cursorColor = Color.White,
            posColor = Color.Red, nagColor = Color.Lime, tickColor = Color.Gray, priceLineColor = Color.Red;
        private bool showCursor = true, showGridLines, showPriceLine = true, isPosEmpty, isNagEmpty, isAmerica;
        private int decimalPoint = 2;
        private Interval interval;
        private Point mouse = new Point(-1, -1);
        private List<string> techs = new List<string>();

        public TStock()
        {
            DoubleBuffered = true;
            BackColor = Color.Black;
            Font = new Font("Microsoft YaHei", 9F);
            gs[0].Changed = Invalidate;
        }

        public PictureBox DrawPanel { get; set; }
        public Graph[] GS { get { return gs; } }
        public bool ShowDrawBoard { get; set; }
        public int DecimalPoint { get { return decimalPoint; } set { Set(ref decimalPoint, Math.Max(0, value)); } }
        public Color GridLineColor { get { return gridLineColor; } set { Set(ref gridLineColor, value); } }
        public Color XisColor { get { return xisColor; } set { Set(ref xisColor, value); } }
        public Color CursorColor { get { return cursorColor; } set { Set(ref cursorColor, value); } }
        public Color PosColor { get { return posColor; } set { Set(ref posColor, value); } }
        public Color NagColor { get { return nagColor; } set { Set(ref nagColor, value); } }
        public Color TickColor { get { return tickColor; } set { Set(ref tickColor, value); } }
        public Color PriceLineColor { get { return priceLineColor; } set { Set(ref priceLineColor, value); } }
        public bool ShowCursor { get { return showCursor; } set { Set(ref showCursor, value); } }
        public bool ShowGridLines { get { return showGridLines; } set { Set(ref showGridLines, value); } }
        public bool ShowPriceLine { get { return showPriceLine; } set { Set(ref showPriceLine, value); } }
        public bool IsPosEmpty { get { return isPosEmpty; } set { Set(ref isPosEmpty, value); } }
        public bool IsNagEmpty { get { return isNagEmpty; } set { Set(ref isNagEmpty, value); } }
        public bool IsAmerica { get { return isAmerica; } set { Set(ref isAmerica, value); } }

        public Interval Interval
        {
            get { return interval; }
            set
            {
                gs[0].Mode = null;
                Set(ref interval, value);
            }
        }

        public void SetTechs(List<string> techs)
        {
            this.techs = techs;
        }

        public void K_cleardataAll()
        {
            gs[0].Clear();
            Invalidate();
        }

        public void AddAll(string field, double[] data, int len, bool redraw)
        {
            List<double> list = gs[0].GetBian(field).value;
            list.Clear();
            for (int i = 0; i < len && i < data.Length; i++)
            {
                list.Add(data[i]);
            }
            if (redraw)
            {
                Invalidate();
            }
        }

        public void AddOne(string field, double v, bool append, bool redraw)
        {
            List<double> list = gs[0].GetBian(field).value;
            if (append || list.Count == 0)
            {
                list.Add(v);
            }
            else
            {
                list[list.Count - 1] = v;
            }
            if (redraw)
            {
                Invalidate();
            }
        }

        public int getdatalen()
        {
            return gs[0].GetBian("date").value.Count;
        }

        public void SetLeftBar()
        {
            gs[0].LeftBar = Math.Max(0, getdatalen() - VisibleBars);
            Invalidate();
        }

        public void SaveImage()
        {
            using (SaveFileDialog dialog = new SaveFileDialog { Filter = "PNG|*.png", FileName = DateTime.Now.ToString("yyyyMMddHHmmss") + ".png" })
            {
                if (dialog.ShowDialog() != DialogResult.OK)
                {
                    return;
                }
                using (Bitmap bmp = new Bitmap(Math.Max(1, ClientSize.Width), Math.Max(1, ClientSize.Height)))
                {
                    using (Graphics g = Graphics.FromImage(bmp))
                    {
                        Render(g);
                    }
                    bmp.Save(dialog.FileName, ImageFormat.Png);
                }
            }
        }

        private int VisibleBars
        {
            get { return Math.Max(1, (ClientSize.Width - AxisWidth) / BarWidth); }
        }

        private void Set<T>(ref T field, T value)
        {
            field = value;
            Invalidate();
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            if (gs[0].LeftBar > 0)
            {
                SetLeftBar();
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            mouse = e.Location;
            if (showCursor)
            {
                Invalidate();
            }
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            mouse = new Point(-1, -1);
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Render(e.Graphics);
        }

        private string Price(double v)
        {
            return v.ToString("F" + decimalPoint);
        }

        private string Time(double d)
        {
            DateTime t;
            if (!DateTime.TryParseExact(((long)d).ToString(CultureInfo.InvariantCulture), "yyyyMMddHHmmss",
                    CultureInfo.InvariantCulture, DateTimeStyles.None, out t))
            {
                return "";
            }
            return t.ToString(interval >= Interval.D1 ? "yyyy-MM-dd" : "MM-dd HH:mm");
        }

        private void Render(Graphics g)
        {
            g.Clear(BackColor);
            Rectangle area = new Rectangle(0, 0, Math.Max(1, ClientSize.Width - AxisWidth), Math.Max(1, ClientSize.Height - AxisHeight));
            Graph gr = gs[0];
            List<double> date = gr.GetBian("date").value, open = gr.GetBian("open").value, high = gr.GetBian("high").value,
                low = gr.GetBian("low").value, close = gr.GetBian("close").value;
            int n = Math.Min(Math.Min(date.Count, open.Count), Math.Min(high.Count, Math.Min(low.Count, close.Count)));
            int vis = VisibleBars;
            int first = Math.Max(0, Math.Min(gr.LeftBar > 0 ? gr.LeftBar : n - vis, n - vis));
            int last = Math.Min(n, first + vis);
            using (Pen axis = new Pen(xisColor))
            {
                g.DrawLine(axis, area.Right, 0, area.Right, area.Bottom);
                g.DrawLine(axis, 0, area.Bottom, area.Right, area.Bottom);
            }
            if (last <= first)
            {
                return;
            }

            double max = double.MinValue, min = double.MaxValue;
            for (int i = first; i < last; i++)
            {
                max = Math.Max(max, high[i]);
                min = Math.Min(min, low[i]);
            }
            double pad = max > min ? (max - min) * 0.05 : Math.Max(Math.Abs(max) * 0.01, 1e-6);
            max += pad;
            min -= pad;
            Func<double, float> y = v => (float)(area.Bottom - (v - min) / (max - min) * area.Height);
            Func<int, float> x = i => area.Left + (i - first) * BarWidth + BarWidth / 2;
            float half = Font.Height / 2f;

            using (Pen grid = new Pen(gridLineColor), tick = new Pen(tickColor))
            using (Brush text = new SolidBrush(xisColor))
            {
                for (int k = 0; k <= 4; k++)
                {
                    double v = min + (max - min) * k / 4;
                    float py = y(v);
                    if (showGridLines)
                    {
                        g.DrawLine(grid, 0, py, area.Right, py);
                    }
                    g.DrawLine(tick, area.Right, py, area.Right + 4, py);
                    g.DrawString(Price(v), Font, text, area.Right + 6, Math.Max(0, Math.Min(py - half, area.Bottom - 2 * half)));
                }
                for (int i = first; i < last; i += 12)
                {
                    float px = x(i);
                    if (showGridLines)
                    {
                        g.DrawLine(grid, px, 0, px, area.Bottom);
                    }
                    g.DrawLine(tick, px, area.Bottom, px, area.Bottom + 4);
                    g.DrawString(Time(date[i]), Font, text, px, area.Bottom + 3);
                }
            }

            if (gr.Mode == "fs")
            {
                PointF[] line = new PointF[last - first];
                for (int i = first; i < last; i++)
                {
                    line[i - first] = new PointF(x(i), y(close[i]));
                }
                if (line.Length > 1)
                {
                    using (Pen pen = new Pen(cursorColor))
                    {
                        g.DrawLines(pen, line);
                    }
                }
            }
            else
            {
                using (Pen pos = new Pen(posColor), nag = new Pen(nagColor))
                using (Brush back = new SolidBrush(BackColor), posFill = new SolidBrush(posColor), nagFill = new SolidBrush(nagColor))
                {
                    for (int i = first; i < last; i++)
                    {
                        bool up = close[i] >= open[i];
                        Pen pen = up ? pos : nag;
                        float px = x(i), yo = y(open[i]), yc = y(close[i]);
                        g.DrawLine(pen, px, y(high[i]), px, y(low[i]));
                        if (isAmerica)
                        {
                            g.DrawLine(pen, px - 3, yo, px, yo);
                            g.DrawLine(pen, px, yc, px + 3, yc);
                            continue;
                        }
                        RectangleF body = new RectangleF(px - 2, Math.Min(yo, yc), 4, Math.Max(1, Math.Abs(yo - yc)));
                        g.FillRectangle((up ? isPosEmpty : isNagEmpty) ? back : up ? posFill : nagFill, body);
                        g.DrawRectangle(pen, body.X, body.Y, body.Width, body.Height);
                    }
                }
            }

            if (showPriceLine)
            {
                float py = y(close[n - 1]);
                using (Pen pen = new Pen(priceLineColor) { DashStyle = DashStyle.Dash })
                using (Brush fill = new SolidBrush(priceLineColor), text = new SolidBrush(BackColor))
                {
                    g.DrawLine(pen, 0, py, area.Right, py);
                    g.FillRectangle(fill, area.Right + 1, py - half, AxisWidth - 1, 2 * half);
                    g.DrawString(Price(close[n - 1]), Font, text, area.Right + 6, py - half);
                }
            }

            bool cursor = showCursor && area.Contains(mouse);
            int at = cursor ? Math.Min(last - 1, first + (mouse.X - area.Left) / BarWidth) : n - 1;
            using (Brush text = new SolidBrush(xisColor))
            {
                g.DrawString(Time(date[at]) + "  开:" + Price(open[at]) + "  高:" + Price(high[at]) + "  低:" + Price(low[at])
                    + "  收:" + Price(close[at]), Font, text, 4, 2);
            }
            if (cursor)
            {
                double v = min + (area.Bottom - mouse.Y) * (max - min) / area.Height;
                using (Pen pen = new Pen(cursorColor))
                using (Brush fill = new SolidBrush(cursorColor), text = new SolidBrush(BackColor))
                {
                    g.DrawLine(pen, area.Left, mouse.Y, area.Right, mouse.Y);
                    g.DrawLine(pen, mouse.X, 0, mouse.X, area.Bottom);
                    g.FillRectangle(fill, area.Right + 1, mouse.Y - half, AxisWidth - 1, 2 * half);
                    g.DrawString(Price(v), Font, text, area.Right + 6, mouse.Y - half);
                }
            }
        }
    }
}
