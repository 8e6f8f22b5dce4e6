using System;
using System.Globalization;

namespace BraroZo.DataBase
{
    /// <summary>
    /// Подстановка значений в текст SQL в виде литералов
    /// </summary>
    public static class SqlText
    {
        /// <summary>
        /// Формат дат и времени в базе
        /// </summary>
        public const string DateFormat = "yyyy-MM-dd HH:mm:ss.fff";

        /// <summary>
        /// Формат T - дата и время
        /// </summary>
        public static string Format(string format, params object[] args)
        {
            return string.Format(Formatter.Instance, format, args);
        }

        class Formatter : IFormatProvider, ICustomFormatter
        {
            public static readonly Formatter Instance = new Formatter();

            public object GetFormat(Type formatType)
            {
                return formatType == typeof(ICustomFormatter) ? this : null;
            }

            public string Format(string format, object arg, IFormatProvider formatProvider)
            {
                if (format != "T" || !(arg is DateTime d))
                    throw new SqlFormatterException();
                return "'" + d.ToString(DateFormat, CultureInfo.InvariantCulture) + "'";
            }
        }
    }
}
