/*
 * Lets the user pick one of the supplied price cards and passes the chosen DataPiceCard to the
 * caller's handler. The array is copied with ToList, so a null array throws before any dialog is
 * built. ListPiceCardAdapter labels each entry with a fixed prefix followed by the card's
 * pricecard_type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using BraroZo.Core;
using BraroZo.Https;
using BraroZo.UserSettings;

namespace BraroZo.Dialogs
{
    public class PickerPriceCardDlg : PickerBaseDlg<DataPiceCard>
    {
        public PickerPriceCardDlg(DataPiceCard[] priceCards, EventHandler<DataPiceCard> onPriceCardSelHandler)
            : base()
        {
            Initialize(priceCards.ToList(), onPriceCardSelHandler);
        }

        protected override DataPiceCard Convert(Java.Lang.Object jo)
        {
            return ObjectTypeHelper.Cast<DataPiceCard>(jo);
        }

        protected void Initialize(List<DataPiceCard> values, EventHandler<DataPiceCard> onPriceCardSelHandler)
        {
            ListPiceCardAdapter listAdapter = new ListPiceCardAdapter(MainActivity.Instance, Resource.Layout.list_item, values);
            Initialize(values, listAdapter, false, true, onPriceCardSelHandler);
        }

    }

    public class ListPiceCardAdapter : ListAdapterBase<DataPiceCard>
    {
        protected override string Description(DataPiceCard item)
        {
            // Cards of the same type get identical labels; only their position in the list tells
            // them apart.
            return "Ценник " + item.pricecard_type.ToString();
        }

        public ListPiceCardAdapter(Context context, int textViewResourceId, List<DataPiceCard> list)
        {
            Initialize(context, textViewResourceId, list);
        }
    }
}
