using System;
using System.Collections.Generic;
using System.Linq;
using BraroZo.Https;

namespace BraroZo
{
    /// <summary>
    /// Запросы к серверу
    /// </summary>
    public partial class MainModel
    {
        /// <summary>
        /// Сессия вошедшего пользователя
        /// </summary>
        public HttpsConnection Connection { get; set; }

        /// <summary>
        /// Данные входа пользователя (staff_id, права)
        /// </summary>
        public DataOutLogin LoginData { get; set; }

        /// <summary>
        /// Чтение мест хранения в базу
        /// </summary>
        public void HTTP_ReadStores(EventHandler<bool> isReadEvent)
        {
            Connection.GetStores((sndr, ev) =>
            {
                if (ev != null)
                {
                    InsertLocationsBD(ev);
                }
                isReadEvent?.Invoke(this, ev != null);
            });
        }

        /// <summary>
        /// Чтение списка заданий; задания, отложенные в локальной базе, отмечаются. Без места
        /// хранения - меню с выбором места
        /// </summary>
        public void HTTP_ReadTasks(EventHandler<DataTaskEx> isReadEvent)
        {
            if (Store == null)
            {
                // меню открывается, когда страница списка уже показана
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() => OnViewShell?.Invoke(this, true));
                isReadEvent?.Invoke(this, null);
                return;
            }
            Connection.GetTasks(this, (sndr, ev) =>
            {
                if (ev?.tasks != null)
                {
                    var waiting = BD_GetTasks(DB.DBPath, true);
                    foreach (var task in ev.tasks)
                    {
                        task.isWaiting = waiting.Any(t => t.task_id == task.task_id);
                    }
                }
                isReadEvent?.Invoke(this, ev);
            });
        }

        /// <summary>
        /// Взять задание в работу и загрузить его
        /// </summary>
        public void HTTP_LoadTask(int taskId, EventHandler<Tuple<DataTaskHeader, string>> isLoadEvent)
        {
            Connection.GetTaskData(taskId, this, isLoadEvent);
        }

        /// <summary>
        /// Загрузка товаров по разделам классификатора
        /// </summary>
        public void HTTP_GetCardsArrayData(string namePath, List<string> trees, MainModel model, bool isLoadPrices, bool isLoadGoods, string storeId, EventHandler<string> isLoadEvent)
        {
            Connection.GetCardsArrayData(namePath, trees?.ToArray(), model, isLoadPrices, isLoadGoods, storeId, isLoadEvent);
        }

        /// <summary>
        /// Отмена текущего задания
        /// </summary>
        public void HTTP_UndoTaskEx()
        {
            HTTP_UndoTaskEx(TaskId);
        }

        /// <summary>
        /// Отмена задания: на сервере "Не начата", локальные данные удаляются
        /// </summary>
        public void HTTP_UndoTaskEx(int taskId)
        {
            Connection.UndoTask(taskId, this, (sndr, ev) =>
            {
                if (ev)
                {
                    BD_DeleteTask(taskId);
                    ReturnToTaskList();
                }
            });
        }

        /// <summary>
        /// Передача текущего задания (журнал, вложения, завершение)
        /// </summary>
        public void HTTP_SendLogEx(EventHandler<bool> isSendEvent)
        {
            int taskId = TaskId;
            Connection.SendTask(this, taskId, (sndr, ev) =>
            {
                if (ev.Item1)
                {
                    BD_DeleteTask(taskId);
                    ReturnToTaskList();
                }
                else
                {
                    HTTPReqBase.ShowError(ev.Item2);
                }
                isSendEvent?.Invoke(this, ev.Item1);
            });
        }

        /// <summary>
        /// Проверка марки
        /// </summary>
        public void HTTP_CheckMark(string mark, EventHandler<Tuple<bool, string>> isCheckEvent)
        {
            Connection.GetDataMarkCRPT(mark, isCheckEvent);
        }

        /// <summary>
        /// Карточка по штрихкоду/артикулу: с сервера (с сохранением в базе) или из базы, если данные
        /// загружены заранее
        /// </summary>
        public void GetCardByBarcodeEx(string code, bool isFromServer, bool withPrice, bool withGoods, EventHandler<Tuple<DataCardEx, string>> getCardEvent)
        {
            if (!isFromServer)
            {
                getCardEvent?.Invoke(this, new Tuple<DataCardEx, string>(BD_GetCard(code), string.Empty));
                return;
            }
            EventHandler<Tuple<DataCardEx, string>> onCard = (sndr, ev) =>
            {
                if (ev.Item1 != null)
                {
                    ev.Item1.is_task_article = BD_IsSpecArticle(null, TaskId, ev.Item1.article);
                }
                getCardEvent?.Invoke(this, ev);
            };
            string storeId = CurTaskData?.task.store_id ?? Store?.store_id;
            Connection.GetCardByArticle(this, code, storeId, withPrice, withGoods, true, onCard);
        }
    }
}
