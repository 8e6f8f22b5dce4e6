using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BraroZo.Dialogs;
using BraroZo.UserSettings;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography.X509Certificates;
using BraroZo.Https;

namespace BraroZo.Https
{
    /// <summary>
    /// Класс для работы с internet
    /// </summary>
    public class HttpsConnection : HttpsConnectionBase
    {
        /// <summary>
        /// Device id read once from user settings when the connection is built; it is sent as the
        /// device id when a task's state is changed.
        /// </summary>
        public string TsdID { get; set; } = string.Empty;

        /// <summary>
        /// The URL is stored after the device id is read; each request below reads its address from
        /// this instance.
        /// </summary>
        public HttpsConnection(string url)
        {
            TsdID = UserSettings.UserSettings.GetDevID();
            URL = url;
        }

        /// <summary>
        /// Запрос для Выхода
        /// </summary>
        public void LogOut()
        {
            // The logout result is ignored; the handler is empty.
            HTTPReq_LogOut.LogOut(this, (sndr, ev) =>
            {
            });
        }

        /// <summary>
        /// Запрос для ПЕРВИЧНОЙ регистрации
        /// </summary>
        /// <param name="key"></param>
        /// <param name="login"></param>
        /// <param name="password"></param>
        /// <param name="isConnecEvent"></param>
        public void ConnectServerReg(string key, string login, string password, EventHandler<Tuple<DataOutLogin, string>> isConnecEvent)
        {
            HTTPReq_RegOrg.ConnectServerReg(this, key, login, password, isConnecEvent);
        }


        /// <summary>
        /// Запрос для "обычной" регистрации
        /// </summary>
        /// <param name="key"></param>
        /// <param name="login"></param>
        /// <param name="password"></param>
        /// <param name="isConnecEvent"></param>
        public void ConnectServer(MainModel model, string key, string login, string password, EventHandler<Tuple<bool, string>> isConnecEvent)
        {
            // The first attempt is made with the flag true. On failure the user is asked whether
            // to go on over mobile internet, and only a Yes repeats the request with the flag
            // false, this time passing the caller's handler straight through.
            HTTPReq_ServerConn.ConnectServer(this, model, key, login, password, true,
                (sndr, res) =>
                {
                    if (!res.Item1)
                    {
                        MessageBox.Show("Отсутствует WiFi соединение. Продолжить работу с использованием мобильного интернета?", "Внимание!", MessageBoxButtons.YesNo, MessageBoxIcon.Question,
                            (sndr2, ev2) =>
                            {
                                // On any answer other than Yes, isConnecEvent is not invoked at
                                // all, so a caller waiting on it gets no result.
                                if (ev2 == DialogResult.Yes)
                                    HTTPReq_ServerConn.ConnectServer(this, model, key, login, password, false, isConnecEvent);
                                return;
                            });
                    }
                    else
                        isConnecEvent.Invoke(sndr, res);

                    return;

                });
        }

        /// <summary>
        /// Получение от сервера url к файлам цен и локаций
        /// </summary>
        public void GetLocsAndPricesURL(MainModel model, EventHandler<Tuple<bool, string>> isConnectEvent)
        {
            HTTPReq_ServerConn.GetLocsAndPricesURL(this, model, isConnectEvent);
        }

        /// <summary>
        /// Регистрация ТСД на сервере
        /// </summary>
        /// <param name="key"></param>
        /// <param name="login"></param>
        /// <param name="password"></param>
        /// <param name="isTsdReg"></param>
        /// <param name="isConnecEvent"></param>
        public void TryRegUnregTSD(string key, string login, string password, bool isTsdReg, EventHandler<Tuple<bool, string>> isConnecEvent)
        {
            // isTsdReg chooses between registering and unregistering the device.
            HTTPReq_RegUnregTSD.TryRegUnregTSD(this, key, login, password, isTsdReg, isConnecEvent);
        }

        /// <summary>
        /// Разрегистрация ТСД на сервере
        /// </summary>
        /// <param name="tsdID"></param>
        /// <param name="resComplHdr"></param>
        public void TryUnregOldTsd(string tsdID, EventHandler<bool> resComplHdr)
        {
            // Takes the device id explicitly, so an id other than this instance's TsdID can be
            // unregistered.
            HTTPReq_RegUnregTSD.TryUnregOldTsd(this, tsdID, resComplHdr);
        }


        /// <summary>
        /// Проверка регистрации ТСД на сервере
        /// </summary>
        /// <param name="tsdID"></param>
        /// <param name="resComplHdr"></param>
        public void CheckRegistryTsd(string tsdID, EventHandler<DataRegTsd> resComplHdr)
        {
            HTTPReq_CheckRegTSD.CheckRegistryTsd(this, tsdID, resComplHdr);
        }

        /// <summary>
        /// Получение с сервера списка магазинов
        /// </summary>
        /// <param name="resComplHdr"></param>
        public void GetStores(EventHandler<DataStore[]> resComplHdr)
        {
            HTTPReq_GetLocations.GetStores(this, resComplHdr);
        }

        /// <summary>
        /// Получение с сервера частей задания
        /// </summary>
        /// <param name="resComplHdr"></param>
        public void GetTaskParts(MainModel model, EventHandler<DataTaskPart[]> resComplHdr)
        {
            HTTPReq_GetTaskPart.GetTaskPart(this, model, resComplHdr);
        }

        /// <summary>
        /// Получение с сервера данных на карточку
        /// </summary>
        /// <param name="barcodeOrArticle"></param>
        /// <param name="storeId"></param>
        /// <param name="getCardEvent"></param>
        public void GetCardByArticle(MainModel model, string barcodeOrArticle, string storeId, bool isGetPrice, bool isGetGoods, bool isLoadData, EventHandler<Tuple<DataCardEx, string>> getCardEvent)
        {
            HTTPReq_GetCardByArticle.GetCardByArticle(this, model, barcodeOrArticle, storeId, isGetPrice, isGetGoods, isLoadData,
                getCardEvent);
        }

        /// <summary>
        /// Получние массива данных по карточкам
        /// </summary>
        /// <param name="namePath"></param>
        /// <param name="trees"></param>
        /// <param name="model"></param>
        /// <param name="resComplHdr"></param>
        public void GetCardsArrayData(string namePath, string[] trees, MainModel model, bool isLoadPrices, bool isLoadGoods, string storeId, EventHandler<string> resComplHdr)
        {
            HTTPReq_GetCards.GetCards(this, model, namePath, trees, isLoadPrices, isLoadGoods, storeId, resComplHdr);
        }

        /// <summary>
        /// Получение данных по марке
        /// </summary>
        /// <param name="mark"></param>
        /// <param name="resComplHdr"></param>
        public void GetDataMarkCRPT(string mark, EventHandler<Tuple<bool, string>> resComplHdr)
        {
            // Only the URL is passed on, not this connection, so session data held by the instance
            // is not used for this request.
            HTTPReqMarkCRPT.GetInfoMarkCRPTModal(URL, mark, resComplHdr);
        }

        /// <summary>
        /// Получение массива задач с сервера
        /// </summary>
        /// <param name="model"></param>
        public void GetTasks(MainModel model, EventHandler<DataTaskEx> getTasksEvent)
        {
            HTTPReq_GetTasks.GetTasks(this, model, getTasksEvent);
        }

        /// <summary>
        /// Получение задачи с сервера
        /// </summary>
        /// <param name="task_id"></param>
        /// <param name="model"></param>
        public void GetTaskData(int task_id, MainModel model, EventHandler<Tuple<DataTaskHeader, string>> resComplHdr)
        {
            HTTPReq_GetTask.GetTask(this, model, task_id, resComplHdr);
        }

        /// <summary>
        /// Получение состояния задачи с сервера
        /// </summary>
        /// <param name="task_id"></param>
        public void CheckTask(int task_id, EventHandler<string> resComplHdr)
        {
            HTTPReq_CheckTask.CheckTask(this, task_id, resComplHdr);
        }

        /// <summary>
        /// Перевод задания в статус "Не начата" и задание переводиться локально в "Назначена"
        /// </summary>
        /// <param name="task_id"></param>
        /// <param name="model"></param>
        public void UndoTask(int task_id, MainModel model, EventHandler<bool> resComplHdr)
        {
            // The server state is set to Waiting; null is passed for the end time and this
            // device's TsdID is sent with it.
            HTTPReq_ChangeTaskState.ChangeTaskState(this, model, task_id, StateTask.Waiting, null, TsdID, resComplHdr);
        }

        /// <summary>
        /// Отправка данных сканирования задачи на сервер
        /// </summary>
        /// <param name="task_id"></param>
        public void SendTask(MainModel model, int task_id, EventHandler<Tuple<bool, string>> resComplHdr)
        {
            HTTPReq_SendTask.SendTask(this, model, task_id, resComplHdr);
        }

        public void PrintPricesNet(MainModel model, string storeId, int designId, DataPriceCardLabel[] pricecards, EventHandler<string[]> resComplHdr)
        {
            // The handler receives a string array as the result of the PDF request.
            HTTPReq_PrintPriceCardPdf.PrintPriceCardPdf(this, model, storeId, designId, pricecards, resComplHdr);
        }

        public void PrintTestPricesNet(MainModel model, int designId, EventHandler<string[]> resComplHdr)
        {
            // A test print passes 0 in place of a store id; model is accepted but not forwarded.
            HTTPReq_TestPrintPriceCardPdf.PrintTestPriceCardPdf(this, 0, designId, resComplHdr);
        }

        public void GetLabels(MainModel model, EventHandler<bool> resComplHdr)
        {
            HTTPReq_GetLabels.GetLabels(this, model, resComplHdr);
        }
    }
}
