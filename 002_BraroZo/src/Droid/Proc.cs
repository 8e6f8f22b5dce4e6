namespace BraroZo.Droid
{
    /// <summary>
    /// Имя страницы обработки задания: кнопки меню сравнивают заголовок страницы с nameof(Proc).
    /// </summary>
    public static class Proc
    {
    }
}
