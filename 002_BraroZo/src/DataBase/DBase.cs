using System;
using System.IO;

namespace BraroZo.DataBase
{
    /// <summary>
    /// Локальная база данных приложения
    /// </summary>
    public class DBase
    {
        /// <summary>
        /// The database file lives in the app's Personal folder.
        /// </summary>
        public string DBPath { get; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "sm3.db3");

        /// <summary>
        /// Stored in the database file as user_version; a new SQLite file starts at 0, so the first
        /// connection creates all the tables.
        /// </summary>
        const int SCHEMA_VERSION = 1;

        /// <summary>
        /// Every statement uses IF NOT EXISTS, so running the script over existing tables is
        /// harmless; the log table keys each scan by task and DateScan text, which keeps
        /// milliseconds when written as a DateTime parameter through SQLiteConn.
        /// </summary>
        const string SCHEMA = @"
CREATE TABLE IF NOT EXISTS stores (store_id TEXT PRIMARY KEY, title TEXT);
CREATE TABLE IF NOT EXISTS tasktypes (tasktype_id INTEGER PRIMARY KEY, title TEXT,
    with_goods INTEGER, with_price INTEGER, with_sum INTEGER, with_quantity INTEGER,
    is_strict_list INTEGER, is_allow_interrupt INTEGER);
CREATE TABLE IF NOT EXISTS taskparts (part_id INTEGER PRIMARY KEY, title TEXT, comment TEXT);
CREATE TABLE IF NOT EXISTS tasks (task_id INTEGER PRIMARY KEY, tasktype_id INTEGER, tasktype_title TEXT,
    comment TEXT, store_id TEXT, staff_id TEXT, post_id TEXT, time_plan TEXT, time_start TEXT,
    workduration INTEGER, taskprops TEXT, tasktype TEXT, is_waiting INTEGER NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS cards (article TEXT PRIMARY KEY, title TEXT, cardclass_id INTEGER, mesname TEXT,
    mestype INTEGER, is_pricers_for_tenth INTEGER, mesname_for_tenth TEXT, marktype INTEGER, image_url TEXT);
CREATE TABLE IF NOT EXISTS cardbars (barcode TEXT PRIMARY KEY, article TEXT, quantity NUMERIC);
CREATE INDEX IF NOT EXISTS cardbars_article ON cardbars (article);
CREATE TABLE IF NOT EXISTS cardprops (article TEXT, propname TEXT, propvalue TEXT);
CREATE INDEX IF NOT EXISTS cardprops_article ON cardprops (article);
CREATE TABLE IF NOT EXISTS prices (article TEXT PRIMARY KEY, price NUMERIC, old_price NUMERIC, pricecard_type INTEGER);
CREATE TABLE IF NOT EXISTS goods (article TEXT PRIMARY KEY, quantity NUMERIC);
CREATE TABLE IF NOT EXISTS spec (task_id INTEGER, spec_id INTEGER, specitem INTEGER, article TEXT, quantity NUMERIC,
    PRIMARY KEY (task_id, spec_id, specitem));
CREATE TABLE IF NOT EXISTS log (task_id INTEGER, DateScan TEXT, article TEXT, barcode TEXT, title TEXT,
    mestype INTEGER, marktype INTEGER, image_url TEXT, quantity_scan NUMERIC, quantity_barcode NUMERIC,
    price NUMERIC, markcode TEXT, pdf417 TEXT, is_weight INTEGER, is_task_article INTEGER,
    print_qty NUMERIC NOT NULL DEFAULT 0, PRIMARY KEY (task_id, DateScan));
CREATE TABLE IF NOT EXISTS bcprefs (prefix TEXT, artlen INTEGER);
CREATE TABLE IF NOT EXISTS insertions (task_id INTEGER, path TEXT, PRIMARY KEY (task_id, path));
";

        /// <summary>
        /// Создать таблицы в новой базе
        /// </summary>
        internal static void CheckSchema(SQLiteConn conn)
        {
            if (Convert.ToInt32(conn.Scalar("PRAGMA user_version")) == SCHEMA_VERSION)
                return;
            // The script and the version stamp commit together; if a statement fails, the
            // transaction rolls back, the version stays as it was, and the next connection tries
            // again.
            conn.InTransaction(() =>
            {
                conn.Execute(SCHEMA);
                // The version is a constant concatenated into the text instead of being passed as
                // a @p parameter.
                conn.Execute("PRAGMA user_version = " + SCHEMA_VERSION);
            });
        }
    }
}
