namespace BraroZo.RefMan
{
    /// <summary>
    /// Файл обновления приложения
    /// </summary>
    public class DataApk
    {
        public string url { get; set; }
    }
}
