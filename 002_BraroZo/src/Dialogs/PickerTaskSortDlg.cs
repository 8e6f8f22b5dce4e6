/*
 * Offers three task sort orders as fixed strings. The handler receives the chosen constant, so
 * callers compare it with SORT_MY, SORT_ALARM or SORT_WAITING.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Android.App;

namespace BraroZo.Dialogs
{
    public class PickerTaskSortDlg : PickerStringDlg
    {
        public const string SORT_MY = "сначала мои";
        public const string SORT_ALARM = "срочные";
        public const string SORT_WAITING = "отложенные";

        public PickerTaskSortDlg(EventHandler<string> onSortSelHandler)
        {
            var li = new List<string>();
            li.Add(SORT_MY);
            li.Add(SORT_ALARM);
            li.Add(SORT_WAITING);

            Initialize(li, onSortSelHandler);
        }
    }
}
