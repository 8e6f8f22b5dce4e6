/*
 * Reads the product classifier with one GET request and passes the deserialized array to the
 * handler. On failure the error is shown and the handler gets null. Http_GetClassifier_Obj defines
 * the request and parses its JSON reply.
 */
using System;
using System.Net.Http;
using Newtonsoft.Json;
using BraroZo.DataBase;

namespace BraroZo.Https
{
    /// <summary>
    /// Чтение классификатора товаров (ошибка показывается, результат null)
    /// </summary>
    public class HTTPReq_GetClassifier : HTTPReqBase
    {
        public HTTPReq_GetClassifier(HttpsConnection connection)
        : base(connection, null, false)
        { }

        void GetClassifier(EventHandler<DataCardClass[]> resComplHdr)
        {
            var classObj = new Http_GetClassifier_Obj();
            AddObj(classObj);
            Request("Соединение с сервером", () =>
            {
                SendObjects(new Http_Builder(_connection, null, null));
                return classObj.OutData;
            }, err =>
            {
                ShowError(err);
                return null;
            }, resComplHdr);
        }

        public static void GetClassifier(HttpsConnection conn, EventHandler<DataCardClass[]> resComplHdr)
        {
            var httpReq = new HTTPReq_GetClassifier(conn);
            httpReq.GetClassifier(resComplHdr);
        }
    }

    /// <summary>
    /// Request object for the classifier: the constructor sets its description, path and GET
    /// method, and SaveResult stores the parsed reply.
    /// </summary>
    public class Http_GetClassifier_Obj : Http_Obj  // Чтение классификатора
    {
        public DataCardClass[] OutData { get; private set; }

        public Http_GetClassifier_Obj()
        {
            Initialize("Чтение классификатора", "/api/classifier", null, null, HttpMethod.Get);
        }

        public override void SaveResult(string jsonResult, HttpsConnection http_Conn, MainModel model, SQLiteConn conn)
        {
            // The whole reply body is deserialized as an array, and the other arguments go unused.
            // A body that is not valid JSON makes JsonConvert throw, and Request turns that into
            // the error text.
            OutData = (DataCardClass[])JsonConvert.DeserializeObject(jsonResult, typeof(DataCardClass[]));
        }
    }
}
