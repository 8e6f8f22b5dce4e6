using System.Linq;

namespace BraroZo.UserSettings
{
    public static partial class UserSettings
    {
        /// <summary>
        /// Добавляет логин в список пользователей (PickerLoginDlg)
        /// </summary>
        public static void AddUser(string login)
        {
            var users = GetUsers();
            if (!users.Contains(login))
            {
                Write("Users", users.Append(login).ToArray());
            }
        }
    }
}
