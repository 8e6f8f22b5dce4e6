/*
 * Small helpers for parsing and formatting numbers and dates with the invariant culture, building
 * folder paths and server links, turning the assembly version into a comparable number, and
 * playing short tones. Only the tone part keeps state: one ToneGenerator, created on first use and
 * shared by every Play call. HttpToHttps reads the work mode and server address from user
 * settings, and GetURL passes every link through it.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using Android.Media;
using BraroZo.Controls;
using BraroZo.Objects;

namespace BraroZo.Core
{
    /// <summary>
    /// Общие функции: числа, даты, файлы, адреса, звуки.
    /// </summary>
    public static class ServiceFunc
    {
        /// <summary>
        /// Разделитель дробной части - точка или запятая.
        /// </summary>
        public static bool TryParseDecimal(string text, out decimal value)
        {
            value = 0;
            // Null, empty or blank text returns false with value 0; otherwise a comma becomes a
            // point, so " 2,75 " and "2.75" both parse to 2.75.
            if (string.IsNullOrWhiteSpace(text))
                return false;
            return decimal.TryParse(text.Trim().Replace(',', '.'), NumberStyles.Number, CultureInfo.InvariantCulture, out value);
        }

        // 1 -> "1", 0.250 -> "0.25"
        public static string ToQuantityStr(decimal value)
        {
            // Keeps at most three fractional digits and drops trailing zeros, so 1.23456 gives
            // "1.235".
            return value.ToString("0.###", CultureInfo.InvariantCulture);
        }

        public static string ToPriceStr(this decimal value)
        {
            // Always two decimals with a point, whatever the device culture: 5 gives "5.00".
            return value.ToString("0.00", CultureInfo.InvariantCulture);
        }

        public static string CodingToString(CodingIndex coding)
        {
            switch (coding)
            {
                case CodingIndex.Utf8:
                    return "UTF-8";
                case CodingIndex.Dos:
                    return "DOS (866)";
                // Any value other than Utf8 and Dos falls through to the Windows label.
                default:
                    return "Windows (1251)";
            }
        }

        public static string DateTimeToStrOut(DateTime date)
        {
            return date.ToString("dd.MM.yyyy HH:mm", CultureInfo.InvariantCulture);
        }

        // 1 дн. 2 ч. 5 мин.
        public static string GetTimeSpan(TimeSpan span)
        {
            // A negative span is shown as "0 мин."; seconds are never shown.
            if (span < TimeSpan.Zero)
                span = TimeSpan.Zero;
            string text = $"{span.Minutes} мин.";
            // A larger unit is added only once it is reached, but when days are shown, hours are
            // too: 1 day and 5 minutes gives "1 дн. 0 ч. 5 мин.".
            if (span.TotalHours >= 1)
                text = $"{span.Hours} ч. " + text;
            if (span.TotalDays >= 1)
                text = $"{span.Days} дн. " + text;
            return text;
        }

        /// <summary>
        /// Время для параметров запросов к серверу.
        /// </summary>
        public static string ToHTTPString(DateTime date)
        {
            return date.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
        }

        public static byte[] FiletoBuf(string fileName)
        {
            return File.ReadAllBytes(fileName);
        }

        /// <summary>
        /// Папка фото-вложений заданий.
        /// </summary>
        public static string GetInsertionsPath()
        {
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Insertions");
            Directory.CreateDirectory(path);
            return path;
        }

        public static Java.Net.URL GetURL(string url)
        {
            return new Java.Net.URL(HttpToHttps(url));
        }

        /// <summary>
        /// Версия сборки "3.0.0"; build - номер версии для сравнения (3.0.0 -> 30000).
        /// </summary>
        public static string GetVersion(AssemblyName name, out int build)
        {
            // A missing version counts as 1.0.0 and an unset build part (-1) as 0, so version 3.1
            // gives "3.1.0" and build 30100.
            var v = name.Version ?? new Version(1, 0, 0);
            build = v.Major * 10000 + v.Minor * 100 + Math.Max(v.Build, 0);
            return $"{v.Major}.{v.Minor}.{Math.Max(v.Build, 0)}";
        }

        /// <summary>
        /// Ссылки от сервера организации, работающего по https, могут приходить с http:
        /// такие переводятся на https. При сервере на http ссылка не меняется.
        /// </summary>
        public static string HttpToHttps(string url)
        {
            if (string.IsNullOrEmpty(url) || !url.StartsWith("http://", StringComparison.OrdinalIgnoreCase))
                return url;
            string server = UserSettings.UserSettings.GetModeWork() == (int)ModeWork.Test
                ? UserSettings.UserSettings.GetHTTPServerPromo()
                : UserSettings.UserSettings.GetHTTPServer();
            if (!server.AvoidNull().StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                return url;
            return "https://" + url.Substring("http://".Length);
        }

        #region Звуки
        private static ToneGenerator _tone;

        public static void PlayError()
        {
            PlayTone(Tone.SupError, 400);
        }

        public static void PlayGood()
        {
            PlayTone(Tone.PropAck, 150);
        }

        public static void PlayWarning()
        {
            PlayTone(Tone.PropNack, 250);
        }

        private static void PlayTone(Tone tone, int duration)
        {
            // Created on the notification stream at volume 100 and reused for all later tones;
            // durations are in milliseconds.
            if (_tone == null)
                _tone = new ToneGenerator(Android.Media.Stream.Notification, 100);
            _tone.StartTone(tone, duration);
        }
        #endregion
    }

    public static class Safe
    {
        public static string AvoidNull(this string value)
        {
            return value ?? string.Empty;
        }
    }
}
