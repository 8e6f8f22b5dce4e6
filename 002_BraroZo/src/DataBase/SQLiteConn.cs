/*
 * Wraps one Microsoft.Data.Sqlite connection with positional parameters, null-tolerant column
 * readers and one shared transaction. The constructor creates the database folder, opens the file
 * and runs DBase.CheckSchema. Every command is built by CreateCommand, which binds the arguments
 * as @p0, @p1 and so on and attaches the current transaction, so statements run inside
 * InTransaction take part in it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Microsoft.Data.Sqlite;

namespace BraroZo.DataBase
{
    /// <summary>
    /// Соединение с локальной базой; параметры запросов - @p0, @p1, ...
    /// </summary>
    public class SQLiteConn : IDisposable
    {
        private SqliteConnection _conn;
        /// <summary>
        /// Set only while InTransaction is running; CreateCommand attaches it to every command
        /// created in the meantime.
        /// </summary>
        private SqliteTransaction _tran;

        public SQLiteConn(string dbPath)
        {
            // Creates the database folder if it is missing; GetFullPath makes a bare file name
            // resolve against the current directory.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(dbPath)));
            _conn = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = dbPath }.ToString());
            _conn.Open();
            DBase.CheckSchema(this);
        }

        private SqliteCommand CreateCommand(string sql, object[] args)
        {
            var cmd = _conn.CreateCommand();
            cmd.CommandText = sql;
            cmd.Transaction = _tran;
            for (int i = 0; i < args.Length; i++)
            {
                object v = args[i];
                // даты хранятся текстом одного формата, как в SqlText
                if (v is DateTime d)
                    v = d.ToString(SqlText.DateFormat, CultureInfo.InvariantCulture);
                // args[0] binds to @p0, args[1] to @p1, and so on; a null argument becomes SQL
                // NULL.
                cmd.Parameters.AddWithValue("@p" + i, v ?? DBNull.Value);
            }
            return cmd;
        }

        public int Execute(string sql, params object[] args)
        {
            using (var cmd = CreateCommand(sql, args))
                return cmd.ExecuteNonQuery();
        }

        public object Scalar(string sql, params object[] args)
        {
            using (var cmd = CreateCommand(sql, args))
            {
                object res = cmd.ExecuteScalar();
                // Both a NULL value and a query with no rows, for which ExecuteScalar returns
                // null, come back as null.
                return res is DBNull ? null : res;
            }
        }

        public decimal ScalarDecimal(string sql, params object[] args)
        {
            object res = Scalar(sql, args);
            // No row or NULL counts as 0.
            return res == null ? 0 : Convert.ToDecimal(res, CultureInfo.InvariantCulture);
        }

        public List<T> Query<T>(string sql, Func<SqliteDataReader, T> read, params object[] args)
        {
            var res = new List<T>();
            using (var cmd = CreateCommand(sql, args))
            using (var reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                    res.Add(read(reader));
            }
            return res;
        }

        /// <summary>
        /// Выполнить действия одной транзакцией
        /// </summary>
        public void InTransaction(Action action)
        {
            // A nested call runs inside the outer transaction and neither commits nor disposes it;
            // only the outermost call commits.
            if (_tran != null)
            {
                action();
                return;
            }
            _tran = _conn.BeginTransaction();
            try
            {
                // If the action throws, Commit is skipped and disposing the uncommitted
                // transaction rolls it back; the exception still propagates.
                action();
                _tran.Commit();
            }
            finally
            {
                _tran.Dispose();
                _tran = null;
            }
        }

        public static string GetStr(SqliteDataReader r, string name)
        {
            int i = r.GetOrdinal(name);
            // These readers map NULL to null or 0, so with GetDec or GetInt a NULL cannot be told
            // apart from a stored 0.
            return r.IsDBNull(i) ? null : r.GetString(i);
        }

        public static decimal GetDec(SqliteDataReader r, string name)
        {
            int i = r.GetOrdinal(name);
            return r.IsDBNull(i) ? 0 : r.GetDecimal(i);
        }

        public static decimal? GetDecN(SqliteDataReader r, string name)
        {
            int i = r.GetOrdinal(name);
            return r.IsDBNull(i) ? (decimal?)null : r.GetDecimal(i);
        }

        public static int GetInt(SqliteDataReader r, string name)
        {
            int i = r.GetOrdinal(name);
            return r.IsDBNull(i) ? 0 : r.GetInt32(i);
        }

        public static DateTime? GetDate(SqliteDataReader r, string name)
        {
            int i = r.GetOrdinal(name);
            // SQLite has no date type, so the stored text is parsed back into a DateTime.
            return r.IsDBNull(i) ? (DateTime?)null : r.GetDateTime(i);
        }

        public void Dispose()
        {
            _tran?.Dispose();
            _conn?.Dispose();
            _conn = null;
        }
    }
}
