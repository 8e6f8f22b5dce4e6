/*
 * Sends the store, design id and chosen price card labels in one request and passes the returned
 * list of PDF links to the handler. On failure the error is shown and null is passed.
 */
using System;

namespace BraroZo.Https
{
    /// <summary>
    /// Формирование ценников на сервере: ссылки на PDF файлы (ошибка показывается, результат null)
    /// </summary>
    public class HTTPReq_PrintPriceCardPdf : HTTPReqBase
    {
        public HTTPReq_PrintPriceCardPdf(HttpsConnection connection, MainModel model)
        : base(connection, model, false)
        { }

        void PrintPriceCardPdf(string storeId, int designId, DataPriceCardLabel[] pricecards, EventHandler<string[]> resComplHdr)
        {
            var pdfObj = new Http_PostPriceCardPdf_Obj(storeId, designId, pricecards);
            AddObj(pdfObj);
            Request("Формирование ценников", () =>
            {
                SendObjects(new Http_Builder(_connection, _model, null));
                // The array is returned exactly as the request object holds it after the send.
                return pdfObj.OutData;
            }, err =>
            {
                ShowError(err);
                return null;
            }, resComplHdr);
        }

        public static void PrintPriceCardPdf(HttpsConnection conn, MainModel model, string storeId, int designId, DataPriceCardLabel[] pricecards, EventHandler<string[]> resComplHdr)
        {
            var httpReq = new HTTPReq_PrintPriceCardPdf(conn, model);
            httpReq.PrintPriceCardPdf(storeId, designId, pricecards, resComplHdr);
        }
    }
}
