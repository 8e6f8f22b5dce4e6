using Newtonsoft.Json;
using BraroZo.DataBase;
using BraroZo.Objects;
using System.Linq;
using System.Net.Http;

namespace BraroZo.Https
{
    /// <summary>
    /// HTTPS-конструктор объекта - 7.2.6. Чтение типов ценников и URL к ним
    /// </summary>
    //=================================================================================================
    public class Http_GetPricesURL_Obj : Http_Obj
    {
        /// <summary>
        /// Fetches every price-label type with its template URL and replaces all stored template
        /// files.
        /// </summary>
        public Http_GetPricesURL_Obj()
        {
            Initialize("Чтение типов ценников и URL к ним", "/api/pricecards", null, null, HttpMethod.Get, true, true);
        }

        
        /// <summary>
        /// Сохранение результата HTTP
        /// </summary>
        //=================================================================================================
        public override void SaveResult(string jsonResult, HttpsConnection http_Conn, MainModel model, SQLiteConn conn)
        {
            // Cleared first, so if deserialization throws, the model keeps no stale list.
            model.PiceCards = null;
            DataPiceCard[] data = (DataPiceCard[])JsonConvert.DeserializeObject(jsonResult, typeof(DataPiceCard[]));
            // A JSON "null" body leaves the list null; the old files are still deleted.
            model.PiceCards = data?.OrderBy(e => e.pricecard_type).ToArray();
            // Удаляем все файлы ценников
            Objects.PriceCardFile.DeleteAllPriceCardFiles();
            // Грузим файлы
            if (data != null && data.Length > 0) foreach (DataPiceCard one_file in data) Objects.PriceCardFile.LoadPriceCardFileFromURL(one_file);
        }
    }
}
