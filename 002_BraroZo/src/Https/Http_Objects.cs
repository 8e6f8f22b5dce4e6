/*
 * Defines one request object per server call. Each constructor passes Initialize a title, a path,
 * optional query values, an optional JSON body and the HTTP method, and SaveResult turns the JSON
 * reply into OutData. Some replies also change shared state: login writes tokens onto the
 * connection, and goods and card replies go into the local SQLite tables through MainModel. The
 * two paged objects keep a cursor in LastArticle, so SaveResult and ReFillData must alternate to
 * walk a list 100 rows at a time.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using Newtonsoft.Json;
using BraroZo.DataBase;

namespace BraroZo.Https
{
    public class Http_PostLogin_Obj : Http_Obj  // Вход на сервер
    {
        public DataOutLogin OutData { get; private set; }  // Выходные данные

        public Http_PostLogin_Obj(DataInLogin logData)
        {
            // The body is the login data serialized to JSON; the trailing false is passed the same
            // way by the mark check.
            Initialize("Вход на сервер", "/api/auth/login", null, JsonConvert.SerializeObject(logData), HttpMethod.Post, false);
        }

        public override void SaveResult(string jsonResult, HttpsConnection http_Conn, MainModel model, SQLiteConn conn)
        {
            // The reply is kept in OutData and its tokens and full data are copied onto the shared
            // connection object, so they outlive this request object.
            OutData = (DataOutLogin)JsonConvert.DeserializeObject(jsonResult, typeof(DataOutLogin));
            http_Conn.Token = OutData.token;
            http_Conn.Refresh_token = OutData.refresh_token;
            http_Conn.LoginFullData = OutData;
        }
    }

    public class Http_PostLogout_Obj : Http_Obj  // Выход
    {
        public Http_PostLogout_Obj()
        {
            Initialize("Выход", "/api/auth/logout", null, null, HttpMethod.Post);
        }
    }

    public class Http_GetRegTsd_Obj : Http_Obj  // Проверка регистрации ТСД
    {
        public DataRegTsd OutData { get; private set; }  // Выходные данные

        public Http_GetRegTsd_Obj(string tsdID)
        {
            // The device id is placed in the path as given; the reply describes that device's
            // registration.
            Initialize("Проверка регистрации ТСД", $"/api/tsd/{tsdID}", null, null, HttpMethod.Get);
        }

        public override void SaveResult(string jsonResult, HttpsConnection http_Conn, MainModel model, SQLiteConn conn)
        {
            OutData = (DataRegTsd)JsonConvert.DeserializeObject(jsonResult, typeof(DataRegTsd));
        }
    }

    public class Http_GetTask_Obj : Http_Obj  // Чтение задания
    {
        public DataTask OutData { get; private set; }  // Выходные данные

        public Http_GetTask_Obj(int taskId)
        {
            // The task id goes into the path; the reply is one task.
            Initialize("Чтение задания", $"/api/tasks/{taskId}", null, null, HttpMethod.Get);
        }

        public override void SaveResult(string jsonResult, HttpsConnection http_Conn, MainModel model, SQLiteConn conn)
        {
            OutData = (DataTask)JsonConvert.DeserializeObject(jsonResult, typeof(DataTask));
        }
    }

    public class Http_GetTaskTypesEx_Obj : Http_Obj  // Чтение типов заданий с частями
    {
        public DataTaskTypeEx[] OutData { get; private set; }  // Выходные данные

        public Http_GetTaskTypesEx_Obj()
        {
            Initialize("Чтение типа задания", "/api/tasktypes", null, null, HttpMethod.Get);
        }

        public override void SaveResult(string jsonResult, HttpsConnection http_Conn, MainModel model, SQLiteConn conn)
        {
            // The reply is an array of task types with their parts.
            OutData = (DataTaskTypeEx[])JsonConvert.DeserializeObject(jsonResult, typeof(DataTaskTypeEx[]));
        }
    }

    public class Http_GetTaskState_Obj : Http_Obj  // Чтение состояния задания
    {
        public TaskState OutData { get; private set; }  // Выходные данные

        public Http_GetTaskState_Obj(int taskId)
        {
            // Reads only the state of the task, not the whole task.
            Initialize("Чтение состояния задания", $"/api/tasks/{taskId}/state", null, null, HttpMethod.Get);
        }

        public override void SaveResult(string jsonResult, HttpsConnection http_Conn, MainModel model, SQLiteConn conn)
        {
            OutData = (TaskState)JsonConvert.DeserializeObject(jsonResult, typeof(TaskState));
        }
    }

    public class Http_PutTaskState_Obj : Http_Obj  // Смена состояния задания
    {
        public Http_PutTaskState_Obj(int taskId, StateTask state, string endtime, string tsdId)
        {
            // The device id goes in the query, while the body carries the new state as its integer
            // value together with the end time string.
            Dictionary<string, string> query = new Dictionary<string, string>();
            query.Add("tsd_id", tsdId);
            var stateEx = new TaskStateEx() { status = (int)state, endtime = endtime };
            Initialize("Смена состояния задания", $"/api/tasks/{taskId}/state", query, JsonConvert.SerializeObject(stateEx), HttpMethod.Put);
        }
    }

    public class Http_GetCard_Obj : Http_ObjWithNoContent  // Чтение карточки товара (204 - не найдена)
    {
        public DataCardEx OutData { get; private set; }  // Выходные данные

        public Http_GetCard_Obj(string barcodeOrArticle, string storeId)
        {
            Dictionary<string, string> query = new Dictionary<string, string>();
            query.Add("store_id", storeId);
            // The barcode or article is escaped so it stays one path segment; for example "A/1" is
            // sent as "A%2F1".
            Initialize("Чтение карточки товара", "/api/cards/" + Uri.EscapeDataString(barcodeOrArticle), query, null, HttpMethod.Get);
        }

        public override void SaveResult(string jsonResult, HttpsConnection http_Conn, MainModel model, SQLiteConn conn)
        {
            // The base class handles the 204 case; a found card is deserialized here.
            OutData = (DataCardEx)JsonConvert.DeserializeObject(jsonResult, typeof(DataCardEx));
        }
    }

    public class Http_GetPriceEx_Obj : Http_GetPrice_Obj  // Чтение цены товара со старой ценой и типом ценника
    {
        public DataPice OutData { get; private set; }  // Выходные данные

        public Http_GetPriceEx_Obj(string article, string storeId)
        : base(article, storeId)
        { }

        public override void SaveResult(string jsonResult, HttpsConnection http_Conn, MainModel model, SQLiteConn conn)
        {
            // This class's OutData is filled first, then the base class handles the same JSON as
            // well.
            OutData = (DataPice)JsonConvert.DeserializeObject(jsonResult, typeof(DataPice));
            base.SaveResult(jsonResult, http_Conn, model, conn);
        }
    }

    public class Http_GetGoods_Obj : Http_Obj  // Чтение остатка товара
    {
        public DataGoods OutData { get; private set; }  // Выходные данные

        public Http_GetGoods_Obj(string article, string storeId)
        {
            Dictionary<string, string> query = new Dictionary<string, string>();
            query.Add("store_id", storeId);
            // Same escaping as the card path, with "/goods" appended after the article.
            Initialize("Чтение остатка товара", "/api/cards/" + Uri.EscapeDataString(article) + "/goods", query, null, HttpMethod.Get);
        }

        public override void SaveResult(string jsonResult, HttpsConnection http_Conn, MainModel model, SQLiteConn conn)
        {
            OutData = (DataGoods)JsonConvert.DeserializeObject(jsonResult, typeof(DataGoods));
            // The local base is updated only when both a model and a connection are passed;
            // otherwise the reply is only kept in OutData.
            if (conn != null && model != null)
            {
                model.BD_UpdateGoods(conn, new DataGoods[] { OutData });
            }
        }
    }

    /// <summary>
    /// Запрос карточек по разделам классификатора (постранично)
    /// </summary>
    public class Http_GetCards_ObjPart : Http_ObjPart  // Чтение карточек товаров
    {
        /// <summary>
        /// The tree list is built once from the given sections, and ReFillData then builds the
        /// first page's query with no last_article.
        /// </summary>
        public Http_GetCards_ObjPart(string[] trees)
        {
            _treeData = CreateTreeData(trees);
            ReFillData();
        }

        /// <summary>
        /// Rebuilds the whole query each time, so it reflects the current LastArticle: empty on the
        /// first page and the last article of the previous page after SaveResult. Without this call
        /// between pages the same page would be requested again.
        /// </summary>
        public void ReFillData()
        {
            Dictionary<string, string> query = new Dictionary<string, string>();
            // An empty tree list drops the filter, so cards of all sections are requested.
            if (!string.IsNullOrEmpty(_treeData))
            {
                query.Add("class_tree_list", _treeData);
            }
            // Page size; AlreadyRead grows by at most this many per page.
            query.Add("size", "100");
            if (!string.IsNullOrEmpty(this.LastArticle))
            {
                query.Add("last_article", this.LastArticle);
            }
            Initialize("Чтение карточек товаров", "/api/cards", query, null, HttpMethod.Get);
        }

        public override void SaveResult(string jsonResult, HttpsConnection http_Conn, MainModel model, SQLiteConn conn)
        {
            DataCardList OutData = (DataCardList)JsonConvert.DeserializeObject(jsonResult, typeof(DataCardList));
            // Example: with total_items 250, pages of 100, 100 and 50 bring AlreadyRead to 100,
            // 200 and 250.
            AlreadyRead += OutData.cards.Length;
            // A missing total_items gives 0.
            CountCards = (!OutData.total_items.HasValue ? 0 : Convert.ToInt32(OutData.total_items));
            LastArticle = OutData.last_article;
            // The page is written through the static method with the given conn (a null conn makes
            // it open its own connection); isReplace true overwrites cards already stored.
            MainModel.BD_InsertCards(conn, OutData.cards, true);
        }
    }

    /// <summary>
    /// Запрос остатков по разделам классификатора (постранично)
    /// </summary>
    public class Http_GetGoods_ObjPart : Http_ObjPart  // Чтение остатков товаров
    {
        /// <summary>
        /// Store id kept for every page query, since ReFillData rebuilds the query from scratch.
        /// </summary>
        private string _storeId;

        public Http_GetGoods_ObjPart(string storeId, string[] trees)
        {
            _storeId = storeId;
            _treeData = CreateTreeData(trees);
            ReFillData();
        }

        public void ReFillData()
        {
            Dictionary<string, string> query = new Dictionary<string, string>();
            // Unlike the card list, the store id is always sent, even when empty.
            query.Add("store_id", _storeId);
            if (!string.IsNullOrEmpty(_treeData))
            {
                query.Add("class_tree_list", _treeData);
            }
            query.Add("size", "100");
            if (!string.IsNullOrEmpty(this.LastArticle))
            {
                query.Add("last_article", this.LastArticle);
            }
            Initialize("Чтение остатков товаров", "/api/goods", query, null, HttpMethod.Get);
        }

        public override void SaveResult(string jsonResult, HttpsConnection http_Conn, MainModel model, SQLiteConn conn)
        {
            DataGoodsList OutData = (DataGoodsList)JsonConvert.DeserializeObject(jsonResult, typeof(DataGoodsList));
            AlreadyRead += OutData.goods.Length;
            CountCards = (!OutData.total_items.HasValue ? 0 : Convert.ToInt32(OutData.total_items));
            LastArticle = OutData.last_article;
            // Each page's goods are written to the local base as soon as it arrives.
            model.BD_UpdateGoods(conn, OutData.goods);
        }
    }

    public class Http_GetMarkInfo_Obj : Http_Obj  // Проверка марки
    {
        public DataMarkInfo OutData { get; private set; }  // Выходные данные

        public Http_GetMarkInfo_Obj(string mark)
        {
            // The mark is escaped into the path like card ids and passes the same trailing false
            // as login.
            Initialize("Проверка марки", "/api/marks/" + Uri.EscapeDataString(mark), null, null, HttpMethod.Get, false);
        }

        public override void SaveResult(string jsonResult, HttpsConnection http_Conn, MainModel model, SQLiteConn conn)
        {
            OutData = (DataMarkInfo)JsonConvert.DeserializeObject(jsonResult, typeof(DataMarkInfo));
        }
    }

    public class Http_PostPriceCardPdf_Obj : Http_Obj  // Формирование ценников в PDF
    {
        public string[] OutData { get; private set; }  // Выходные данные: ссылки на PDF файлы

        public Http_PostPriceCardPdf_Obj(string storeId, int designId, DataPriceCardLabel[] labels)
        {
            Dictionary<string, string> query = new Dictionary<string, string>();
            query.Add("store_id", storeId);
            query.Add("design_id", designId.ToString());
            // Store and design go in the query as text; the labels are sent as a JSON array in the
            // body.
            Initialize("Формирование ценников", "/api/labels/pdf", query, JsonConvert.SerializeObject(labels), HttpMethod.Post);
        }

        public override void SaveResult(string jsonResult, HttpsConnection http_Conn, MainModel model, SQLiteConn conn)
        {
            // The reply is an array of strings, the links to the generated PDF files.
            OutData = (string[])JsonConvert.DeserializeObject(jsonResult, typeof(string[]));
        }
    }
}
