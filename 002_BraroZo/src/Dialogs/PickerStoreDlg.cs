/*
 * Lets the user pick a store from the given list, showing each DataStore's title, and passes the
 * chosen store to the handler. Unlike the other pickers here, it shows a cancel button and keeps
 * the default window width. Cancel sends the handler Convert(null), while a touch outside only
 * closes the dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.Content;

using BraroZo.Core;
using BraroZo.Https;

namespace BraroZo.Dialogs
{
    public class PickerStoreDlg : PickerBaseDlg<DataStore>
    {
        public PickerStoreDlg(List<DataStore> stores, EventHandler<DataStore> onStoreSelHandler)
            : base()
        {
            Initialize(stores, onStoreSelHandler);
        }

        protected override DataStore Convert(Java.Lang.Object jo)
        {
            return ObjectTypeHelper.Cast<DataStore>(jo);
        }

        protected void Initialize(List<DataStore> values, EventHandler<DataStore> onStoreSelHandler)
        {
            CustomListAdapterStore listAdapter = new CustomListAdapterStore(MainActivity.Instance, Resource.Layout.list_item, values);
            // true enables the cancel button and touch-outside closing; false leaves the window at
            // its default width.
            Initialize(values, listAdapter, true, false, onStoreSelHandler);
        }
    }

    public class CustomListAdapterStore : ListAdapterBase<DataStore>
    {
        protected override string Description(DataStore item)
        {
            return item.title;
        }

        public CustomListAdapterStore(Context context, int textViewResourceId, List<DataStore> list)
        {
            Initialize(context, textViewResourceId, list);
        }
    }
}
