/*
 * Copies ChartConfig field values into the controls by reflection. The swatch handler edits only
 * the colors dictionary. Only save_Click writes back, first to SystemConfig.DefaultChartPreference
 * and then to SQLite, so close_Click discards every change.
 */
using System.Collections.Generic;
using System.Data.SQLite;
using System.Drawing;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using K8S.Base;
using K8S.Common;
using K8S.Model;

namespace K8S.Products
{
    /// <summary>
    /// 图表模板: edits the signed-in user's row of defaultchartconfig (as SetupWindow loaded it into
    /// SystemConfig.DefaultChartPreference) and saves it to both; new chart pages use it.
    /// </summary>
    public partial class ChartTemplateSetting : BaseForm
    {
        // The columns of defaultchartconfig carry the names of ChartConfig's fields: the bool ones
        // are shown by the check boxes "cb" + name, the colours by the swatches "bd" + name.
        private static readonly string[] columns = { "ShowGridLines", "ShowCursor", "ShowPriceLine", "IsPosLineEmpty",
            "IsNagLineEmpty", "IsAmerica", "Background", "GridLineColor", "PriceLineColor", "XisColor", "CursorColor",
            "PosColor", "NagColor", "TickColor" };

        /// <summary>
        /// Working copy of every non-bool column, keyed by column name. The constructor fills it,
        /// so each colour column has an entry before any handler reads it.
        /// </summary>
        private readonly Dictionary<string, System.Drawing.Color> colors = new Dictionary<string, System.Drawing.Color>();

        public ChartTemplateSetting()
        {
            InitializeComponent();
            foreach (string column in columns)
            {
                // Each name must be a public instance field of ChartConfig, and each non-bool one
                // a System.Drawing.Color. Otherwise GetField returns null or the cast throws.
                object value = typeof(ChartConfig).GetField(column).GetValue(SystemConfig.DefaultChartPreference);
                if (value is bool)
                {
                    ((CheckBox)FindName("cb" + column)).IsChecked = (bool)value;
                }
                else
                {
                    colors[column] = (System.Drawing.Color)value;
                    Paint(column);
                }
            }
        }

        private void Paint(string column)
        {
            // The WPF colour is built from the same A, R, G and B bytes, so alpha carries over to
            // the swatch.
            System.Drawing.Color c = colors[column];
            ((Border)FindName("bd" + column)).Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(c.A, c.R, c.G, c.B));
        }

        private void color_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The swatch's Tag must be its column name, the key used in colors.
            string column = (sender as Border).Tag.ToString();
            System.Windows.Forms.ColorDialog dialog = new System.Windows.Forms.ColorDialog { Color = colors[column] };
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                colors[column] = dialog.Color;
                Paint(column);
            }
        }

        private void save_Click(object sender, RoutedEventArgs e)
        {
            // @Account comes first. The loop then adds one parameter per column in the order of
            // columns, matching the generated column list and placeholders.
            List<SQLiteParameter> paras = new List<SQLiteParameter> { new SQLiteParameter("@Account", UserInfoProvider.User.Account) };
            foreach (string column in columns)
            {
                FieldInfo field = typeof(ChartConfig).GetField(column);
                if (field.FieldType == typeof(bool))
                {
                    bool value = ((CheckBox)FindName("cb" + column)).IsChecked == true;
                    // An indeterminate check box counts as false. The value is stored as "True" or
                    // "False".
                    field.SetValue(SystemConfig.DefaultChartPreference, value);
                    paras.Add(new SQLiteParameter("@" + column, value.ToString()));
                }
                else
                {
                    field.SetValue(SystemConfig.DefaultChartPreference, colors[column]);
                    // ToHtml gives an RGB form, e.g. #1E90FF for an unnamed colour with R 30, G
                    // 144, B 255.
                    paras.Add(new SQLiteParameter("@" + column, ColorTranslator.ToHtml(colors[column])));
                }
            }
            // Account is the table's key, so this inserts the user's row or replaces it.
            SQLiteHelper.ExecuteNonQuery("insert or replace into defaultchartconfig (Account," + string.Join(",", columns)
                + ") values (@Account,@" + string.Join(",@", columns) + ")", paras.ToArray());
            Close();
        }

        private void close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
