/*
 * Lists the saved user names from UserSettings, sorted with the default string comparison, and
 * passes the picked login to the handler as a string.
 */
using System;
using BraroZo.Https;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using BraroZo.Core;
using UserSettingsNative = BraroZo.UserSettings.UserSettings;
using System.Linq;


namespace BraroZo.Dialogs
{
    public class PickerLoginDlg : PickerStringDlg
    {
        public PickerLoginDlg(EventHandler<string> onLogSelHandler)
        {
            string[] us = UserSettingsNative.GetUsers();
            us = us.OrderBy(s => s).ToArray();
            var li = us.ToList();

            Initialize(li, onLogSelHandler);
        }
    }


}
