/*
 * String-based pickers: PickerStringDlg and PickerStringProgressDlg turn each tapped entry into
 * text with ToString and fill their list through CustomListStringAdapter, which shows each string
 * as it is. Both helpers use the list item layout, no cancel button and a wide window, and they
 * return the adapter bound to the list.
 */
using System;
using System.Collections.Generic;

using Android.Content;

namespace BraroZo.Dialogs
{
    public class PickerStringDlg : PickerBaseDlg<string>
    {
        protected override string Convert(Java.Lang.Object jo)
        {
            return jo.ToString();
        }

        protected CustomListStringAdapter Initialize(List<string> values, EventHandler<string> onStringSelHandler)
        {
            CustomListStringAdapter listAdapter = new CustomListStringAdapter(MainActivity.Instance, Resource.Layout.list_item, values);
            Initialize(values, listAdapter, false, true, onStringSelHandler);
            return listAdapter;
        }
    }


    public class PickerStringProgressDlg : PickerBaseProgressDlg<string>
    {
        protected override string Convert(Java.Lang.Object jo)
        {
            return jo.ToString();
        }

        protected CustomListStringAdapter Initialize(List<string> values, EventHandler<string> onStringSelHandler)
        {
            CustomListStringAdapter listAdapter = new CustomListStringAdapter(MainActivity.Instance, Resource.Layout.list_item, values);
            // Resolves to PickerBaseProgressDlg.Initialize, so this dialog uses picker_dialog2
            // with its progress view.
            Initialize(values, listAdapter, false, true, onStringSelHandler);
            return listAdapter;
        }
    }


    public class CustomListStringAdapter : ListAdapterBase<string>
    {
        protected override string Description(string item)
        {
            // The displayed text is the string itself, so the handler gets back exactly what was
            // shown.
            return item;
        }

        public CustomListStringAdapter(Context context, int textViewResourceId, List<string> list)
        {
            Initialize(context, textViewResourceId, list);
        }
    }
}
