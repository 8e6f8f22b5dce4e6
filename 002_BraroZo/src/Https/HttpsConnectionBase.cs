namespace BraroZo.Https
{
    /// <summary>
    /// Данные сессии подключения к серверу
    /// </summary>
    public class HttpsConnectionBase
    {
        private string _url;

        /// <summary>
        /// URL сервера (без завершающего "/", адрес запроса = URL + путь)
        /// </summary>
        public string URL
        {
            get { return _url; }
            set { _url = value?.Trim().TrimEnd('/'); }
        }

        /// <summary>
        /// Токен доступа
        /// </summary>
        public string Token { get; set; }

        /// <summary>
        /// Refresh токен (живет сутки)
        /// </summary>
        public string Refresh_token { get; set; }

        /// <summary>
        /// Данные для логина
        /// </summary>
        public DataInLogin LogData { get; set; }

        /// <summary>
        /// Токены и права, полученные при логине
        /// </summary>
        public DataOutLogin LoginFullData { get; set; }
    }
}
