using Xunit;

namespace BraroZo.Tests
{
    public class StartTests
    {
        [Fact]
        public void J02_LoginShowsTaskList()
        {
            using var app = new App();
            Assert.Contains("Вход в систему", app.Screen);
            app.ConnectServer();
            var screen = app.Login();
            Assert.Contains("Задания", screen);
        }
    }
}
