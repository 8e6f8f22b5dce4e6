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
        /// Форматы: без формата - по типу значения, T - дата и время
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
                if (!string.IsNullOrEmpty(format) && !(format == "T" && arg is DateTime))
                    throw new SqlFormatterException();
                switch (arg)
                {
                    case null:
                    case DBNull _:
                        return "NULL";
                    case string s:
                        return "'" + s.Replace("'", "''") + "'";
                    case DateTime d:
                        return "'" + d.ToString(DateFormat, CultureInfo.InvariantCulture) + "'";
                    case bool b:
                        return b ? "1" : "0";
                    case IFormattable f:
                        return f.ToString(null, CultureInfo.InvariantCulture);
                    default:
                        throw new SqlFormatterException();
                }
            }
        }
    }
}
