/*
 * Keeps downloaded price-tag templates as files in a PriceCards folder under the personal data
 * folder, one file per pricecard_type. LoadPriceCardFileFromURL writes a template, and
 * GetPriceCardFilePath finds it again under the same name. DeleteAllPriceCardFiles removes the
 * whole folder, so later lookups give null until the templates are loaded again.
 */
using System;
using System.IO;
using BraroZo.Https;

namespace BraroZo.Objects
{
    /// <summary>
    /// Файлы шаблонов ценников в папке приложения
    /// </summary>
    public static class PriceCardFile
    {
        private static string GetFolder()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "PriceCards");
        }

        /// <summary>
        /// Type 3, for example, maps to PriceCard_3.txt; both loading and lookup build the name
        /// here, so they always agree.
        /// </summary>
        private static string GetFileName(int pricecard_type)
        {
            return Path.Combine(GetFolder(), $"PriceCard_{pricecard_type}.txt");
        }

        /// <summary>
        /// Удалить все файлы ценников
        /// </summary>
        public static void DeleteAllPriceCardFiles()
        {
            var folder = GetFolder();
            if (Directory.Exists(folder))
            {
                Directory.Delete(folder, true);
            }
        }

        /// <summary>
        /// Загрузить шаблон ценника по его url
        /// </summary>
        public static void LoadPriceCardFileFromURL(DataPiceCard priceCard)
        {
            if (priceCard == null || string.IsNullOrEmpty(priceCard.url))
                return;

            // The folder may have been removed by DeleteAllPriceCardFiles; CreateDirectory does
            // nothing if it already exists.
            Directory.CreateDirectory(GetFolder());
            using (var client = HTTPReqBase.CreateHttpClient())
            {
                // .Result blocks until the download ends; a failed request throws here, before any
                // file is written.
                byte[] data = client.GetByteArrayAsync(priceCard.url).Result;
                File.WriteAllBytes(GetFileName(priceCard.pricecard_type), data);
            }
        }

        /// <summary>
        /// Путь к шаблону ценника (null - шаблон не загружен)
        /// </summary>
        public static string GetPriceCardFilePath(int pricecard_type)
        {
            var fileName = GetFileName(pricecard_type);
            return File.Exists(fileName) ? fileName : null;
        }
    }
}
