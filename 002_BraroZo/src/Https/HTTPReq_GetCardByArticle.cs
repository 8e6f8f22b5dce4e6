/*
 * Looks up one product card by barcode or article, optionally adds price and stock with further
 * requests, and can store the card in the local SQLite database. The handler gets one of three
 * results: the card with an empty string, null with an empty string when nothing was found, or
 * null with the error text.
 */
using System;
using BraroZo.DataBase;

namespace BraroZo.Https
{
    /// <summary>
    /// Чтение карточки товара по штрихкоду или артикулу, с ценой и остатком
    /// </summary>
    public class HTTPReq_GetCardByArticle : HTTPReqBase
    {
        public HTTPReq_GetCardByArticle(HttpsConnection connection, MainModel model)
        : base(connection, model, false)
        { }

        /// <summary>
        /// isGetPrice and isGetGoods each add one request after a card is found. isLoadData alone
        /// decides whether a database connection is opened.
        /// </summary>
        void GetCardByArticle(string barcodeOrArticle, string storeId, bool isGetPrice, bool isGetGoods, bool isLoadData, EventHandler<Tuple<DataCardEx, string>> getCardEvent)
        {
            var cardObj = new Http_GetCard_Obj(barcodeOrArticle, storeId);
            AddObj(cardObj);
            Request("Соединение с сервером", () =>
            {
                // Данные сохраняются в базе только по запросу
                using (SQLiteConn sqlConn = isLoadData ? new SQLiteConn(_model.DB.DBPath) : null)
                {
                    // One builder serves the card, price and stock requests, so they share the
                    // same database connection, which is null when nothing is to be saved.
                    var respBuilder = new Http_Builder(_connection, _model, sqlConn);
                    SendObjects(respBuilder);
                    var card = cardObj.OutData;
                    // 204 - товар не найден
                    if (cardObj.IsNoContent || card == null)
                        return new Tuple<DataCardEx, string>(null, string.Empty);

                    // The result card is built from the server card and the code the user entered.
                    card = new DataCardEx(card, barcodeOrArticle);
                    if (sqlConn != null)
                    {
                        MainModel.BD_InsertCards(sqlConn, new DataCard[] { card }, true);
                    }
                    if (isGetPrice)
                    {
                        var priceObj = new Http_GetPriceEx_Obj(card.article, storeId);
                        // Sent directly rather than queued, so the progress counter does not move
                        // for it. A missing reply leaves old_price null and pricecard_type 0.
                        Send(respBuilder, priceObj);
                        card.price = priceObj.Price;
                        card.old_price = priceObj.OutData?.old_price;
                        card.pricecard_type = priceObj.OutData?.pricecard_type ?? 0;
                    }
                    if (isGetGoods)
                    {
                        var goodsObj = new Http_GetGoods_Obj(card.article, storeId);
                        Send(respBuilder, goodsObj);
                        // Stock stays null when the reply carries no data.
                        card.goods = goodsObj.OutData?.quantity;
                    }
                    return new Tuple<DataCardEx, string>(card, string.Empty);
                }
            }, err => new Tuple<DataCardEx, string>(null, err), getCardEvent);
        }

        public static void GetCardByArticle(HttpsConnection conn, MainModel model, string barcodeOrArticle, string storeId, bool isGetPrice, bool isGetGoods, bool isLoadData, EventHandler<Tuple<DataCardEx, string>> getCardEvent)
        {
            var httpReq = new HTTPReq_GetCardByArticle(conn, model);
            httpReq.GetCardByArticle(barcodeOrArticle, storeId, isGetPrice, isGetGoods, isLoadData, getCardEvent);
        }
    }
}
