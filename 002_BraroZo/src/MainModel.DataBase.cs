/*
 * Stores and reads the device's local SQLite data: reference lists, cards with barcodes and
 * properties, prices and stock, tasks with their specifications, the scan log and attached files.
 * Every method goes through WithConn, which uses the caller's connection when one is passed, so
 * several writes can share it, or else opens and disposes its own. Multi-row writes run inside
 * InTransaction, and reference tables are cleared and refilled in one step. Log rows are
 * identified by task id plus DateScan, which InsertLog keeps unique and which updates, deletes and
 * print marks use to find a row. Quantities are combined as quantity_scan times quantity_barcode
 * throughout.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Data.Sqlite;
using Newtonsoft.Json;
using BraroZo.DataBase;
using BraroZo.Dialogs;
using BraroZo.Https;
using BraroZo.Objects;
using static BraroZo.DataBase.SQLiteConn;

namespace BraroZo
{
    /// <summary>
    /// Работа с локальной базой
    /// </summary>
    public partial class MainModel
    {
        /// <summary>
        /// WithConn builds its own DBase to get the path instead of using this instance, so the
        /// static methods work without a model.
        /// </summary>
        public DBase DB { get; } = new DBase();

        /// <summary>Префиксы весовых штрихкодов</summary>
        public List<SmtBCParam> WeightBCPrefs { get; private set; } = new List<SmtBCParam>();

        /// <summary>Типы ценников</summary>
        public DataPiceCard[] PiceCards { get; set; }

        /// <summary>Типы заданий прочитаны с сервера</summary>
        public bool IsTaskTypeRereaded { get; set; }

        /// <summary>Места хранения прочитаны с сервера</summary>
        public bool IsStoreRereaded { get; set; }

        #region Соединение
        /// <summary>
        /// Выполнить с переданным соединением или со своим (conn == null)
        /// </summary>
        static T WithConn<T>(SQLiteConn conn, Func<SQLiteConn, T> func)
        {
            // A passed connection is neither opened nor disposed here; its owner keeps it.
            if (conn != null)
                return func(conn);
            // The own connection lives only for this call and is disposed even when func throws.
            using (var own = new SQLiteConn(new DBase().DBPath))
                return func(own);
        }

        static void WithConn(SQLiteConn conn, Action<SQLiteConn> action)
        {
            // Adapts an action to the function form; the null result is discarded.
            WithConn<object>(conn, c =>
            {
                action(c);
                return null;
            });
        }
        #endregion

        #region Справочники
        public void InsertLocationsBD(DataStore[] stores)
        {
            // A null array leaves the table and IsStoreRereaded untouched, while an empty array
            // clears the table.
            if (stores == null)
                return;
            WithConn(null, c => c.InTransaction(() =>
            {
                // Delete and reinserts run in one transaction, so the table holds either the old
                // list or the whole new one.
                c.Execute("DELETE FROM stores");
                foreach (var s in stores)
                    c.Execute("INSERT OR REPLACE INTO stores (store_id, title) VALUES (@p0, @p1)", s.store_id, s.title);
            }));
            // The flag is set only after the write has succeeded.
            IsStoreRereaded = true;
        }

        public List<DataStore> GetLocationsDB()
        {
            // Stores come back sorted by title.
            return WithConn(null, c => c.Query("SELECT store_id, title FROM stores ORDER BY title",
                r => new DataStore { store_id = GetStr(r, "store_id"), title = GetStr(r, "title") }));
        }

        public void BD_InsertTaskTypes(DataTaskType[] types)
        {
            if (types == null)
                return;
            WithConn(null, c => c.InTransaction(() =>
            {
                // The whole task type table is replaced by the given list.
                c.Execute("DELETE FROM tasktypes");
                foreach (var t in types)
                    c.Execute("INSERT OR REPLACE INTO tasktypes (tasktype_id, title, with_goods, with_price, with_sum, with_quantity, "
                        + "is_strict_list, is_allow_interrupt) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7)",
                        t.tasktype_id, t.title, t.with_goods, t.with_price, t.with_sum, t.with_quantity, t.is_strict_list, t.is_allow_interrupt);
            }));
        }

        public void BD_InsertTaskPart(DataTaskPart[] parts)
        {
            if (parts == null)
                return;
            WithConn(null, c => c.InTransaction(() =>
            {
                // The whole parts table is replaced by the given list.
                c.Execute("DELETE FROM taskparts");
                foreach (var p in parts)
                    c.Execute("INSERT OR REPLACE INTO taskparts (part_id, title, comment) VALUES (@p0, @p1, @p2)", p.part_id, p.title, p.comment);
            }));
        }

        public static void BD_SaveWeightBCPrefs(SQLiteConn conn, List<DataBarDef> prefs)
        {
            // Static form for callers that already hold a connection; all stored prefixes are
            // replaced by the list.
            WithConn(conn, c => c.InTransaction(() =>
            {
                c.Execute("DELETE FROM bcprefs");
                foreach (var p in prefs)
                    c.Execute("INSERT INTO bcprefs (prefix, artlen) VALUES (@p0, @p1)", p.prefix, p.artlen);
            }));
        }

        public void BD_SaveWeightBCPrefs(List<DataBarDef> prefs)
        {
            BD_SaveWeightBCPrefs(null, prefs);
            // Rereads right after saving so WeightBCPrefs matches what was stored.
            BD_GetWeightBCPrefs();
        }

        /// <summary>
        /// Прочитать префиксы весовых штрихкодов в WeightBCPrefs
        /// </summary>
        public void BD_GetWeightBCPrefs()
        {
            var prefs = WithConn(null, c => c.Query("SELECT prefix, artlen FROM bcprefs",
                r => new DataBarDef { prefix = GetStr(r, "prefix"), artlen = GetInt(r, "artlen") }));
            // WeightBCPrefs is never left null; an empty list stands for no prefixes.
            WeightBCPrefs = DataBarDef.ToSmtBC(prefs) ?? new List<SmtBCParam>();
        }
        #endregion

        #region Карточки, цены, остатки
        /// <summary>
        /// Записать карточки со штрихкодами и характеристиками;
        /// isReplace - заменять уже записанные, иначе добавлять только новые
        /// </summary>
        public static void BD_InsertCards(SQLiteConn conn, DataCard[] cards, bool isReplace)
        {
            // Null or empty input writes nothing and opens no connection.
            if (cards == null || cards.Length == 0)
                return;
            WithConn(conn, c => c.InTransaction(() =>
            {
                foreach (var card in cards)
                {
                    // When not replacing, a card whose article is already stored is skipped
                    // together with its barcodes and properties.
                    if (!isReplace && c.Scalar("SELECT 1 FROM cards WHERE article = @p0", card.article) != null)
                        continue;
                    c.Execute("INSERT OR REPLACE INTO cards (article, title, cardclass_id, mesname, mestype, is_pricers_for_tenth, "
                        + "mesname_for_tenth, marktype, image_url) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8)",
                        card.article, card.title, card.cardclass_id, card.mesname, card.mestype, card.is_pricers_for_tenth,
                        card.mesname_for_tenth, card.marktype, card.image_url);
                    // A null cardbars keeps the stored barcodes, while a non-null array, even an
                    // empty one, replaces all of them.
                    if (card.cardbars != null)
                    {
                        c.Execute("DELETE FROM cardbars WHERE article = @p0", card.article);
                        foreach (var b in card.cardbars)
                            c.Execute("INSERT OR REPLACE INTO cardbars (barcode, article, quantity) VALUES (@p0, @p1, @p2)", b.barcode, card.article, b.quantity);
                    }
                    // Properties follow the same rule as barcodes: null keeps them, any array
                    // replaces them.
                    if (card.cardprops != null)
                    {
                        c.Execute("DELETE FROM cardprops WHERE article = @p0", card.article);
                        foreach (var p in card.cardprops)
                            c.Execute("INSERT INTO cardprops (article, propname, propvalue) VALUES (@p0, @p1, @p2)", card.article, p.propname, p.propvalue);
                    }
                }
            }));
        }

        public DataAddProp[] BD_GetAddProp(SQLiteConn conn, string article)
        {
            // Ordering by rowid returns properties in the order they were inserted.
            return WithConn(conn, c => c.Query("SELECT propname, propvalue FROM cardprops WHERE article = @p0 ORDER BY rowid",
                r => new DataAddProp { propname = GetStr(r, "propname"), propvalue = GetStr(r, "propvalue") }, article).ToArray());
        }

        public static void DB_UpdatePrice(SQLiteConn conn, DataPiceEx[] prices)
        {
            if (prices == null || prices.Length == 0)
                return;
            WithConn(conn, c => c.InTransaction(() =>
            {
                // Each price row is inserted or replaced, so the latest value for an article wins.
                foreach (var p in prices)
                    c.Execute("INSERT OR REPLACE INTO prices (article, price, old_price, pricecard_type) VALUES (@p0, @p1, @p2, @p3)",
                        p.article, p.price, p.old_price, p.pricecard_type);
            }));
        }

        public void DB_UpdatePrice(DataPiceEx[] prices)
        {
            // Uses its own connection.
            DB_UpdatePrice(null, prices);
        }

        public void BD_UpdateGoods(SQLiteConn conn, DataGoods[] goods)
        {
            if (goods == null || goods.Length == 0)
                return;
            WithConn(conn, c => c.InTransaction(() =>
            {
                // Each article's stock row is inserted or replaced with the new quantity.
                foreach (var g in goods)
                    c.Execute("INSERT OR REPLACE INTO goods (article, quantity) VALUES (@p0, @p1)", g.article, g.quantity);
            }));
        }

        /// <summary>
        /// Карточка из базы по штрихкоду или артикулу с ценой и остатком; null - нет в базе
        /// </summary>
        public DataCardEx BD_GetCard(string barcodeOrArticle)
        {
            return WithConn(null, c =>
            {
                // The input is first looked up as a barcode; if no barcode matches, it is used as
                // the article. For example a scanned barcode maps to its card's article, while a
                // typed article finds no barcode and is used as is.
                string article = c.Scalar("SELECT article FROM cardbars WHERE barcode = @p0", barcodeOrArticle) as string ?? barcodeOrArticle;
                var card = c.Query("SELECT * FROM cards WHERE article = @p0", r => new DataCard
                {
                    article = GetStr(r, "article"),
                    title = GetStr(r, "title"),
                    cardclass_id = GetInt(r, "cardclass_id"),
                    mesname = GetStr(r, "mesname"),
                    mestype = GetInt(r, "mestype"),
                    is_pricers_for_tenth = GetInt(r, "is_pricers_for_tenth") == 1,
                    mesname_for_tenth = GetStr(r, "mesname_for_tenth"),
                    marktype = GetInt(r, "marktype"),
                    image_url = GetStr(r, "image_url")
                }, article).FirstOrDefault();
                // Without a card row the result is null, even if price or stock rows exist.
                if (card == null)
                    return null;
                card.cardbars = c.Query("SELECT barcode, quantity FROM cardbars WHERE article = @p0 ORDER BY rowid",
                    r => new DataCardBar { barcode = GetStr(r, "barcode"), quantity = GetDec(r, "quantity") }, article).ToArray();
                card.cardprops = BD_GetAddProp(c, article);

                // The result keeps the text the user entered alongside the resolved card.
                var res = new DataCardEx(card, barcodeOrArticle);
                // The query is run only to fill res; its returned list is ignored, and without a
                // price row the price fields keep their defaults.
                c.Query("SELECT * FROM prices WHERE article = @p0", r =>
                {
                    res.price = GetDecN(r, "price");
                    res.old_price = GetDecN(r, "old_price");
                    res.pricecard_type = GetInt(r, "pricecard_type");
                    return res;
                }, article);
                var goods = c.Scalar("SELECT quantity FROM goods WHERE article = @p0", article);
                // No stock row gives null, which differs from a stored quantity of 0.
                res.goods = goods == null ? (decimal?)null : Convert.ToDecimal(goods);
                // Membership is checked against the model's TaskId on the same connection.
                res.is_task_article = BD_IsSpecArticle(c, TaskId, article);
                return res;
            });
        }

        /// <summary>
        /// Артикул есть в спецификации задания
        /// </summary>
        public static bool BD_IsSpecArticle(SQLiteConn conn, int taskId, string article)
        {
            // Returns true when at least one spec row of the task has this article.
            return WithConn(conn, c => c.Scalar("SELECT 1 FROM spec WHERE task_id = @p0 AND article = @p1", taskId, article)) != null;
        }

        /// <summary>
        /// Артикул по штрихкоду: из карточек, затем из журнала задания
        /// </summary>
        public string GetArticleByBarcode(int taskId, string barcode)
        {
            // Card barcodes are checked first, then log rows of the task that carry a non-empty
            // article; null when neither matches.
            return WithConn(null, c => c.Scalar("SELECT article FROM cardbars WHERE barcode = @p1 "
                + "UNION ALL SELECT article FROM log WHERE task_id = @p0 AND barcode = @p1 AND IFNULL(article, '') <> '' LIMIT 1",
                taskId, barcode) as string);
        }
        #endregion

        #region Задания
        static DataTask ReadTask(SqliteDataReader r)
        {
            string props = GetStr(r, "taskprops");
            // Shared by BD_GetTasks and BD_GetTask. Every local task is reported with status
            // InWork, taskprops is parsed from its stored JSON, and workduration is read as a
            // decimal and cast to int.
            return new DataTask
            {
                task_id = GetInt(r, "task_id"),
                tasktype_id = GetInt(r, "tasktype_id"),
                tasktype_title = GetStr(r, "tasktype_title"),
                comment = GetStr(r, "comment"),
                store_id = GetStr(r, "store_id"),
                staff_id = GetStr(r, "staff_id"),
                post_id = GetStr(r, "post_id"),
                time_plan = GetDate(r, "time_plan"),
                time_start = GetDate(r, "time_start"),
                workduration = (int?)GetDecN(r, "workduration"),
                taskprops = props == null ? null : JsonConvert.DeserializeObject<DataAddProp[]>(props),
                isWaiting = GetInt(r, "is_waiting") == 1,
                status = (int)StateTask.InWork
            };
        }

        /// <summary>
        /// Задания в локальной базе (взятые в работу и отложенные); isOnlyWaiting - только отложенные
        /// </summary>
        public static List<DataTask> BD_GetTasks(string dbPath, bool isOnlyWaiting)
        {
            // Opens a connection for the given path. With isOnlyWaiting false the parameter is 0,
            // so every row passes; with true only rows with is_waiting = 1 are returned, oldest
            // start first.
            using (var conn = new SQLiteConn(dbPath))
                return conn.Query("SELECT * FROM tasks WHERE is_waiting = 1 OR @p0 = 0 ORDER BY time_start", ReadTask, isOnlyWaiting);
        }

        /// <summary>
        /// Записать задание, взятое в работу, с его типом
        /// </summary>
        public void BD_SaveTask(SQLiteConn conn, DataTaskHeader header)
        {
            // The passed header's task is changed in place: a missing start time becomes now and
            // the waiting flag is cleared.
            var t = header.task;
            if (t.time_start == null)
                t.time_start = DateTime.Now;
            t.isWaiting = false;
            // INSERT OR REPLACE lets the same task be saved again; the task type is kept as JSON
            // and is_waiting is written as 0.
            WithConn(conn, c => c.Execute("INSERT OR REPLACE INTO tasks (task_id, tasktype_id, tasktype_title, comment, store_id, staff_id, "
                + "post_id, time_plan, time_start, workduration, taskprops, tasktype, is_waiting) "
                + "VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10, @p11, 0)",
                t.task_id, t.tasktype_id, t.tasktype_title, t.comment, t.store_id, t.staff_id, t.post_id, t.time_plan, t.time_start,
                t.workduration, t.taskprops == null ? null : JsonConvert.SerializeObject(t.taskprops), JsonConvert.SerializeObject(header.tasktype)));
        }

        /// <summary>
        /// Задание в работе (не отложенное); isSetCurrent - сделать его текущим (CurTaskData)
        /// </summary>
        public DataTaskHeader BD_GetTask(bool isSetCurrent)
        {
            // Picks the non-waiting task with the latest start; an empty tasktype column is read
            // as the JSON "null", giving a null type instead of a parse error.
            var res = WithConn(null, c => c.Query("SELECT * FROM tasks WHERE is_waiting = 0 ORDER BY time_start DESC LIMIT 1",
                r => new DataTaskHeader(ReadTask(r), JsonConvert.DeserializeObject<DataTaskTypeEx>(GetStr(r, "tasktype") ?? "null"))).FirstOrDefault());
            // CurTaskData becomes null when no such task exists.
            if (isSetCurrent)
                CurTaskData = res;
            return res;
        }

        public void BD_StTaskIsWaiting(int taskId, bool isWaiting)
        {
            // Marks a task waiting or back in work; BD_GetTask only sees tasks with the flag off.
            WithConn(null, c => c.Execute("UPDATE tasks SET is_waiting = @p1 WHERE task_id = @p0", taskId, isWaiting));
        }

        public bool IsPersistWaitingTasks()
        {
            return WithConn(null, c => c.Scalar("SELECT 1 FROM tasks WHERE is_waiting = 1 LIMIT 1")) != null;
        }

        /// <summary>
        /// Удалить задание со спецификацией, журналом и вложениями (после передачи или отмены)
        /// </summary>
        public void BD_DeleteTask(int taskId)
        {
            // Files are deleted before the rows, because their paths are read from the insertions
            // table that is cleared below.
            foreach (var item in GetInsDocs(taskId))
                DeleteFile((string)item.Value);
            WithConn(null, c => c.InTransaction(() =>
            {
                // All four tables are cleared for the task in one transaction.
                foreach (var table in new[] { "tasks", "spec", "log", "insertions" })
                    c.Execute("DELETE FROM " + table + " WHERE task_id = @p0", taskId);
            }));
        }

        public static void BD_InsertSpec(SQLiteConn conn, int taskId, DataCardSpec[] spec)
        {
            // Null or empty specs write nothing.
            if (spec == null || spec.Length == 0)
                return;
            WithConn(conn, c => c.InTransaction(() =>
            {
                // Rows are inserted or replaced, so a repeated spec row overwrites the earlier
                // one.
                foreach (var s in spec)
                    c.Execute("INSERT OR REPLACE INTO spec (task_id, spec_id, specitem, article, quantity) VALUES (@p0, @p1, @p2, @p3, @p4)",
                        taskId, s.spec_id, s.specitem, s.article, s.quantity);
            }));
        }

        /// <summary>
        /// Строки спецификации со сосчитанным количеством; без isOnlySpec в конце добавлены товары
        /// журнала вне спецификации (по артикулу, неизвестные - по штрихкоду). count - строк спецификации
        /// </summary>
        public List<DataCardEx> BD_GetSpecForShow(SQLiteConn conn, int taskId, bool isOnlySpec, out int count)
        {
            List<DataCardEx> spec = null, other = null;
            WithConn(conn, c =>
            {
                // Every spec row is returned even without a card or price, because of the LEFT
                // JOINs. Scan is the sum of quantity_scan times quantity_barcode over the task's
                // log rows for that article, and barcode is one of the card's barcodes.
                spec = c.Query("SELECT s.article, s.quantity, s.spec_id, s.specitem, k.title, k.mestype, k.marktype, k.image_url, "
                    + "p.price, p.old_price, (SELECT b.barcode FROM cardbars b WHERE b.article = s.article LIMIT 1) AS barcode, "
                    + "(SELECT SUM(l.quantity_scan * l.quantity_barcode) FROM log l WHERE l.task_id = s.task_id AND l.article = s.article) AS scan "
                    + "FROM spec s LEFT JOIN cards k ON k.article = s.article LEFT JOIN prices p ON p.article = s.article "
                    + "WHERE s.task_id = @p0 ORDER BY s.spec_id, s.specitem", r =>
                    {
                        var row = ReadRow(r);
                        row.quantity = GetDec(r, "quantity");
                        row.spec_id = GetInt(r, "spec_id");
                        row.specitem = GetInt(r, "specitem");
                        // Rows read from the spec always count as task articles.
                        row.is_task_article = true;
                        return row;
                    }, taskId);
                // Log rows outside the spec are grouped by article, or by barcode when the article
                // is empty, and ordered by first scan. For example, two unknown barcodes give two
                // rows, while one article scanned twice gives one row.
                if (!isOnlySpec)
                    other = c.Query("SELECT article, barcode, MAX(title) AS title, MAX(mestype) AS mestype, MAX(marktype) AS marktype, "
                        + "MAX(image_url) AS image_url, MAX(price) AS price, NULL AS old_price, SUM(quantity_scan * quantity_barcode) AS scan "
                        + "FROM log WHERE task_id = @p0 AND IFNULL(article, '') NOT IN "
                        + "(SELECT article FROM spec WHERE task_id = @p0 AND article IS NOT NULL) "
                        + "GROUP BY IFNULL(article, ''), CASE WHEN IFNULL(article, '') = '' THEN barcode END ORDER BY MIN(DateScan)",
                        ReadRow, taskId);
            });
            // Count is taken before appending, so the first count rows are spec rows and the rest
            // are extra log items.
            count = spec.Count;
            if (other != null)
                spec.AddRange(other);
            return spec;
        }

        public List<DataCardEx> BD_GetSpecForShow(SQLiteConn conn, int taskId, bool isOnlySpec)
        {
            // Same as the overload above when the row count is not needed.
            return BD_GetSpecForShow(conn, taskId, isOnlySpec, out _);
        }

        /// <summary>
        /// Строка спецификации: сосчитанное количество в quantity_scan
        /// </summary>
        static DataCardEx ReadRow(SqliteDataReader r)
        {
            // Scan already holds the product of both quantities, so quantity_barcode is set to 1;
            // for example 3 scans of a 6-piece barcode give scan 18 and barcode quantity 1.
            return new DataCardEx
            {
                article = GetStr(r, "article"),
                barcode = GetStr(r, "barcode"),
                title = GetStr(r, "title"),
                mestype = GetInt(r, "mestype"),
                marktype = GetInt(r, "marktype"),
                image_url = GetStr(r, "image_url"),
                price = GetDecN(r, "price"),
                old_price = GetDecN(r, "old_price"),
                quantity_scan = GetDec(r, "scan"),
                quantity_barcode = 1
            };
        }
        #endregion

        #region Журнал
        static DataCardEx ReadLog(SqliteDataReader r)
        {
            // The scan time is always present on log rows, since InsertLog writes it.
            return new DataCardEx
            {
                article = GetStr(r, "article"),
                barcode = GetStr(r, "barcode"),
                title = GetStr(r, "title"),
                mestype = GetInt(r, "mestype"),
                marktype = GetInt(r, "marktype"),
                image_url = GetStr(r, "image_url"),
                quantity_scan = GetDec(r, "quantity_scan"),
                quantity_barcode = GetDec(r, "quantity_barcode"),
                price = GetDecN(r, "price"),
                markcode = GetStr(r, "markcode"),
                pdf417 = GetStr(r, "pdf417"),
                IsWeight = GetInt(r, "is_weight") == 1,
                is_task_article = GetInt(r, "is_task_article") == 1,
                print_qty = GetDec(r, "print_qty"),
                time = GetDate(r, "DateScan").Value
            };
        }

        /// <summary>
        /// Строки журнала задания, новые первыми; isOnlyUnprinted - только с ненапечатанными ценниками
        /// </summary>
        public List<DataCardEx> BD_GetLogForShow(SQLiteConn conn, int taskId, bool isOnlyUnprinted)
        {
            // With isOnlyUnprinted false the parameter is 0 and every row passes; with true only
            // rows where print_qty is below quantity_scan are returned.
            return WithConn(conn, c => c.Query("SELECT * FROM log WHERE task_id = @p0 AND (@p1 = 0 OR print_qty < quantity_scan) "
                + "ORDER BY DateScan DESC", ReadLog, taskId, isOnlyUnprinted));
        }

        public List<DataCardEx> BD_GetUnprintedLog(int taskId)
        {
            // Unprinted rows of the task, read on its own connection.
            return BD_GetLogForShow(null, taskId, true);
        }

        /// <summary>
        /// Строки журнала для передачи на сервер
        /// </summary>
        public static object BD_GetLog(SQLiteConn conn, int taskId)
        {
            // Quantity is sent already multiplied, for example 2 scans of a 6-piece barcode give
            // 12; rows go oldest first.
            return WithConn(conn, c => c.Query("SELECT article, barcode, quantity_scan * quantity_barcode AS quantity, markcode, pdf417, DateScan "
                + "FROM log WHERE task_id = @p0 ORDER BY DateScan", r => new
                {
                    article = GetStr(r, "article"),
                    barcode = GetStr(r, "barcode"),
                    quantity = GetDec(r, "quantity"),
                    markcode = GetStr(r, "markcode"),
                    pdf417 = GetStr(r, "pdf417"),
                    time = GetDate(r, "DateScan").Value
                }, taskId));
        }

        /// <summary>
        /// Добавить строку; время сканирования - ключ строки в задании
        /// </summary>
        static void InsertLog(SQLiteConn c, int taskId, DataCardEx card)
        {
            var time = DateTime.Now;
            // If a row with this time already exists for the task, the time moves forward 1 ms
            // until it is free, so two scans in the same millisecond still get distinct keys.
            while (c.Scalar("SELECT 1 FROM log WHERE task_id = @p0 AND DateScan = @p1", taskId, time) != null)
                time = time.AddMilliseconds(1);
            // The card keeps its key, so the caller can later update, delete or mark this row.
            card.time = time;
            c.Execute("INSERT INTO log (task_id, DateScan, article, barcode, title, mestype, marktype, image_url, quantity_scan, "
                + "quantity_barcode, price, markcode, pdf417, is_weight, is_task_article) "
                + "VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10, @p11, @p12, @p13, @p14)",
                taskId, time, card.article, card.barcode, card.title, card.mestype, card.marktype, card.image_url, card.quantity_scan,
                card.quantity_barcode, card.price, card.markcode, card.pdf417, card.IsWeight, card.is_task_article);
        }

        /// <summary>
        /// Добавить карточку в журнал; false с сообщением, если добавить нельзя
        /// </summary>
        public bool TryAddToLog(SQLiteConn conn, int taskId, DataCardEx card)
        {
            // A null card returns false without a message.
            if (card == null)
                return false;
            // Checks run in order and only the first failing one is reported.
            string err = null;
            // Zero or negative total quantity is rejected.
            if (card.AllQty <= 0)
                err = "Ошибка добавления товара с нулевым количеством!";
            else if (!card.is_task_article && CurTaskData.tasktype.is_strict_list)
                err = "Товар не входит в спецификацию";
            else if (IsCheckMark && card.marktype == (int)MarkType.Row && string.IsNullOrEmpty(card.markcode))
                err = "Введите код маркированного товара";
            else if (IsCheckMark && card.marktype == (int)MarkType.PackPlace && string.IsNullOrEmpty(card.pdf417))
                err = "Введите марку алкогольного товара";
            if (err != null)
            {
                // On any error the message is shown and nothing is written.
                MessageBox.Show(err, "Внимание!", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return false;
            }
            // The row is written only after every check has passed.
            WithConn(conn, c => InsertLog(c, taskId, card));
            return true;
        }

        /// <summary>
        /// Записать изменённую строку журнала (по её времени сканирования); isOneLogRow - строка
        /// артикула из спецификации добавляется в журнал (ноль - не добавляется). При превышении плана для типа
        /// с контролем количества спрашивает подтверждение; onDone(true) - записано
        /// </summary>
        public void TryUpdateLog(SQLiteConn conn, int taskId, DataCardEx card, EventHandler<bool> onDone, bool isOneLogRow)
        {
            // новая строка суммируется со всеми записанными, изменяемая - без себя
            IsQuantityExeedBD(conn, taskId, card.article, card.quantity_scan, card.quantity_barcode, out decimal qty, out decimal full, "",
                isOneLogRow ? (DateTime?)null : card.time);
            // A new row (isOneLogRow) is added to every stored row; an edited row is left out by
            // its time and replaced by its new quantity. Example: stored rows 3 and 2 with the 2
            // edited to 5 give 3 + 5 = 8; with a plan of 6 and a quantity-controlled type the user
            // is asked. Types without quantity control save over plan without asking.
            if (CurTaskData.tasktype.with_quantity && qty > full)
            {
                // The answer arrives in a callback, so the write there opens its own connection
                // instead of reusing conn, and onDone reports whether it was saved.
                MessageBox.Show($"Количество {qty} превышает плановое {full}. Сохранить?", "Внимание!", MessageBoxButtons.YesNo, MessageBoxIcon.Question,
                    (sndr, ev) =>
                    {
                        if (ev == DialogResult.Yes)
                            UpdateLog(null, taskId, card, isOneLogRow);
                        onDone?.Invoke(this, ev == DialogResult.Yes);
                    });
                return;
            }
            // Within plan, or without quantity control, the row is written at once and onDone
            // receives true.
            UpdateLog(conn, taskId, card, isOneLogRow);
            onDone?.Invoke(this, true);
        }

        /// <summary>
        /// Shared by both paths of TryUpdateLog.
        /// </summary>
        static void UpdateLog(SQLiteConn conn, int taskId, DataCardEx card, bool isOneLogRow)
        {
            WithConn(conn, c => c.InTransaction(() =>
            {
                if (isOneLogRow)
                {
                    // A one-row add with zero quantity inserts nothing.
                    if (card.AllQty > 0)
                        InsertLog(c, taskId, card);
                }
                else
                    c.Execute("UPDATE log SET quantity_scan = @p2, quantity_barcode = @p3, markcode = @p4, pdf417 = @p5 WHERE task_id = @p0 AND DateScan = @p1",
                        taskId, card.time, card.quantity_scan, card.quantity_barcode, card.markcode, card.pdf417);
            }));
        }

        public void BD_DeleteFromLog(SQLiteConn conn, int taskId, DataCardEx card)
        {
            // The row is found by the card's scan time, so the card must come from the log.
            WithConn(conn, c => c.Execute("DELETE FROM log WHERE task_id = @p0 AND DateScan = @p1", taskId, card.time));
        }

        /// <summary>
        /// Ценники строки напечатаны
        /// </summary>
        public void UpdatePrintQty(int taskId, DataCardEx card)
        {
            // Sets the printed count equal to the scanned one in the base and in the card, so the
            // row drops out of the unprinted list.
            WithConn(null, c => c.Execute("UPDATE log SET print_qty = quantity_scan WHERE task_id = @p0 AND DateScan = @p1", taskId, card.time));
            card.print_qty = card.quantity_scan;
        }

        public bool BD_IsPersistLog(int taskId)
        {
            // True when the task has at least one log row.
            return WithConn(null, c => c.Scalar("SELECT 1 FROM log WHERE task_id = @p0 LIMIT 1", taskId)) != null;
        }

        /// <summary>
        /// Количество в журнале по артикулу (неизвестный товар - по штрихкоду)
        /// </summary>
        public decimal BD_GetSumArticle(SQLiteConn conn, int taskId, string article, string barcode)
        {
            // With an empty article the sum covers rows that have no article and the same barcode;
            // otherwise it covers rows of the article.
            return WithConn(conn, c => string.IsNullOrEmpty(article)
                ? c.ScalarDecimal("SELECT SUM(quantity_scan * quantity_barcode) FROM log WHERE task_id = @p0 AND IFNULL(article, '') = '' AND barcode = @p1", taskId, barcode)
                : c.ScalarDecimal("SELECT SUM(quantity_scan * quantity_barcode) FROM log WHERE task_id = @p0 AND article = @p1", taskId, article));
        }

        /// <summary>
        /// Сумма журнала задания
        /// </summary>
        public decimal BD_SumLog(int taskId)
        {
            // Rows without a price count as 0 in the sum.
            return WithConn(null, c => c.ScalarDecimal("SELECT SUM(quantity_scan * quantity_barcode * IFNULL(price, 0)) FROM log WHERE task_id = @p0", taskId));
        }

        /// <summary>
        /// Сумма журнала текущего задания по артикулу; exceptTime - без строки с этим временем сканирования
        /// (изменяемой)
        /// </summary>
        public decimal BD_CardSums(string article, DateTime? exceptTime = null)
        {
            // A null exceptTime keeps every row; otherwise the row with that scan time is left
            // out.
            return WithConn(null, c => c.ScalarDecimal("SELECT SUM(quantity_scan * quantity_barcode * IFNULL(price, 0)) FROM log "
                + "WHERE task_id = @p0 AND article = @p1 AND (@p2 IS NULL OR DateScan != @p2)", TaskId, article, exceptTime));
        }

        /// <summary>
        /// quantity - в журнале по артикулу (без строк по условию addSql и строки со временем exceptTime)
        /// плюс новое scanQty * barcodeQty, quantityFull - по спецификации; true - план превышен
        /// </summary>
        public bool IsQuantityExeedBD(SQLiteConn conn, int taskId, string article, decimal scanQty, decimal barcodeQty,
            out decimal quantity, out decimal quantityFull, string addSql = "", DateTime? exceptTime = null)
        {
            // The first value sums the log with the given filters, and addSql is appended to its
            // WHERE clause; the second is the spec plan.
            decimal[] res = WithConn(conn, c => new[]
            {
                c.ScalarDecimal("SELECT SUM(quantity_scan * quantity_barcode) FROM log WHERE task_id = @p0 AND article = @p1 "
                    + "AND (@p2 IS NULL OR DateScan != @p2)" + addSql, taskId, article, exceptTime),
                c.ScalarDecimal("SELECT SUM(quantity) FROM spec WHERE task_id = @p0 AND article = @p1", taskId, article)
            });
            // Example: a log sum of 4 plus 2 scans of a 6-piece barcode gives 16; with a plan of
            // 12 the result is true.
            quantity = res[0] + scanQty * barcodeQty;
            quantityFull = res[1];
            return quantity > quantityFull;
        }
        #endregion

        #region Вложения
        public IEnumerable<ListItem> GetInsDocs(int taskId)
        {
            // Each item's Value holds the full path, which BD_DeleteTask reads back; the file name
            // is passed as the second argument.
            return WithConn(null, c => c.Query("SELECT path FROM insertions WHERE task_id = @p0 ORDER BY rowid",
                r => new Smt_Insertions { path = GetStr(r, "path") }, taskId))
                .Select(i => new ListItem(i.path, Path.GetFileName(i.path))).ToList();
        }

        public void InsertionDocNew(string path, int taskId)
        {
            // OR IGNORE makes a conflicting insert a no-op instead of an error.
            WithConn(null, c => c.Execute("INSERT OR IGNORE INTO insertions (task_id, path) VALUES (@p0, @p1)", taskId, path));
        }

        public void InsertionDocDelete(string path, int taskId)
        {
            // The row is removed first, then the file on the device.
            WithConn(null, c => c.Execute("DELETE FROM insertions WHERE task_id = @p0 AND path = @p1", taskId, path));
            DeleteFile(path);
        }

        static void DeleteFile(string path)
        {
            // A missing file is skipped.
            if (File.Exists(path))
                File.Delete(path);
        }
        #endregion
    }
}
