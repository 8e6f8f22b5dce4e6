/*
 * Offers three text encodings, Win, Utf8 and Dos, as ListItem entries labelled by
 * ServiceFunc.CodingToString, and hands the chosen ListItem to the caller's handler.
 * CustomListAdapter, which the scanner picker also uses, shows each ListItem's Description.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.Content;

using BraroZo.Core;
using BraroZo.Objects;

namespace BraroZo.Dialogs
{
    public class PickerCodingDlg : PickerBaseDlg<ListItem>
    {
        public PickerCodingDlg(EventHandler<ListItem> onCodingSelHandler)
                    : base()
        {
            var li = new List<ListItem>();
            li.Add(new ListItem(CodingIndex.Win, ServiceFunc.CodingToString(CodingIndex.Win)));
            li.Add(new ListItem(CodingIndex.Utf8, ServiceFunc.CodingToString(CodingIndex.Utf8)));
            li.Add(new ListItem(CodingIndex.Dos, ServiceFunc.CodingToString(CodingIndex.Dos)));

            Initialize(li, onCodingSelHandler);
        }

        protected override ListItem Convert(Java.Lang.Object jo)
        {
            // Casts the list's Java object back to a ListItem; the base cancel path passes null
            // here.
            return ObjectTypeHelper.Cast<ListItem>(jo);
        }

        protected void Initialize(List<ListItem> values, EventHandler<ListItem> onCodingSelHandler)
        {
            CustomListAdapter listAdapter = new CustomListAdapter(MainActivity.Instance, Resource.Layout.list_item, values);
            // There is no cancel button and touch-outside is not enabled, so the handler is called
            // only when an entry is tapped.
            Initialize(values, listAdapter, false, true, onCodingSelHandler);
        }
    }

    public class CustomListAdapter : ListAdapterBase<ListItem>
    {
        protected override string Description(ListItem item)
        {
            return item.Description;
        }

        public CustomListAdapter(Context context, int textViewResourceId, List<ListItem> list)
        {
            Initialize(context, textViewResourceId, list);
        }
    }
}
