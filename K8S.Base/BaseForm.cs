/*
 * Gives a borderless WPF window its own dragging and resizing. The constructor removes the system
 * frame and built-in resizing, then hooks three mouse handlers. Moving over the right or bottom 10
 * pixels shows a resize cursor. Pressing in the top 30 pixels drags the window. A left press on
 * those edges hands the resize to Windows through a system command sent to the native handle.
 * CanResize turns off the cursor changes and edge resizing, but dragging still works.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;

namespace K8S.Base
{
    public class BaseForm : Window
    {
        #region access internal function
        public const int WM_SYSCOMMAND = 0x0112;
        private const int CS_DROPSHADOW = 0x00020000;
        private const int GCL_STYLE = (-26);

        public const int SC_MOVE = 0xF012;
        public const int HTCAPTION = 0x0002;
        public const int WMSZ_LEFT = 0xF001;
        /// <summary>
        /// Each value goes as the wParam of WM_SYSCOMMAND and picks which edge or corner the system
        /// sizing loop moves.
        /// </summary>
        public const int WMSZ_RIGHT = 0xF002;
        public const int WMSZ_TOP = 0xF003;
        public const int WMSZ_TOPLEFT = 0xF004;
        public const int WMSZ_TOPRIGHT = 0xF005;
        public const int WMSZ_BOTTOM = 0xF006;
        public const int WMSZ_BOTTOMLEFT = 0xF007;
        public const int WMSZ_BOTTOMRIGHT = 0xF008;


        [DllImport("user32.dll")]
        public static extern bool ReleaseCapture();

        [DllImport("user32.dll")]
        public static extern bool SetCapture(IntPtr hwnd);

        [DllImport("user32.dll")]
        public static extern bool SendMessage(IntPtr hwnd, int wMsg, int wParam, int lParam);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern int SetClassLong(IntPtr hwnd, int nIndex, int dwNewLong);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern int GetClassLong(IntPtr hwnd, int nIndex);
        #endregion

        /// <summary>
        /// Set, together with currentPoint, by a left press away from the edges and band, and
        /// cleared on any mouse up.
        /// </summary>
        private bool isMouseLeftButtonDown = false;

        private bool canResize = true;
        public bool CanResize { get => canResize; set => canResize = value; }

        private Point currentPoint = new Point();

        public BaseForm()
        {
            this.WindowStyle = System.Windows.WindowStyle.None;
            this.ResizeMode = System.Windows.ResizeMode.NoResize;
            // The 30-pixel top and 10-pixel sides match the drag band and resize zones tested in
            // the mouse handlers.
            this.Padding = new System.Windows.Thickness(10, 30, 10, 10);
            this.MouseDown += BaseForm_MouseDown;
            this.MouseMove += BaseForm_MouseMove;
            this.MouseUp += BaseForm_MouseUp;
        }

        private void BaseForm_MouseUp(object sender, MouseButtonEventArgs e)
        {
            this.isMouseLeftButtonDown = false;
        }

        private void BaseForm_MouseMove(object sender, MouseEventArgs e)
        {
            base.OnMouseMove(e);

            if (!CanResize)
            {
                return;
            }
            var point = e.GetPosition(this);

            // The corner must be tested before the single edges, or it would match the right edge.
            // In a 400x300 window, (395, 295) gives SizeNWSE, while (395, 100) gives SizeWE.
            if (point.Y >= this.Height - 10 && point.X >= this.Width - 10)
            {
                this.Cursor = Cursors.SizeNWSE;
            }
            else
            if (point.X >= this.Width - 10)
            {
                Cursor = Cursors.SizeWE;
            }
            else if (point.Y >= this.Height - 10)
            {
                this.Cursor = Cursors.SizeNS;
            }
            else
            {
                this.Cursor = Cursors.Arrow;
            }
        }

        private void BaseForm_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var point = e.GetPosition(this);
                // The band is checked before CanResize and for any button. DragMove throws unless
                // the left button is down, and the empty catch absorbs that.
                if (point.Y < 30)
                {
                    this.DragMove();

                }
                else if (CanResize && e.ChangedButton == MouseButton.Left)
                {
                    var Winhandle = new WindowInteropHelper(this).Handle;

                    if (e.GetPosition(this).Y >= this.Height - 10 && point.X >= this.Width - 10)
                    {
                        // Capture is released first so the system sizing loop started by
                        // SendMessage can track the mouse. SendMessage returns when that resize
                        // ends.
                        ReleaseCapture();
                        SendMessage(Winhandle, WM_SYSCOMMAND, WMSZ_BOTTOMRIGHT, 0);
                    }
                    else if (point.X >= this.Width - 10)
                    {

                        ReleaseCapture();
                        SendMessage(Winhandle, WM_SYSCOMMAND, WMSZ_RIGHT, 0);
                    }
                    else if (point.Y >= this.Height - 10)
                    {

                        ReleaseCapture();
                        SendMessage(Winhandle, WM_SYSCOMMAND, WMSZ_BOTTOM, 0);

                    }
                    else
                    {
                        isMouseLeftButtonDown = true;
                        this.currentPoint.X = point.X;
                        this.currentPoint.Y = point.Y;
                    }
                }
            }
            catch
            {


            }
        }
    }
}
