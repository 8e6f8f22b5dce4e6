/*
 * Describes HTTPS requests to the server and runs them, storing what comes back. Each request
 * class calls Initialize in its constructor to set a description, a relative path, query
 * parameters, an optional JSON body and an HTTP method. Http_Builder turns such an object into a
 * request: it takes the base URL and the token from the shared HttpsConnection, appends the query
 * and adds the body. It sends the request and blocks for the answer, then checks the status and
 * hands the response text to SaveAndCheckResult. That calls the subclass's SaveResult, which
 * deserializes the text with Newtonsoft.Json and writes the data through MainModel or an SQLite
 * connection. When the server reports an expired access token, the builder refreshes the tokens
 * and resends the request; the paged readers keep a cursor that their ReFillData must fold into
 * the query before each next call.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using Newtonsoft.Json;
using BraroZo.Core;
using BraroZo.DataBase;

namespace BraroZo.Https
{
    /// <summary>
    /// Хернюшка для обращения по https
    /// </summary>
    public class Http_GetLocations_Obj : Http_Obj  // Чтение мест хранения
    {
        /// <summary>
        /// Stays null until SaveResult runs, which happens only after a successful call with a
        /// non-empty body.
        /// </summary>
        public DataStore[] OutData { get; private set; }  // Выходные данные

        public Http_GetLocations_Obj()
        {
            // No query and no body; the optional arguments are left at their defaults, so the
            // token header is sent and a response body is expected.
            Initialize("Чтение мест хранения", "/api/stores", null, null, HttpMethod.Get);
        }


        public override void SaveResult(string jsonResult, HttpsConnection http_Conn, MainModel model, SQLiteConn conn)
        {
            // The deserialized array is kept on the object; when a model is passed in, the same
            // array is also written to the store table through it.
            this.OutData = (DataStore[])JsonConvert.DeserializeObject(jsonResult, typeof(DataStore[]));
            if (model != null)
            {
                model.InsertLocationsBD(OutData);
            }           
        }
    }

    public class Http_GetPricesLabelsURL_Obj : Http_Obj  // Чтение типов ценников и URL к ним
    {

        public Http_GetPricesLabelsURL_Obj()
        {
            Initialize("Чтение типов ценников и URL к ним", "/api/labels", null, null, HttpMethod.Get);
        }


        public override void SaveResult(string jsonResult, HttpsConnection http_Conn, MainModel model, SQLiteConn conn)
        {
            // The list is cleared first, so if deserialization throws, the model is left with no
            // price card list rather than the old one.
            model.PiceCards = null;
            DataPiceCard[] pricecards = (DataPiceCard[])JsonConvert.DeserializeObject(jsonResult, typeof(DataPiceCard[]));
            // A null deserialization result leaves the list null.
            model.PiceCards = pricecards?.OrderBy(e => e.pricecard_type).ToArray();
            // All stored price card files are removed before any download, even when the server
            // returns no cards, so the files on disk follow the latest list.
            Objects.PriceCardFile.DeleteAllPriceCardFiles();
            if (pricecards != null && pricecards.Length > 0)
            {
                foreach (DataPiceCard datapc in pricecards)
                {
                    // Only cards with design 0 get a file downloaded from their URL; cards with
                    // any other design value download nothing here.
                    if (datapc.pricecard_design == 0)
                    {
                        Objects.PriceCardFile.LoadPriceCardFileFromURL(datapc);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Запрос списка цен по разделу/дереву + чтение цен по списку артикулов
    /// </summary>
    public class Http_GetPrices_ObjPart : Http_ObjPart  // Чтение цен товаров
    {
        /// <summary>
        /// A negative value means no task filter: ReFillData then leaves task_id out of the query.
        /// </summary>
        private int _taskId;
        private string _storeId;

        public Http_GetPrices_ObjPart(int taskId, string storeId, string namePath, string[] trees)
        {
            _taskId = taskId;
            _storeId = storeId;
            _namePath = namePath;
            // The tree IDs are joined with commas; for example {"12","15"} becomes "12,15", and
            // null or an empty array gives an empty string, so no class_tree_list is sent.
            _treeData = CreateTreeData(trees);
            ReFillData();
        }
        /// <summary>
        /// Rebuilds the query so the next request targets the new store; AlreadyRead, CountCards
        /// and LastArticle are kept, so paging goes on from the current cursor.
        /// </summary>
        public void SetStoreId(string storeId)
        {
            _storeId = storeId;
            ReFillData();
        }

        /// <summary>
        /// Rebuilds the whole query from the current fields. SaveResult updates LastArticle but not
        /// the query, so the caller must call this between pages or the same page is requested
        /// again.
        /// </summary>
        public void ReFillData()
        {
            Dictionary<string, string> query = new Dictionary<string, string>();
            query.Add("store_id", this._storeId);
            // Zero is a real task ID and is sent; only negative values drop the filter.
            if (_taskId >= 0)
            {
                query.Add("task_id", _taskId.ToString());
            }
            if (!string.IsNullOrEmpty(_treeData))
            {
                query.Add("class_tree_list", _treeData);
            }
            query.Add("is_total_read", "true");
            // The page size is fixed at 100 records per request.
            query.Add("size", "100");
            // LastArticle starts empty, so the first request has no cursor. After a page, the
            // server's last_article is sent back so the next page starts after it.
            if (!string.IsNullOrEmpty(this.LastArticle))
            {
                query.Add("last_article", this.LastArticle);
            }
            Initialize("Чтение цен товаров", "/api/prices", query, null, HttpMethod.Get);
        }

        public override void SaveResult(string jsonResult, HttpsConnection http_Conn, MainModel model, SQLiteConn conn)
        {
            DataPiceList OutData = (DataPiceList)JsonConvert.DeserializeObject(jsonResult, typeof(DataPiceList));
            // Counts accumulate across pages; for example, pages of 100 and 37 prices leave
            // AlreadyRead at 137, which the caller can compare with CountCards.
            AlreadyRead += OutData.prices.Length;
            // A missing total_items gives 0, so CountCards is 0 both for an empty result and for a
            // server that does not report a total.
            CountCards = (!OutData.total_items.HasValue ? 0 : Convert.ToInt32(OutData.total_items));
            LastArticle = OutData.last_article;
            // A direct SQLite connection takes precedence over the model; with neither, the page
            // is only counted and the cursor advanced.
            if (conn != null)
            {
                MainModel.DB_UpdatePrice(conn, OutData.prices);
            }
            else if (model != null)
            {
                model.DB_UpdatePrice(OutData.prices);
            }
        }
    }
   
    public class Http_GetPriceLabelURL_Obj : Http_Obj  // Чтение типов ценников
    {
        public DataImage OutData { get; private set; }  // Выходные данные
        public Http_GetPriceLabelURL_Obj(int pricecard_type)
        {
            // The card type goes into the path, so type 3 requests /api/labels/3; the answer is
            // only kept in OutData and nothing is written elsewhere.
            Initialize("Чтение ценника", string.Format("/api/labels/{0}", pricecard_type), null, null, HttpMethod.Get);
        }


        public override void SaveResult(string jsonResult, HttpsConnection http_Conn, MainModel model, SQLiteConn conn)
        {
            OutData = (DataImage)JsonConvert.DeserializeObject(jsonResult, typeof(DataImage));
        }
    }

    public class Http_GetPrice_Obj : Http_Obj  // Чтение цены товара
    {
        private string _article;
        private string _storeId;
        public decimal Price { get; private set; }                     // Цена товара (после запроса)

        public Http_GetPrice_Obj(string article, string storeId)
        {
            // The store must be set before Initialize(article), because Initialize copies _storeId
            // into the query.
            _storeId = storeId;
            Initialize(article);
        }

        /// <summary>
        /// Can be called again to reuse the object for another article at the same store; it
        /// replaces the path, the query and the remembered article.
        /// </summary>
        public void Initialize(string article)
        {
            this._article = article;
            Dictionary<string, string> query = new Dictionary<string, string>();
            query.Add("store_id", this._storeId);
            // For example, article "A1" and store "7" give /api/cards/A1/prices?store_id=7.
            Initialize("Чтение цены товара", string.Format("/api/cards/{0}/prices", article), query, null, HttpMethod.Get);
        }

        public override void SaveResult(string jSonResult, HttpsConnection http_Conn, MainModel model, SQLiteConn conn)
        {
            DataPice OutData = (DataPice)JsonConvert.DeserializeObject(jSonResult, typeof(DataPice));
            // A missing price becomes 0, so Price alone cannot tell a zero price from an absent
            // one.
            Price = (!OutData.price.HasValue ? decimal.Zero : Convert.ToDecimal(OutData.price));
            // The price is written only when an SQLite connection is passed; the model argument is
            // not used here.
            if (conn != null)
            {
                // A one-element array lets the same batch price update used for price pages be
                // reused, with the article taken from the request rather than from the response.
                var priceEx = new DataPiceEx[] { new DataPiceEx() { article = _article,
                                                                    price = OutData.price,
                                                                    old_price = OutData.old_price,
                                                                    pricecard_type = OutData.pricecard_type}
                                                };
                MainModel.DB_UpdatePrice(conn, priceEx);
            }
        }
    }


    public class Http_GetTaskSpec_ObjPart : Http_Obj  // Чтение спецификации задания по ID-шнику
    {
        private int _taskId;
        /// <summary>
        /// Zero means no page has been read yet; it is also the value after a response without
        /// last_spec_id.
        /// </summary>
        public int LastSpecId { get; private set; }

        public int AlreadyReaded { get; private set; }

        public int CountSpec { get; private set; }

        public Http_GetTaskSpec_ObjPart(int task_id)
        {
            this._taskId = task_id;
            ReFillData();
        }
        /// <summary>
        /// Rebuilds the query from LastSpecId; like the price reader, it must be called after each
        /// SaveResult to move to the next page.
        /// </summary>
        public void ReFillData()
        {
            Dictionary<string, string> query = new Dictionary<string, string>();
            // The first call sends is_total_read=false and no cursor; after a page ending at spec
            // 540 it sends is_total_read=true and last_spec_id=540.
            query.Add("is_total_read", LastSpecId > 0 ? "true" : "false");
            query.Add("size", "100");
            if (LastSpecId > 0)
            {
                query.Add("last_spec_id", LastSpecId.ToString());
            }
            Initialize("Чтение спецификации задания", string.Format("/api/tasks/{0}/spec", _taskId), query, null, HttpMethod.Get);
        }
        public override void SaveResult(string jsonResult, HttpsConnection http_Conn, MainModel model, SQLiteConn conn)
        {
            DataTaskSpec OutData = (DataTaskSpec)JsonConvert.DeserializeObject(jsonResult, typeof(DataTaskSpec));
            AlreadyReaded += OutData.spec.Length;
            CountSpec = !OutData.total_items.HasValue ? 0 : Convert.ToInt32(OutData.total_items);
            // A missing last_spec_id resets the cursor to 0, so the next ReFillData would build
            // the first-page query again.
            LastSpecId = (!OutData.last_spec_id.HasValue ? 0 : Convert.ToInt32(OutData.last_spec_id));
            // Data is written only when a model is given, yet both writes go through the static
            // methods with the conn argument; the cards are inserted before the spec rows that
            // list them.
            if (model != null)
            {
                MainModel.BD_InsertCards(conn
                                        , OutData.spec
                                        , true);
                MainModel.BD_InsertSpec(conn, _taskId, OutData.spec);

            }
        }
    }

    public class Http_GetTasks_Obj : Http_Obj  // Получение списка задний из HTTPS сервера
    {
        public DataTaskEx OutData { get; private set; }  // Выходные данные

        public Http_GetTasks_Obj(TasksReq tasksReq)
        {
            // The query parameters come entirely from the TasksReq object passed in; the result is
            // only kept in OutData.
            Initialize("Чтение списка заданий", "/api/tasks", tasksReq.GetQuery(), null, HttpMethod.Get);
        }


        public override void SaveResult(string jsonResult, HttpsConnection http_Conn, MainModel model, SQLiteConn conn)
        {
            OutData = (DataTaskEx)JsonConvert.DeserializeObject(jsonResult, typeof(DataTaskEx));
        }

    }

    public class Http_GetTaskTypes_Obj : Http_Obj // Чтение типов заданий
    {
        public DataTaskType[] OutData { get; private set; }  // Выходные данные
        /// <summary>
        /// True both before any response and when the server returns an empty list.
        /// </summary>
        public bool IsEmptyTypes => OutData == null || OutData.Length == 0;


        public Http_GetTaskTypes_Obj()
        {
            Initialize("Чтение типов заданий", "/api/tasktypes", null, null, HttpMethod.Get);
        }


        public override void SaveResult(string jsonResult, HttpsConnection http_Conn, MainModel model, SQLiteConn conn)
        {
            OutData = (DataTaskType[])JsonConvert.DeserializeObject(jsonResult, typeof(DataTaskType[]));
            if (model != null)
            {
                model.BD_InsertTaskTypes(this.OutData);
                // The flag is set after the insert, so it becomes true only when the insert did
                // not throw.
                model.IsTaskTypeRereaded = true;
            }          
        }
    }

    public class Http_GetVers_Obj : Http_Obj // Тестовый запрос версии HTTPS сервера
    {
        public Http_GetVers_Obj()
        {
            // There is no SaveResult override, so the answer is discarded; the call still fails on
            // an error status or, except for 204, on an empty body.
            Initialize("Запрос версии HTTPS сервера", "/version", null, null, HttpMethod.Get);
        }
    }

    public class Http_GetWeightBCPrefs_Obj : Http_Obj
    {
        public Http_GetWeightBCPrefs_Obj()
        {
            // Asks for the weight-barcode prefix definitions; SaveResult stores them when the list
            // is not empty.
            Initialize("Чтение префиксов весового штрихкода", "/api/bardef", null, null, HttpMethod.Get);
        }


        public override void SaveResult(string jsonResult, HttpsConnection http_Conn, MainModel model, SQLiteConn conn)
        {
            DataBarDef[] barDefs = (DataBarDef[])JsonConvert.DeserializeObject(jsonResult, typeof(DataBarDef[]));
            // A null or empty list leaves the stored prefixes unchanged instead of clearing them.
            if (barDefs != null && barDefs.Length > 0)
            {
                if (conn != null)
                {
                    // As with prices, a direct SQLite connection takes precedence over the model.
                    MainModel.BD_SaveWeightBCPrefs(conn, barDefs.ToList());
                }
                else if (model != null)
                {
                    model.BD_SaveWeightBCPrefs(barDefs.ToList());
                }
            }            
        }
    }

    /// <summary>
    /// Объект для работы с https протоколом
    /// </summary>
    public class Http_Obj
    {
        /// <summary>
        /// Адрес запроса
        /// </summary>
        public string AddURL { get; private set; }

        /// <summary>
        /// Тело запроса
        /// </summary>
        public Dictionary<string, string> QueryData { get; private set; }

        /// <summary>
        /// Файл на отправку
        /// </summary>
        public string JSon { get; private set; }

        /// <summary>
        /// Файл на отправку (если файл боьше дозволенного лимита)
        /// </summary>
        public MultipartFormDataContent MultiContent { get; set; }

        /// <summary>
        ///Метод
        /// </summary>
        public HttpMethod Method { get; private set; }

        /// <summary>
        /// Описание запроса
        /// </summary>
        public string Description { get; private set; }

        /// <summary>
        /// Аутентификация запроса
        /// </summary>
        public bool IsWithHeader { get; private set; }
        /// <summary>
        ///Получить ответ запроса
        /// </summary>
        public bool IsGetResponse { get; private set; }

        /// <summary>
        /// Требования на прерывание запроса
        /// </summary>
        public bool IsBreak { get; protected set; }


        /// <summary>
        /// Заполнение запроса
        /// </summary>
        /// <param name="description">Описание запроса</param>
        /// <param name="addURL">Адрес запроса</param>
        /// <param name="queryData">Тело запроса</param>
        /// <param name="jSon">Файл на отправку</param>
        /// <param name="method">Метод</param>
        /// <param name="isWithHeader">Аутентификация запроса</param>
        /// <param name="isGetResponse">Получить ответ запроса</param>
        protected void Initialize(string description, string addURL, Dictionary<string, string> queryData, string jSon, HttpMethod method, bool isWithHeader = true, bool isGetResponse = true)
        {
            // Overwrites every request field except MultiContent and IsBreak, so a multipart body
            // set earlier survives a later Initialize.
            this.Description = description;
            this.AddURL = addURL;
            this.QueryData = queryData;
            this.JSon = jSon;
            this.Method = method;
            this.IsWithHeader = isWithHeader;
            this.IsGetResponse = isGetResponse;
        }

        public void SaveAndCheckResult(string jSonResult, HttpsConnection http_Conn, MainModel model = null, SQLiteConn conn = null)
        {
            // SaveResult runs only for a non-empty answer and a non-null connection; a 204 answer,
            // or a request with isGetResponse false, yields an empty string and is never parsed.
            if (!String.IsNullOrEmpty(jSonResult) && http_Conn != null)
            {
                SaveResult(jSonResult, http_Conn, model, conn);
            }
        }

        /// <summary>
        /// Сохранение и Анализ ответа структуры и ответа https сервера
        /// </summary>
        /// <param name="jSonResult">Результат запроса</param>
        /// <param name="http_Conn">Https подключение</param>
        public virtual void SaveResult(string jSonResult, HttpsConnection http_Conn, MainModel model = null, SQLiteConn conn = null)
        {
        }
    }

    /// <summary>
    /// Запрос списка цен по разделу/дереву + чтение цен по списку артикулов
    /// </summary>
    public class Http_ObjPart : Http_Obj
    {
        /// <summary>
        /// The path name is kept here for the subclasses.
        /// </summary>
        protected string _namePath = default;
        protected string _treeData;
        /// <summary>
        /// AlreadyRead, CountCards and LastArticle are the paging state the subclasses update in
        /// SaveResult.
        /// </summary>
        public int AlreadyRead { get; protected set; }
        public int CountCards { get; protected set; }
        public string LastArticle { get; protected set; } = String.Empty;
        /// <summary>
        /// Joins the IDs with commas and no spaces; {"3","8","11"} becomes "3,8,11", and null or an
        /// empty array yields "".
        /// </summary>
        protected string CreateTreeData(string[] trees)
        {
            string tData = String.Empty;
            if (trees != null && trees.Length > 0)
            {
                foreach (string treeID in trees)
                {
                    // The comma is added only once something has been written, so no leading comma
                    // appears.
                    if (!String.IsNullOrEmpty(tData))
                        tData += ",";
                    tData += treeID;
                }
            }

            return tData;
        }
    }

    /// <summary>
    /// Объект для работы с https протоколом
    /// </summary>
    public class Http_ObjWithNoContent : Http_Obj
    {
        /// <summary>
        /// Аутентификация запроса
        /// </summary>
        public bool IsNoContent { get; set; }
    }

    /// <summary>
    /// Строитель запросов
    /// </summary>
    public class Http_Builder
    {
        /// <summary>
        /// Сообщения об просроченности ReFresh token - в этом случае надо делать новый запрос логина
        /// </summary>
        protected const string REFRESH_TOKEN_ERR = "Refresh token was expired";
        /// <summary>
        /// Сообщения об просроченности токена - в этом случае, нужно повторить запрос с refreshToken
        /// </summary>
        protected const string ACCESS_TOKEN_ERR = "Access token was expired";

        /// <summary>
        /// The connection holds the URL and the tokens; the properties below forward to it, so a
        /// token refreshed here is seen by everything that shares the connection.
        /// </summary>
        private HttpsConnection _http_conn;
        private MainModel _model;
        private SQLiteConn _sql_conn;

        /// <summary>
        /// Адрес запроса
        /// </summary>
        protected string URL { get { return _http_conn.URL; } set { _http_conn.URL = value; } }
        /// <summary>
        /// Токен для авторизации запросов
        /// </summary>
        protected string Token { get { return _http_conn.Token; } set { _http_conn.Token = value; } }
        /// <summary>
        /// Refresh токен для повторного запроса токена
        /// <para>Живет сутки</para>
        /// </summary>
        protected string Refresh_token { get { return _http_conn.Refresh_token; } set { _http_conn.Refresh_token = value; } }
        /// <summary>
        /// Данные для логина, запрашиваемые вручную при первом и последующих входах
        /// </summary>
        protected DataInLogin LogData { get { return _http_conn.LogData; } set { _http_conn.LogData = value; } }
        /// <summary>
        /// Полученные токены и права при первом и последующих логинах
        /// </summary>
        protected DataOutLogin LoginFullData { get { return _http_conn.LoginFullData; } set { _http_conn.LoginFullData = value; } }
        /// <summary>
        /// Контроллер обмена
        /// </summary>
        public HttpClient Client { get; private set; }

        /// <summary>
        /// Конструктор
        /// </summary>
        public Http_Builder(HttpsConnection http_conn, MainModel model, SQLiteConn sql_conn = null)
        {
            // The model and the SQLite connection are passed on to every SaveResult; either may be
            // null, and each request class decides what it does then.
            _http_conn = http_conn;
            _model = model;
            _sql_conn = sql_conn;
        }

        /// <summary>
        /// Получить ответ
        /// </summary>
        public void GetResponse(Http_Obj inObj)
        {
            // GetData throws on any failure, so SaveAndCheckResult runs only after a successful
            // exchange.
            string jSON = GetData(inObj);
            inObj.SaveAndCheckResult(jSON, _http_conn, _model, _sql_conn);
        }

        /// <summary>
        /// Wraps any failure in an exception naming the request description and keeps the original
        /// as the inner exception.
        /// </summary>
        public void GetResponseEx(Http_Obj inObj)
        {
            try
            {
                GetResponse(inObj);
            }
            catch (Exception ex)
            {
                throw new Exception($"Ошибка обращения к серверу. Запрос \"{inObj.Description}\"", ex);
            }
        }

        /// <summary>
        /// Получить результат обращения к https сервера
        /// </summary>
        /// <param name="http_Obj">Входные данные</param>
        /// <returns>Json ответ</returns>
        private string GetData(Http_Obj http_Obj)
        {
            // The request message is built before the client; on a retry, GetData calls itself and
            // builds a fresh message, because an HttpRequestMessage cannot be sent twice and the
            // new token must go in the header.
            HttpRequestMessage body = CreateRequestBody(http_Obj);
            // Each call creates its own client and disposes of it at the end; the Client property
            // points at it only while the call runs.
            using (Client = HTTPReqBase.CreateHttpClient())
            {
                try
                {
                    Task<HttpResponseMessage> response = Client.SendAsync(body);
                    // Blocks on the task; server error texts raised by AnalyseResult come through
                    // here as exception messages and are matched below.
                    return AnalyseResult(http_Obj, response.Result, http_Obj.IsGetResponse);
                }
                catch (Exception ex)
                {
                    // The message is matched by text; after the tokens are refreshed, the whole
                    // request is rebuilt and sent again.
                    if (ex.Message.Contains(ACCESS_TOKEN_ERR))
                    {
                        RefreshToken();
                        return GetData(http_Obj);
                    }
                    else if (ex.Message.Contains("No address associated with hostname"))
                    {
                        throw new Exception("URL сервера неверен, либо отсутствует доступ к серверу!");
                    }
                    else
                        throw;
                }
                finally
                {
                    // Cleared in every case, so Client is null outside a running request.
                    Client = null;
                }
            }
        }

        /// <summary>
        /// Создание тела запроаса
        /// </summary>
        /// <param name="http_Obj">Входящие данные запроса</param>
        /// <returns>Тело запроса</returns>
        private HttpRequestMessage CreateRequestBody(Http_Obj http_Obj)
        {
            // The URI starts without a query; it is replaced below when query parameters are
            // given.
            HttpRequestMessage req = new HttpRequestMessage()
            {
                RequestUri = new Uri(URL + http_Obj.AddURL),
                Method = http_Obj.Method
            };
            if (http_Obj.QueryData != null)
            {
                UriBuilder uriBuilder = new UriBuilder(URL + http_Obj.AddURL);
                Uri absoluteUri;
                // When the full URL parses as absolute, the builder is created from the parsed Uri
                // rather than from the raw string.
                if (Uri.TryCreate((URL + http_Obj.AddURL), UriKind.Absolute, out absoluteUri))
                {
                    uriBuilder = new UriBuilder(absoluteUri);
                }

                // Any query already in the path is parsed first, so its parameters are kept and
                // the new ones are appended; the collection's ToString URL-encodes the values.
                NameValueCollection query = HttpUtility.ParseQueryString(uriBuilder.Query);
                // Parameters follow the dictionary's order; for example
                // {"store_id":"7","size":"100"} becomes ?store_id=7&size=100.
                for (int i = 0; i < http_Obj.QueryData.Count; i++)
                {
                    query.Add(http_Obj.QueryData.Keys.ElementAt(i), http_Obj.QueryData.Values.ElementAt(i));
                }
                uriBuilder.Query = query.ToString();

                string url = uriBuilder.ToString();

                req.RequestUri = new Uri(url);
            }

            

            string[] token = null;
            if (http_Obj.IsWithHeader)
            {
                // Authenticated requests carry the access token in a header named "token";
                // requests built with isWithHeader false send no token.
                token = new string[] { "token", Token };
            }
            if (token != null && token.Length >= 2)
                req.Headers.Add(token[0], token[1]);
            // A JSON body takes precedence: when both JSON and MultiContent are set, only the JSON
            // is sent.
            if (!String.IsNullOrEmpty(http_Obj.JSon))
            {
                //  формируем данные для отправки
                HttpContent tmContent = new StringContent(http_Obj.JSon,
                                                        Encoding.UTF8,
                                                        "application/json");
                req.Content = tmContent;
            }
            else if (http_Obj.MultiContent != null)
            {
                req.Content = http_Obj.MultiContent;
            }

            return req;
        }

        /// <summary>
        /// Проверка ответа на запрос
        /// </summary>
        /// <param name="response">Ответ</param>
        /// <param name="isGetResponse">Надо ли соблюдать результат ответа</param>
        /// <returns>Json ответ</returns>
        private string AnalyseResult(Http_Obj http_Obj, HttpResponseMessage response, bool isGetResponse)
        {
            string jSon = String.Empty;
            if (response.IsSuccessStatusCode)
            {
                // The body is read on every success, even when the caller does not want it.
                string jsonResponce = response.Content.ReadAsStringAsync().Result;
                // With isGetResponse false, any success returns an empty string whatever the body
                // holds.
                if (isGetResponse)
                {
                    // For a 204 on a no-content request, the flag is set and an empty result is
                    // returned, so SaveResult is skipped.
                    if (response.StatusCode == HttpStatusCode.NoContent && http_Obj != null && http_Obj is Http_ObjWithNoContent)
                    {
                        ((Http_ObjWithNoContent)http_Obj).IsNoContent = true;
                        return String.Empty;
                    }
                    // Any other empty body counts as an error, except for a plain 204.
                    if (!String.IsNullOrEmpty(jsonResponce))
                    {
                        jSon = jsonResponce;
                    }
                    else if (response.StatusCode != HttpStatusCode.NoContent)
                        throw new Exception("Пустой ответ");
                }
            }
            else
            {
                // On failure the body is read as an error object; a body that fails to parse is
                // ignored. When the object is present, its error text becomes the exception
                // message that GetData checks for an expired access token.
                DataOutError outData = null;
                try
                {
                    outData = (DataOutError)JsonConvert.DeserializeObject(response.Content.ReadAsStringAsync().Result, typeof(DataOutError));
                }
                catch { }
                if (outData != null)
                    throw new Exception(outData.error);
                // Without a readable error object, this throws an HttpRequestException that
                // carries the status code.
                response.EnsureSuccessStatusCode();
                throw new Exception("Ошибка запроса");
            }

            return jSon;
        }

        /// <summary>
        /// Обновление токена авторизации
        /// </summary>
        protected void RefreshToken()
        {
            HttpRequestMessage req = new HttpRequestMessage();
            string addURL = "/api/auth/token";
            // Uses the same base URL as normal requests, with a fixed token path.
            req.RequestUri = new Uri(URL + addURL);
            req.Method = HttpMethod.Get;
            // The refresh token, not the access token, goes into the "token" header.
            req.Headers.Add("token", Refresh_token);

            using (HttpClient oClient = HTTPReqBase.CreateHttpClient())
            {
                Task<HttpResponseMessage> response = oClient.SendAsync(req);

                try
                {
                    // A null request object skips the no-content branch; an expired refresh token
                    // also ends up in the exception below, and no new login is attempted here.
                    string jSOn = AnalyseResult(null, response.Result, true);
                    DataOutToken outToken = (DataOutToken)JsonConvert.DeserializeObject(jSOn, typeof(DataOutToken));
                    if (outToken != null)
                    {
                        // Both tokens are replaced together in the shared connection, so the
                        // retried request reads the new access token.
                        Token = outToken.token;
                        Refresh_token = outToken.refresh_token;
                    }
                }
                catch (Exception ex)
                {
                    throw new Exception("Ошибка обновления токена.", ex);
                }
            }
        }
    }

    /// <summary>
    /// Регистрация ТСД
    /// </summary>
    public class Http_PostTsdReg_Obj : Http_Obj
    {
        /// <summary>
        /// Выходные данные
        /// </summary>
        public DataOutRegTsd OutData { get; private set; }

        public Http_PostTsdReg_Obj()
        {
            // The registration data is serialized when the object is built, so later changes to
            // TsdRegData are not sent by this instance.
            Initialize("Регистрация ТСД", "/api/tsd", null, JsonConvert.SerializeObject(MainActivity.TsdRegData), HttpMethod.Post);
        }

        public override void SaveResult(string jsonResult, HttpsConnection http_Conn, MainModel model, SQLiteConn conn)
        {
            OutData = (DataOutRegTsd)JsonConvert.DeserializeObject(jsonResult, typeof(DataOutRegTsd));
        }
    }

    /// <summary>
    /// Получение компонентов типов заданий
    /// </summary>
    public class Http_GetTaskPart_Obj : Http_Obj
    {
        /// <summary>
        /// Выходные данные
        /// </summary>
        public DataTaskPart[] OutData { get; private set; }

        public Http_GetTaskPart_Obj()
        {
            Initialize("Запрос компонентов типов заданий", "/api/taskpart", null, null, HttpMethod.Get);
        }

        public override void SaveResult(string jsonResult, HttpsConnection http_Conn, MainModel model, SQLiteConn conn)
        {
            // The parts are kept in OutData and, when a model is passed, also written through it.
            OutData = (DataTaskPart[])JsonConvert.DeserializeObject(jsonResult, typeof(DataTaskPart[]));
            if (model != null)
            {
                model.BD_InsertTaskPart(OutData);
            }
        }
    }

    /// <summary>
    /// Отмена регистрация ТСД
    /// </summary>
    public class Http_DelRegTsd_Obj : Http_Obj
    {
        public Http_DelRegTsd_Obj(string tsdID)
        {
            // A DELETE that carries the registration data as a JSON body; the base SaveResult
            // ignores the answer.
            Initialize("Отмена регистрации ТСД", $"/api/tsd/{tsdID}", null, JsonConvert.SerializeObject(MainActivity.TsdRegData), HttpMethod.Delete);
        }
    }

    /// <summary>
    /// Запись файла вложения
    /// </summary>
    public class Http_PostTaskInsDoc_ObjPart : Http_Obj
    {
        private int _taskId;
        private string _fileName;

        /// <summary>
        /// Without a file name the object has no path or method until SetFile is called with one.
        /// </summary>
        public Http_PostTaskInsDoc_ObjPart(int taskId, string fileName = null)
        {
            _taskId = taskId;
            SetFile(fileName);
        }

        private void ReFillData()
        {
            // A blank name leaves the previous request data, including any earlier MultiContent,
            // in place.
            if (string.IsNullOrWhiteSpace(_fileName))
                return;

            // Only the bare file name is sent and used in the description; the full path is used
            // just to read the file.
            string fileNameWithoutPath = System.IO.Path.GetFileName(_fileName);
            string description = "Запись файла вложения " + fileNameWithoutPath;

            Initialize(description, $"/api/tasks/{_taskId}/file", null, null, HttpMethod.Post);

            // The whole file is read into memory before it is added to the form.
            byte[] buffer = BraroZo.Core.ServiceFunc.FiletoBuf(_fileName);

            MultiContent = new MultipartFormDataContent();

            MultiContent.Headers.ContentType.MediaType = "multipart/form-data";

            // The bytes go into the form field "file" under the bare file name.
            MultiContent.Add(new ByteArrayContent(buffer, 0, buffer.Length), "file", fileNameWithoutPath);
        }

        /// <summary>
        /// Each call reads the file again and replaces MultiContent with a new form.
        /// </summary>
        public void SetFile(string fileName)
        {
            _fileName = fileName;
            ReFillData();
        }

    }

    /// <summary>
    /// Запись журнала
    /// </summary>
    public class Http_PostTaskLog_Obj : Http_Obj
    {
        public Http_PostTaskLog_Obj(MainModel model, int taskId, string tsdId)
        {
            // Both checks run before any database access, so a missing model or device ID fails at
            // once.
            if (model == null)
                throw new ArgumentNullException(nameof(model));
            if (String.IsNullOrEmpty(tsdId))
                throw new Exception("Запись журнала невозможна! ТСД не зарегистрирован!");

            Dictionary<string, string> query = new Dictionary<string, string>();
            query.Add("tsd_id", tsdId);

            // The end time is the device's local time when the object is built, converted by
            // ServiceFunc.ToHTTPString.
            string Endtime = ServiceFunc.ToHTTPString(DateTime.Now);
            query.Add("endtime", Endtime);

            string jSon = null;
            // A short-lived connection to the model's database is opened just to read the log and
            // closed before the request is sent.
            using (SQLiteConn conn = new SQLiteConn(model.DB.DBPath))
            {
                // The log is read for the model's current task, while the URL uses the taskId
                // argument.
                jSon = JsonConvert.SerializeObject(MainModel.BD_GetLog(conn, model.TaskId));
            }

            Initialize("Запись журнала", $"/api/tasks/{taskId}/log", query, jSon, HttpMethod.Post);
        }
    }
    /// <summary>
    /// Дополнительные характеритики карточки
    /// </summary>
    public class DataAddProp
    {
        /// <summary>
        /// Наименование характеристики
        /// </summary>
        public string propname { get; set; }
        /// <summary>
        /// Значение характеристики
        /// </summary>
        public string propvalue { get; set; }
    }

    /// <summary>
    /// Дополнительные характеритики карточки c артикулом
    /// </summary>
    public class DataAddPropEx : DataAddProp
    {
        /// <summary>
        /// Артикул
        /// </summary>
        public string article { get; set; }
    }

    /// <summary>
    /// Класс карточки
    /// </summary>
    public class DataCardClass
    {
        /// <summary>
        /// Ид класса
        /// </summary>
        public int cardclass_id { get; set; }
        /// <summary>
        /// Наименование в полное дерево (родительские классы + данный класс)
        /// </summary>
        public string tree { get; set; }
        /// <summary>
        /// Наименование данного класса
        /// </summary>
        public string normtree { get; set; }
        /// <summary>
        /// Наименование данного класса
        /// </summary>
        public string title { get; set; }
    }

    /// <summary>
    /// Характеристика весового штрихкода
    /// </summary>
    public class DataBarDef
    {
        /// <summary>
        /// Префикс
        /// </summary>
        public string prefix { get; set; }

        /// <summary>
        /// Длина артикула
        /// </summary>
        public int artlen { get; set; }

        /// <summary>
        /// Преобразовать в структуру для работы со сканером
        /// </summary>
        /// <param name="bcpars">Массив префиксов весового штрихкода, записанный с сервера</param>
        /// <returns></returns>
        public static List<Objects.SmtBCParam> ToSmtBC(List<DataBarDef> bcpars)
        {
            // Null or an empty list gives null rather than an empty list, so callers must check
            // for null.
            if (bcpars != null && bcpars.Count > 0)
            {
                var res = new List<Objects.SmtBCParam>();
                foreach (var el in bcpars)
                {
                    // Each server record maps one-to-one: the prefix to Prefix and the article
                    // length to Len, in the same order.
                    res.Add(new Objects.SmtBCParam { Prefix = el.prefix, Len = el.artlen });
                }
                return res;
            }
            else
                return null;
        }
    }

    /// <summary>
    /// Карточка товара
    /// </summary>
    public class DataCard
    {
        /// <summary>
        /// Ид карточки
        /// <para>Внутренний номер одинаковой карточки=алкогольной продукции, но с разными остатками для отслеживания маркировок
        /// // (МК3 ШК формируется через шлюз по этому полю)</para>
        /// </summary>
        public string article { get; set; }
        /// <summary>
        /// Наименование карточки
        /// </summary>
        public string title { get; set; }
        /// <summary>
        /// Ид класса
        /// </summary>
        public int cardclass_id { get; set; }
        /// <summary>
        /// Наименование единицы измерения
        /// </summary>
        public string mesname { get; set; }

        /// <summary>
        /// Тип единицы измерения (0 - шт., 1 - кг)
        /// </summary>
        public int mestype { get; set; }

        /// <summary>
        /// Флаг указания цен за десятые доли кол-ва в карточке (с ошибкой названия в запросах)
        /// </summary>
        public bool is_pricers_for_tenth { get; set; }

        /// <summary>
        /// Наменование единицы кол-ва при наличии цен за десятые доли
        /// (если выше поле false или null, то это ед.измерения цены товара. Иначе - "л." - это ед.изм. цены на бутылку  емкости 10 л.)
        /// </summary>
        public string mesname_for_tenth { get; set; }

        /// <summary>
        /// Вид маркировки:
        /// <para>0 - нет маркировки</para>
        /// <para>1 - SMART коды</para>
        /// <para>2 - КИЗ (МК3)</para>
        /// </summary>
        public int marktype { get; set; }

        /// <summary>
        /// Дополнительные характеритики карточки
        /// </summary>
        public DataAddProp[] cardprops { get; set; }

        /// <summary>
        /// Карточки штрихкодов
        /// </summary>
        public DataCardBar[] cardbars { get; set; }

        public string image_url { get; set; }
    }


    /// <summary>
    /// Данные о карточке в спецификации с датами + всеми характеристиками
    /// </summary>
    public class DataCardSpec : DataCard
    {
        /// <summary>
        /// Кол-во требуемое по спецификации★
        /// </summary>
        public decimal quantity { get; set; }
        /// <summary>
        /// Ид предыдущей спецификации, взятой за основу данной спецификации★
        /// </summary>
        public int spec_id { get; set; }
        /// <summary>
        /// Номер строки в спецификации★
        /// </summary>
        public int specitem { get; set; }
    }
}
