using System.Collections.Generic;

namespace BraroZo.Https
{
    /// <summary>
    /// Место хранения
    /// </summary>
    public class DataStore
    {
        public string store_id { get; set; }
        public string title { get; set; }
    }

    /// <summary>
    /// Цена товара
    /// </summary>
    public class DataPice
    {
        public decimal? price { get; set; }
        public decimal? old_price { get; set; }
        public int pricecard_type { get; set; }
    }

    /// <summary>
    /// Цена товара с артикулом
    /// </summary>
    public class DataPiceEx : DataPice
    {
        public string article { get; set; }
    }

    /// <summary>
    /// Страница цен
    /// </summary>
    public class DataPiceList
    {
        public DataPiceEx[] prices { get; set; }
        public int? total_items { get; set; }
        public string last_article { get; set; }
    }

    /// <summary>
    /// Тип ценника и url его шаблона
    /// </summary>
    public class DataPiceCard
    {
        public int pricecard_type { get; set; }
        public int pricecard_design { get; set; }
        public string title { get; set; }
        public string url { get; set; }
    }

    /// <summary>
    /// Ссылка на изображение ценника
    /// </summary>
    public class DataImage : DataImageCard
    {
    }

    /// <summary>
    /// Ценник для печати на сервере
    /// </summary>
    public class DataPriceCardLabel
    {
        public string article { get; set; }
        public string barcode { get; set; }
        public string title { get; set; }
        public decimal price { get; set; }
        public decimal? old_price { get; set; }
        public int quantity { get; set; }

        /// <summary>
        /// Тестовый ценник (печать на принтере и PDF на сервере)
        /// </summary>
        public static DataPriceCardLabel Test()
        {
            return new DataPriceCardLabel()
            {
                article = "000000",
                barcode = "0000000000000",
                title = "Тестовый ценник",
                price = 100,
                old_price = 120,
                quantity = 1
            };
        }
    }

    /// <summary>
    /// Остаток товара
    /// </summary>
    public class DataGoods
    {
        public string article { get; set; }
        public decimal quantity { get; set; }
    }

    /// <summary>
    /// Страница остатков
    /// </summary>
    public class DataGoodsList
    {
        public DataGoods[] goods { get; set; }
        public int? total_items { get; set; }
        public string last_article { get; set; }
    }

    /// <summary>
    /// Страница карточек
    /// </summary>
    public class DataCardList
    {
        public DataCard[] cards { get; set; }
        public int? total_items { get; set; }
        public string last_article { get; set; }
    }

    /// <summary>
    /// Результат проверки марки
    /// </summary>
    public class DataMarkInfo
    {
        public string mark { get; set; }
        public bool valid { get; set; }
        public string error { get; set; }
    }

    /// <summary>
    /// Данные для логина
    /// </summary>
    public class DataInLogin
    {
        public string key { get; set; }
        public string login { get; set; }
        public string password { get; set; }
    }

    /// <summary>
    /// Токены и права
    /// </summary>
    public class DataOutLogin
    {
        public string token { get; set; }
        public string refresh_token { get; set; }
        public string staff_id { get; set; }
        public string login { get; set; }
        public string cust_title { get; set; }
        /// <summary>"1" - администратор</summary>
        public List<string> roles { get; set; }
        public string post_id { get; set; }
    }

    public class DataOutToken
    {
        public string token { get; set; }
        public string refresh_token { get; set; }
    }

    public class DataOutError
    {
        public string error { get; set; }
    }

    /// <summary>
    /// Результат регистрации ТСД
    /// </summary>
    public class DataOutRegTsd
    {
        public string tsd_id { get; set; }
    }

    /// <summary>
    /// Зарегистрированный ТСД
    /// </summary>
    public class DataRegTsd
    {
        public string tsd_id { get; set; }
        public string device_name { get; set; }
        public string device_id { get; set; }
        public bool is_active { get; set; }
    }
}
