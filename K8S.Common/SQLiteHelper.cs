/*
 * Runs SQL against the SQLite database file in the application's base directory. Each call opens
 * its own connection through OpenConnection and closes it before returning, so no connection is
 * shared between calls. Each public method attaches the optional parameters to a new command and
 * runs it. Any exception becomes a fixed value: 0 for the two row-count methods, and null for the
 * scalar and table methods. ExecuteTransactNonQuery wraps its one command in a transaction that
 * commits only after the command succeeds.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;

namespace K8S.Common
{
    /// <summary>
    /// All members are static, so there is nothing to create or set up before calling them.
    /// </summary>
    public class SQLiteHelper
    {
        /// <summary>
        /// The client's database, K8S.db next to the exe.
        /// </summary>
        static readonly string connStr = "Data Source=" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "K8S.db");
        /// <summary>
        /// Returns null on failure, so callers' using blocks hit a null reference that their catch
        /// turns into the error value.
        /// </summary>
        public static SQLiteConnection OpenConnection()
        {
            try
            {
                SQLiteConnection connection = new SQLiteConnection(connStr);
                connection.Open();
                return connection;
            }
            catch (Exception)
            {
                // The exception is dropped here, so a caller sees only null and never the reason
                // the open failed.
                return null;
            }
        }
        /// <summary>
        /// 执行查询命令(异常返回0)
        /// </summary>
        /// <param name="commandText">SQL命令字符串</param>
        /// <param name="paras">参数字符</param>
        /// <returns>执行结果</returns>
        public static int ExecuteNonQuery(string commandText, params SQLiteParameter[] paras)
        {
            try
            {
                using (SQLiteConnection conn = OpenConnection())
                {
                    SQLiteCommand cmd = conn.CreateCommand();
                    cmd.CommandText = commandText;
                    // A call with no extra arguments passes an empty array through params, so this
                    // check skips it and the command runs without parameters.
                    if (paras != null && paras.Length > 0)
                    {
                        cmd.Parameters.AddRange(paras);
                    }
                    int returnValue = cmd.ExecuteNonQuery();
                    conn.Close();
                    return returnValue;
                }
            }
            catch (Exception)
            {
                // A failed statement and one that changes no rows both return 0, so a caller
                // cannot tell them apart from the result alone.
                return 0;
            }
        }

        /// <summary>
        /// 执行事务命令。
        /// </summary>
        /// <param name="commandText">带有事务的SQL语句</param>
        /// <param name="paras">参数字符</param>
        /// <returns>受影响行数，异常返回值为0</returns>
        public static int ExecuteTransactNonQuery(string commandText, params SQLiteParameter[] paras)
        {
            try
            {
                using (SQLiteConnection con = OpenConnection())
                {
                    // Leaving this using uncommitted (a statement failed) disposes the transaction,
                    // which rolls it back.
                    using (SQLiteTransaction transaction = con.BeginTransaction())
                    {
                        using (SQLiteCommand cmd = con.CreateCommand())
                        {
                            cmd.CommandText = commandText;
                            if (paras != null && paras.Length > 0)
                            {
                                cmd.Parameters.AddRange(paras);
                            }
                            int returnValue = cmd.ExecuteNonQuery();
                            // Commit is reached only after ExecuteNonQuery returns. If the
                            // statement throws, returnValue is never returned and the catch gives
                            // 0.
                            transaction.Commit();
                            con.Close();
                            return returnValue;
                        }
                    }
                }
            }
            catch (Exception)
            {
                return 0;
            }
        }
        /// <summary>
        /// 执行查询命令(异常返回Null)
        /// </summary>
        /// <param name="commandText">SQL命令字符串</param>
        /// <param name="paras">参数字符</param>
        /// <returns>返回的是查询结果的第一行第一列的值</returns>
        public static object ExecuteScalar(string commandText, params SQLiteParameter[] paras)
        {
            try
            {
                using (SQLiteConnection conn = OpenConnection())
                {
                    SQLiteCommand cmd = conn.CreateCommand();
                    cmd.CommandText = commandText;
                    if (paras != null && paras.Length > 0)
                    {
                        cmd.Parameters.AddRange(paras);
                    }
                    // Gives null when the query returns no rows, and DBNull.Value when the first
                    // cell holds SQL NULL.
                    object returnValue = cmd.ExecuteScalar();
                    conn.Close();
                    return returnValue;
                }
            }
            catch
            {
                // A query with no rows also returns null, so null alone does not prove that the
                // call failed.
                return null;
            }
        }

        /// <summary>
        /// 执行查询命令(异常返回Null)
        /// </summary>
        /// <param name="commandText">SQL命令字符串</param>
        /// <param name="paras">参数字符</param>
        /// <returns>查询结果表</returns>
        public static DataTable GetTable(string commandText, params SQLiteParameter[] paras)
        {
            try
            {
                using (SQLiteConnection conn = OpenConnection())
                {
                    SQLiteCommand cmd = conn.CreateCommand();
                    cmd.CommandText = commandText;
                    if (paras != null && paras.Length > 0)
                    {
                        cmd.Parameters.AddRange(paras);
                    }
                    DataTable table = new DataTable();
                    // Load reads every row from the reader, so the table holds the whole result
                    // before the connection closes on the next line.
                    table.Load(cmd.ExecuteReader());
                    conn.Close();
                    return table;
                }
            }
            catch
            {
                // Only a failure returns null. A successful query that matches no rows returns an
                // empty table that still has its columns.
                return null;
            }
        }
    }
}
