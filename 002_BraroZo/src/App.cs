using Xamarin.Forms;

namespace BraroZo
{
    /// <summary>
    /// Приложение Xamarin.Forms: главная страница - оболочка MainPage.
    /// </summary>
    public class App : Application
    {
        public App()
        {
            MainPage = new MainPage();
        }
    }
}
