/*
 * A serializable exception derived from BaseException, whose parameterless constructor always sets
 * a fixed message about an invalid SqlText.Formatter format.
 */
using System.Runtime.Serialization;

using BraroZo.Core;

namespace BraroZo.DataBase
{
    [System.Serializable]
    public class SqlFormatterException : BaseException
    {
        public SqlFormatterException() : base($"Некорректный формат для SqlText.Formatter") { }
        /// <summary>
        /// Rebuilds the exception from serialized data by passing it to BaseException.
        /// </summary>
        protected SqlFormatterException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
