/*
 * Lets the user edit the locally stored server list. The constructor loads the apiserver rows into
 * a DataTable bound to the grid, and Save rewrites the whole table from that DataTable in one
 * transaction. Quote-server rows (ServerType "1") must hold a literal IP address, and a single bad
 * row stops the save with a warning before anything is written.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Net;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using K8S.Common;
using K8S.Controls;

namespace K8S.Client
{
    /// <summary>
    /// 服务器设置（F11）：编辑 apiserver 表
    /// </summary>
    public partial class ConfigWindow : Window
    {
        /// <summary>
        /// Bound to the grid, so grid edits, added rows and deletions land here; null when the
        /// query gave no table, and then Save only closes the window.
        /// </summary>
        private DataTable table;

        public ConfigWindow()
        {
            InitializeComponent();
            table = SQLiteHelper.GetTable("select ServerType,IP,Port,Name from apiserver;");
            if (table != null)
            {
                gridServers.ItemsSource = table.DefaultView;
            }
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            if (table == null)
            {
                Close();
                return;
            }
            // Commits the row still being edited, so its values are in the DataTable before the
            // rows are read.
            gridServers.CommitEdit(DataGridEditingUnit.Row, true);
            // The table is rewritten in one transaction: delete every row, insert the grid's rows.
            StringBuilder sql = new StringBuilder("delete from apiserver;");
            List<SQLiteParameter> paras = new List<SQLiteParameter>();
            int i = 0;
            foreach (DataRow dr in table.Rows)
            {
                // Rows removed in the grid stay in the table marked Deleted, and reading their
                // fields would throw, so they are left out of the rewrite.
                if (dr.RowState == DataRowState.Deleted)
                {
                    continue;
                }
                IPAddress ip;
                if (dr["ServerType"] + "" == "1" && !IPAddress.TryParse((dr["IP"] + "").Trim(), out ip))
                {
                    PopupManager.ShowDialog("行情服务器的IP必须是IP地址！", PopupStyle.Warning, "警告");
                    return;
                }
                // Each kept row gets its own numbered parameter names so that all inserts share
                // one parameter array; for example, the third kept row uses @ServerType2 through
                // @Name2, because i counts only kept rows.
                sql.AppendFormat("insert into apiserver (ServerType,IP,Port,Name) values (@ServerType{0},@IP{0},@Port{0},@Name{0});", i);
                paras.Add(new SQLiteParameter("@ServerType" + i, dr["ServerType"]));
                paras.Add(new SQLiteParameter("@IP" + i, dr["IP"]));
                paras.Add(new SQLiteParameter("@Port" + i, dr["Port"]));
                paras.Add(new SQLiteParameter("@Name" + i, dr["Name"]));
                i++;
            }
            SQLiteHelper.ExecuteTransactNonQuery(sql.ToString(), paras.ToArray());
            Close();
        }
    }
}
