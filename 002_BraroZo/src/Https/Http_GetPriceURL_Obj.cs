using Newtonsoft.Json;
using BraroZo.DataBase;
using System.Net.Http;

namespace BraroZo.Https
{
    /// <summary>
    /// HTTPS-конструктор объекта - 7.2.XX Чтение типа ценника и URL к файлу 
    /// </summary>
    //=================================================================================================
    public class Http_GetPriceURL_Obj : Http_Obj
    {
        /// <summary>
        /// Выходной параметр с результатами запроса 
        /// </summary>
        public DataImage OutData { get; private set; }

        /// <summary>
        /// Fetches one price-label type; its number goes into the URL path, for example type 5
        /// requests /api/pricecards/5.
        /// </summary>
        public Http_GetPriceURL_Obj(int pricecard_type)
        {
            Initialize("Чтение ценника", $"/api/pricecards/{pricecard_type}", null, null, HttpMethod.Get, true, true);
        }


        /// <summary>
        /// Сохранение результата HTTP
        /// </summary>
        //=================================================================================================
        public override void SaveResult(string jsonResult, HttpsConnection http_Conn, MainModel model, SQLiteConn conn)
        {
            // Replaced on each call; a JSON "null" body leaves OutData null.
            OutData = (DataImage)JsonConvert.DeserializeObject(jsonResult, typeof(DataImage));
        }
    }
}
