/*
 * Holds process-wide settings as static members, and several of its property setters raise a
 * static event so that listeners can react to the change. ClickCount and Layout drop values
 * outside their ranges, and Skin drops empty or unchanged values. The two server-connection flags
 * are reported to listeners as one combined state. ChartConfig carries chart colors and switches,
 * and one shared instance serves as the default chart preference.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Drawing;
using System.Windows.Media;

namespace K8S.Model
{
    public class SystemConfig
    {
        /// <summary>
        /// 交易平台类型( K8S_PC:电脑触控版 , K8S_WIN8:win8平台 , K8S_Phone:手机平台 , K8S_PAD:苹果平板ipad)
        /// </summary>
        public static string PlatformName = "K8S_PC";
        /// <summary>
        /// 休眠间隔
        /// </summary>
        public static int SleepInterval = 1000;
        /// <summary>
        /// K线图最大打开数
        /// </summary>
        public static int MaxChartCount = 4;
        /// <summary>
        /// k线默认配色
        /// </summary>
        public static ChartConfig DefaultChartPreference = new ChartConfig();
        /// <summary>
        /// The events are static, so each subscriber stays referenced here until it unsubscribes.
        /// Handlers run synchronously on whatever thread called the setter.
        /// </summary>
        public static event Action<int> ClickCountChanged;
        public static event Action<bool> EnableVoiceChanged;
        public static event Action<int> LayOutChanged;
        public static event Action<string> SkinChanged;
        public static event Action<System.Windows.WindowStyle> WindowStyleChanged;
        public static event Action<bool> ServerConnectionChanged;

        public static Cursor Cursor0;
        public static Cursor Cursor1;
        public static Cursor Cursor2;

        private static int clickCount = 2;
        public static int ClickCount
        {
            get
            {
                return clickCount;
            }
            set
            {
                // Out-of-range values are dropped with no event: setting 3 leaves clickCount at
                // its previous value.
                if (value < 0 || value > 2)
                {
                    return;
                }
                clickCount = value;
                // The event fires on every accepted set, even when the value equals the current
                // one.
                if (ClickCountChanged != null)
                {
                    ClickCountChanged(value);
                }
            }
        }

        private static int layout = 1;
        /// <summary>
        /// Only 1 to 3 is accepted; any other value is ignored and LayOutChanged is not raised.
        /// </summary>
        public static int Layout { get { return layout; } set { if (value < 1 || value > 3) return; layout = value; if (LayOutChanged != null) { LayOutChanged(value); } } }

        private static bool enableVoice = true;
        public static bool EnableVoice { get { return enableVoice; } set { enableVoice = value; if (EnableVoiceChanged != null) { EnableVoiceChanged(value); } } }

        private static string skin = "Blue";//系统皮肤(Blue/Black)
        /// <summary>
        /// Only a non-empty value that differs from the current skin is stored and announced, so
        /// setting "Blue" while already Blue raises nothing.
        /// </summary>
        public static string Skin { get { return skin; } set { if (!string.IsNullOrEmpty(value) && value != skin) { skin = value; if (SkinChanged != null) { SkinChanged(value); } } } }

        private static System.Windows.WindowStyle windowStyle = System.Windows.WindowStyle.SingleBorderWindow;
        public static System.Windows.WindowStyle WindowStyle { get { return windowStyle; } set { windowStyle = value; if (WindowStyleChanged != null) { WindowStyleChanged(value); } } }

        private static bool tradeServerConnected = true;
        /// <summary>
        /// Listeners get true only when both servers are connected: with trade false and data true
        /// they receive false, the same as the data setter sends.
        /// </summary>
        public static bool TradeServerConnected { get { return tradeServerConnected; } set { tradeServerConnected = value; if (ServerConnectionChanged != null) { ServerConnectionChanged(tradeServerConnected && dataServerConnected); } } }

        private static bool dataServerConnected = true;
        public static bool DataServerConnected { get { return dataServerConnected; } set { dataServerConnected = value; if (ServerConnectionChanged != null) { ServerConnectionChanged(tradeServerConnected && dataServerConnected); } } }

        private static bool forceToExit = false;
        /// <summary>
        /// No event is raised here; UserInfoProvider sets this flag when the account status check
        /// fails, just before shutting the application down.
        /// </summary>
        public static bool ForceToExit { get { return forceToExit; } set { forceToExit = value; } }
    }
    public class ChartConfig
    {
        public System.Drawing.Color Background = System.Drawing.Color.Black;
        public System.Drawing.Color GridLineColor = System.Drawing.Color.FromArgb(46, 46, 46);
        public bool ShowGridLines;

        public bool ShowCursor = true;
        public bool ShowPriceLine = true;
        public System.Drawing.Color PriceLineColor = System.Drawing.Color.Red;
        public System.Drawing.Color XisColor = System.Drawing.Color.FromArgb(192, 192, 192);
        public System.Drawing.Color CursorColor=System.Drawing.Color.White;

        /// <summary>
        /// 持仓线开关
        /// </summary>
        public bool IsPosLineEmpty;
        /// <summary>
        /// 持仓线颜色
        /// </summary>
        public System.Drawing.Color PosColor = System.Drawing.Color.FromArgb(222, 0, 0);

        /// <summary>
        /// 挂单线开关
        /// </summary>
        public bool IsNagLineEmpty = true;
        /// <summary>
        /// 挂单线颜色
        /// </summary>
        public System.Drawing.Color NagColor = System.Drawing.Color.FromArgb(220, 0, 201, 0);

        /// <summary>
        /// K线每条uint线的颜色
        /// </summary>
        public System.Drawing.Color TickColor = System.Drawing.Color.FromArgb(82, 82, 82);

        /// <summary>
        /// 是否为美国模式
        /// </summary>
        public bool IsAmerica = false;
    }
}
