/*
 * Lists a DataGrid's columns as check boxes and shows or hides each column as soon as its box
 * changes, with no save step; the window closes when its close text is clicked.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using K8S.Base;

namespace K8S.Controls
{
    /// <summary>
    /// 设置列：每列一个勾选框，取消勾选隐藏该列，勾选显示该列。
    /// </summary>
    public partial class ColumnSet : BaseForm
    {
        public ColumnSet(DataGrid grid)
        {
            InitializeComponent();
            foreach (DataGridColumn column in grid.Columns)
            {
                CheckBox box = new CheckBox();
                box.Content = "" + column.Header;
                box.Margin = new Thickness(0, 4, 0, 4);
                // Boxes start from the current visibility, so a Hidden column shows as unchecked
                // and becomes Visible or Collapsed only once it is toggled.
                box.IsChecked = column.Visibility == Visibility.Visible;
                box.Checked += (s, e) => column.Visibility = Visibility.Visible;
                box.Unchecked += (s, e) => column.Visibility = Visibility.Collapsed;
                panel.Children.Add(box);
            }
            // Centres on the active window of the application, or on the screen when none is
            // active.
            Owner = ConfirmDialog.ActiveWindow();
            WindowStartupLocation = Owner != null ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen;
        }

        private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }
    }
}
