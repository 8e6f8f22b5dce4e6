/*
 * Sends one test price label to the server for PDF generation and hands the returned file links to
 * the caller. The static entry point creates a request bound to the connection, which queues an
 * Http_PostPriceCardPdf_Obj and runs it through Request with a send delegate and an error
 * delegate.
 */
using System;

namespace BraroZo.Https
{
    /// <summary>
    /// Тестовый ценник на сервере: ссылки на PDF файлы (ошибка показывается, результат null)
    /// </summary>
    public class HTTPReq_TestPrintPriceCardPdf : HTTPReqBase
    {
        public HTTPReq_TestPrintPriceCardPdf(HttpsConnection connection)
        : base(connection, null, false)
        { }

        void PrintTestPriceCardPdf(int storeId, int designId, EventHandler<string[]> resComplHdr)
        {
            // The only label is DataPriceCardLabel.Test(), and the store id goes into the query as
            // text.
            var pdfObj = new Http_PostPriceCardPdf_Obj(storeId.ToString(), designId, new DataPriceCardLabel[] { DataPriceCardLabel.Test() });
            AddObj(pdfObj);
            Request("Тестовый ценник", () =>
            {
                SendObjects(new Http_Builder(_connection, null, null));
                return pdfObj.OutData;
            }, err =>
            {
                // On failure the error is shown to the user and null is returned in place of the
                // links.
                ShowError(err);
                return null;
            }, resComplHdr);
        }

        public static void PrintTestPriceCardPdf(HttpsConnection conn, int storeId, int designId, EventHandler<string[]> resComplHdr)
        {
            var httpReq = new HTTPReq_TestPrintPriceCardPdf(conn);
            httpReq.PrintTestPriceCardPdf(storeId, designId, resComplHdr);
        }
    }
}
