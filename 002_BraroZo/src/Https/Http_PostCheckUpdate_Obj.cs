/*
 * Asks the server at /api/apk for a list of install packages, then picks one whose URL qualifies
 * and whose version is newer than the running assembly's. SaveResult stores the chosen path in
 * InstFilePath and sets IsBreak only when a path was found, so an empty InstFilePath means no
 * package was picked.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BraroZo.DataBase;
using BraroZo.Objects;
using BraroZo.Core;
using BraroZo.RefMan;
using System.Net.Http;

namespace BraroZo.Https
{
    public class Http_PostCheckUpdate_Obj : Http_Obj
    {
        // Полный путь к файлу
        public string InstFilePath { get; private set; } = string.Empty;
        //=================================================================================================
        public Http_PostCheckUpdate_Obj()
        {
            Initialize("Проверка обновления", "/api/apk", null, null, HttpMethod.Get, true, true);            
        }

    
        // Сохранение результата HTTP
        //=================================================================================================
        public override void SaveResult(string jsonResult, HttpsConnection http_Conn, MainModel model, SQLiteConn conn)
        {
            // A JSON null body yields a null array, which GetInstallFilePath treats the same as an
            // empty one.
            DataApk[] data = (DataApk[])JsonConvert.DeserializeObject(jsonResult, typeof(DataApk[]));

            InstFilePath = GetInstallFilePath(data);

            if (!string.IsNullOrEmpty(InstFilePath))
            {
                IsBreak = true;
            }
        }
        /// <summary>
        /// Определение пути к файлу
        /// </summary>
        //=================================================================================================
        public string GetInstallFilePath(DataApk[] filesData)
        {
            string fileName = string.Empty;
            // Null or empty input returns the empty string, so SaveResult leaves IsBreak unset.
            if (filesData == null || filesData.Length == 0)
            {
                return fileName;
            }

            // Выбираем файлы установки и сортируем по версии
            List<string> listInst = new List<string>();
            foreach (DataApk file in filesData)
            {
				// Keeps only URLs that contain "DraneRex_3_" and end in ".apk", and are longer
				// than both parts together, so some text lies between them.
				if (file.url.Contains("DraneRex_3_") && file.url.Length > ("DraneRex_3_").Length + (".apk").Length && file.url.Substring(file.url.Length - ".apk".Length) == ".apk")
				{
                    listInst.Add(file.url);
                }
            }
            if (listInst.Count > 0)
            {
                MainModel.InstFileComparer icomp = new MainModel.InstFileComparer();
                // Only the first element after sorting with InstFileComparer is compared with the
                // app version; the other candidates are never checked.
                listInst.Sort(icomp);
                int app_ver = 0;
                // The out value app_ver is not used here; only the returned string builds the
                // Version.
                Version app_version = new Version(ServiceFunc.GetVersion(System.Reflection.Assembly.GetExecutingAssembly().GetName(), out app_ver));

                // The test is strictly greater, so a package with the same version as the running
                // app is not offered.
                if (MainModel.InstFileComparer.GetVersFile(listInst[0]) > app_version)
                {
                    fileName = ServiceFunc.HttpToHttps(listInst[0]);
                }
            }

            return fileName;
        }
    }
}
