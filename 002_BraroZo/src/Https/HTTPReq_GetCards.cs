/*
 * Fills the local database for a set of classifier sections in one modal run: cards first, then
 * prices and stock when asked, each read page by page. The handler gets an empty string on
 * success, CANCEL on interruption, or the error text.
 */
using System;
using BraroZo.DataBase;

namespace BraroZo.Https
{
    /// <summary>
    /// Загрузка карточек, цен и остатков по разделам классификатора в локальную базу
    /// <para>Результат: пусто - успешно, "ОТМЕНА" - прервано, иначе текст ошибки</para>
    /// </summary>
    public class HTTPReq_GetCards : HTTPReqBase
    {
        public HTTPReq_GetCards(HttpsConnection connection, MainModel model)
        : base(connection, model, false)
        { }

        void GetCards(string namePath, string[] trees, bool isLoadPrices, bool isLoadGoods, string storeId, EventHandler<string> resComplHdr)
        {
            // Nothing is queued, so the progress maximum starts at 0 until SendPages sets it from
            // the server's count.
            Request("Загрузка товаров", () =>
            {
                // The connection is disposed after all stages, also when one of them throws.
                using (SQLiteConn sqlConn = new SQLiteConn(_model.DB.DBPath))
                {
                    var respBuilder = new Http_Builder(_connection, _model, sqlConn);

                    var cardsObj = new Http_GetCards_ObjPart(trees);
                    // Cards come first; prices and then stock follow on the same connection and
                    // builder.
                    SendPages(respBuilder, cardsObj, cardsObj.ReFillData);
                    if (isLoadPrices)
                    {
                        // HTTPReq_GetTask passes a task id in the first position; here it is -1.
                        // namePath reaches only this request.
                        var pricesObj = new Http_GetPrices_ObjPart(-1, storeId, namePath, trees);
                        SendPages(respBuilder, pricesObj, pricesObj.ReFillData);
                    }
                    if (isLoadGoods)
                    {
                        var goodsObj = new Http_GetGoods_ObjPart(storeId, trees);
                        SendPages(respBuilder, goodsObj, goodsObj.ReFillData);
                    }
                }
                return string.Empty;
            }, err => err, resComplHdr);
        }

        public static void GetCards(HttpsConnection conn, MainModel model, string namePath, string[] trees, bool isLoadPrices, bool isLoadGoods, string storeId, EventHandler<string> resComplHdr)
        {
            var httpReq = new HTTPReq_GetCards(conn, model);
            httpReq.GetCards(namePath, trees, isLoadPrices, isLoadGoods, storeId, resComplHdr);
        }
    }
}
