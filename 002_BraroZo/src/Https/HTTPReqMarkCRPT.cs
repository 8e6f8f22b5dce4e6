/*
 * Checks one mark against a server given by URL on a fresh connection and reports validity as a
 * flag with an error text.
 */
using System;

namespace BraroZo.Https
{
    /// <summary>
    /// Проверка марки по URL сервера (без сессии)
    /// <para>Результат: true - марка действительна; false и текст ошибки</para>
    /// </summary>
    public class HTTPReqMarkCRPT : HTTPReqBase
    {
        public HTTPReqMarkCRPT(HttpsConnection connection)
        : base(connection, null, false)
        { }

        /// <summary>
        /// A missing reply or one not marked valid gives false with the server's error text, or a
        /// generic text when none came. Cancellation gets its own wording, and other failures pass
        /// their text through.
        /// </summary>
        void GetInfoMarkCRPT(string mark, EventHandler<Tuple<bool, string>> resComplHdr)
        {
            var markObj = new Http_GetMarkInfo_Obj(mark);
            AddObj(markObj);
            Request("Проверка марки", () =>
            {
                SendObjects(new Http_Builder(_connection, null, null));
                var info = markObj.OutData;
                if (info == null || !info.valid)
                    return new Tuple<bool, string>(false, string.IsNullOrEmpty(info?.error) ? "Марка недействительна" : info.error);
                return new Tuple<bool, string>(true, string.Empty);
            }, err => new Tuple<bool, string>(false, err == CANCEL ? "Проверка марки прервана" : err), resComplHdr);
        }

        public static void GetInfoMarkCRPTModal(string URL, string mark, EventHandler<Tuple<bool, string>> resComplHdr)
        {
            // A new connection per call, so this check shares no connection state with other
            // requests.
            var httpReq = new HTTPReqMarkCRPT(new HttpsConnection(URL));
            httpReq.GetInfoMarkCRPT(mark, resComplHdr);
        }
    }
}
