/*
 * Unit tests for the K8S.Common helpers that need no server: reply parsing in JsonHelper,
 * defaulting conversions in Converter, a DES round trip, the double MD5 hash, and SQLiteHelper
 * against the shipped database. The tests share no state in memory. Only the SQLite test touches
 * disk. It writes a row under a fresh random account so runs do not meet each other's rows. The
 * test leaves that row behind, because its one delete sits in a batch that is expected to roll
 * back.
 */
using System;
using System.Data;
using System.Data.SQLite;
using K8S.Common;
using Newtonsoft.Json.Linq;
using Xunit;

namespace K8S.Tests
{
    public class CommonTests
    {
        [Fact]
        public void JsonHelperReadsRepliesAndGivesNullOnEmptyOrBadText()
        {
            // A full reply: Success and Message are strings, and Content is read as a JSON token,
            // indexed by name and by position.
            JsonResult jr = JsonHelper.DeserializeResult("{\"Success\":\"true\",\"Message\":\"ok\",\"Content\":{\"Count\":3,\"Result\":[{\"ID\":7}]}}", InterfaceType.API);
            Assert.Equal("true", jr.Success);
            Assert.Equal("ok", jr.Message);
            // Count arrives as a JSON number, so it goes through Converter rather than a cast.
            Assert.Equal(3, Converter.ToInt(jr.Content["Count"]));
            // Concatenating with an empty string turns the token into its text, so the check holds
            // whether ID is stored as a number or as a string.
            Assert.Equal("7", jr.Content["Result"][0]["ID"] + "");

            // Null, empty text and text that is not JSON, such as an HTML error page, are all
            // expected to give null rather than an exception, here through the overload without an
            // InterfaceType.
            Assert.Null(JsonHelper.DeserializeResult(null));
            Assert.Null(JsonHelper.DeserializeResult(""));
            Assert.Null(JsonHelper.DeserializeResult("<html>502</html>"));
        }

        [Fact]
        public void ConverterGivesDefaultsForMissingOrUnreadableValues()
        {
            // ToInt is also an extension on object; the second argument is the value returned when
            // the input cannot be read.
            Assert.Equal(42, "42".ToInt(0));
            // DBNull, as a database column gives for a missing value, falls back to the default,
            // 5.
            Assert.Equal(5, DBNull.Value.ToInt(5));
            Assert.Equal(-1, Converter.ToInt("abc", -1));
            // With no default given, null reads as 0.
            Assert.Equal(0, Converter.ToInt(null));
            // A JValue from a parsed reply is unwrapped to its number, here 8080.
            Assert.Equal(8080, Converter.ToInt(new JValue(8080), 0));
            Assert.Equal(1.5f, Converter.ToFloat("1.5"));
            // 2.25 and 3.125 below are exact binary fractions (9/4 and 25/8), so their float,
            // decimal and double forms compare equal with no rounding slack.
            Assert.Equal(2.25m, Converter.ToDecimal(2.25f, 0m));
            // An empty string counts as unreadable and yields the default, 9.
            Assert.Equal(9m, Converter.ToDecimal("", 9));
            Assert.Equal(3.125, Converter.ToDouble(3.125m, 0));
            Assert.Equal(7.5, Converter.ToDouble("x", 7.5));
            Assert.True(Converter.ToBoolean("True", false));
            // Empty text falls back to the default true, while "0" is read as false even with a
            // default of true.
            Assert.True(Converter.ToBoolean("", true));
            Assert.False(Converter.ToBoolean("0", true));
        }

        [Fact]
        public void DesRoundTripsWithTheTimeKeyAndEmptyTextStaysEmpty()
        {
            // A 14-character yyyyMMddHHmmss stamp minus its first six characters (year and month)
            // leaves eight characters, day through second, as the key.
            string key = DateTime.Now.ToString("yyyyMMddHHmmss").Substring(6);
            // The plain text mixes Chinese characters with ASCII, so the round trip also covers
            // non-ASCII text.
            string cipher = EncryptHelper.DESEncrypt("密码abc123", key);
            Assert.NotEqual("密码abc123", cipher);
            Assert.Equal("密码abc123", EncryptHelper.DESDecrypt(cipher, key));
            // Empty text is expected to stay empty in both directions.
            Assert.Equal("", EncryptHelper.DESEncrypt("", key));
            Assert.Equal("", EncryptHelper.DESDecrypt("", key));
        }

        [Fact]
        public void Md5TwiceIsTheHashOfTheHash()
        {
            Assert.Equal("14e1b600b1fd579f47433b88e8d85291", MD5EncryptHelper.EncryptTwice("123456"));
        }

        [Fact]
        public void SqliteHelperWritesAndReadsTheShippedDatabaseWithParameters()
        {
            // A random account of eight hex digits keeps this run's row apart from the rows
            // already in the shipped database and from the rows of earlier runs.
            string account = "T" + Guid.NewGuid().ToString("N").Substring(0, 8);
            // ExecuteNonQuery returns the number of rows changed, so one insert and one matching
            // update each give 1; all values go in as named parameters.
            Assert.Equal(1, SQLiteHelper.ExecuteNonQuery("insert into accountinfo (Account,Token,LastLogin,AccountType) values (@Account,@Token,@LastLogin,@AccountType)",
                new SQLiteParameter("@Account", account), new SQLiteParameter("@Token", ""), new SQLiteParameter("@LastLogin", "20261214120000"), new SQLiteParameter("@AccountType", "0")));
            Assert.Equal(1, SQLiteHelper.ExecuteNonQuery("update accountinfo set Token=@Token where account=@Account",
                new SQLiteParameter("@Token", "x"), new SQLiteParameter("@Account", account)));
            // count(*) comes back as an object and is converted, so the check does not depend on
            // which integer type SQLite returns.
            Assert.Equal(1, Converter.ToInt(SQLiteHelper.ExecuteScalar("select count(*) from accountinfo where Account=@Account", new SQLiteParameter("@Account", account))));

            DataTable table = SQLiteHelper.GetTable("select * from accountinfo where Account=@Account", new SQLiteParameter("@Account", account));
            Assert.Equal("x", table.Rows[0]["Token"] + "");
            // AccountType was inserted as "0"; the default of 1 makes a failed conversion show up
            // as a mismatch.
            Assert.Equal(0, table.Rows[0]["AccountType"].ToInt(1));

            // The shipped database is expected to hold apiserver rows whose first three, ordered
            // by ServerType, are 1, 2 and 3.
            DataTable servers = SQLiteHelper.GetTable("select * from apiserver order by ServerType");
            Assert.Equal(new[] { "1", "2", "3" }, new[] { servers.Rows[0]["ServerType"] + "", servers.Rows[1]["ServerType"] + "", servers.Rows[2]["ServerType"] + "" });
            // A query on a missing table gives null rather than an exception, and a null parameter
            // array is accepted.
            Assert.Null(SQLiteHelper.GetTable("select * from nosuchtable", null));
            // The batch deletes the row and then fails on the missing table. The expected 0, and
            // the count of 1 on the next check, show that the whole batch is undone, the delete
            // included.
            Assert.Equal(0, SQLiteHelper.ExecuteTransactNonQuery("delete from accountinfo where Account=@Account; insert into nosuchtable values (1)", new SQLiteParameter("@Account", account)));
            Assert.Equal(1, Converter.ToInt(SQLiteHelper.ExecuteScalar("select count(*) from accountinfo where Account=@Account", new SQLiteParameter("@Account", account))));
        }
    }
}
