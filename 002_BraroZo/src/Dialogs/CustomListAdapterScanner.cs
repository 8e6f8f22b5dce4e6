/*
 * Two ListView adapters turn a list into rows: one shows each ListItem's Description, the other
 * shows plain strings. Each GetView reuses a recycled row or inflates the layout resource given to
 * the constructor. It then sizes and colors the row's TextView from the shared
 * MainActivity.BaseControl settings. ObjectTypeHelper adds a reflection-based Cast extension for
 * Java objects.
 */
using System;
using Android.Content;
using Android.OS;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Xamarin.Forms.Platform.Android;
using BraroZo;
using BraroZo.Controls;
using BraroZo.Objects;

namespace BraroZo.Dialogs
{
    /// <summary>
    /// Adapter over a caller-owned ListItem list, which is kept by reference and not copied.
    /// </summary>
    public class CustomListAdapterScanner : BaseAdapter<ListItem>
    {
        Android.Content.Context mContext;
        int id;

        System.Collections.Generic.List<ListItem> items;

        public override ListItem this[int position] {  get { return items[position]; } }

        public override int Count
        {
            get { return items.Count; }
        }

        /// <summary>
        /// The row id is just the position, so an id names a slot rather than a specific item.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }

        public CustomListAdapterScanner(
            Context context,
            int textViewResourceId,
            System.Collections.Generic.List<ListItem> list
          )
        {
            this.mContext = context;
            this.id = textViewResourceId;
            items = list;
        }

        /// <summary>
        /// Reuses v when the ListView hands back a recycled row; otherwise it inflates the
        /// constructor's resource id without attaching it to parent. That layout must contain a
        /// TextView with the platform id Text1, or listItemText is null and the styling below
        /// fails.
        /// </summary>
        public override View GetView(int position, View v, ViewGroup parent)
        {
            BaseControl BaseControl = MainActivity.BaseControl;
            var view = v;
            if (view == null)
            {
                var inflater = (LayoutInflater)mContext.GetSystemService(Context.LayoutInflaterService);
                view = inflater.Inflate(id, null);
            }
            var listItemText = view.FindViewById<TextView>(Android.Resource.Id.Text1);
            // Text and styling are set only when the list has entries.
            if ((items != null) && (items.Count > 0))
            {
                listItemText.SetTextColor(BaseControl.ColorDarkGray.ToAndroid());
                listItemText.SetTextSize(ComplexUnitType.Sp, (float)BaseControl.TextHeight);
                listItemText.Text = items[position].Description;
            }

            // Layout params are replaced on every call, recycled rows included, and the fixed
            // height overrides WrapContent. Example: with MinSizeEdit 30, the top and bottom
            // margins come from 10 and the height from 45, each converted by GetPxSize.
            var llp = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);

            int marg = BaseControl.GetPxSize(BaseControl.MinSizeEdit / 3.0);
            llp.SetMargins(0, marg, 0, marg);
            llp.Height = BaseControl.GetPxSize(BaseControl.MinSizeEdit * 1.5);
            listItemText.LayoutParameters = llp;

            return view;
        }
    }

    public static class ObjectTypeHelper
    {
        /// <summary>
        /// Looks up a public property named Instance on the object's runtime type by reflection and
        /// returns its value as T. It gives null when obj is null, when the property is absent, or
        /// when the value is not a T.
        /// </summary>
        public static T Cast<T>(this Java.Lang.Object obj) where T : class
        {
            var propInfo = obj?.GetType().GetProperty("Instance");
            return propInfo == null ? null : propInfo.GetValue(obj, null) as T;
        }
    }

    /// <summary>
    /// Works like the scanner adapter but for plain strings. It writes into the TextView with id
    /// code and uses a left indent instead of vertical margins.
    /// </summary>
    public class CustomListAdapter1 : BaseAdapter<string>
    {
        Android.Content.Context mContext;
        int id;

        System.Collections.Generic.List<string> items;

        public override string this[int position] {  get { return items[position]; } }

        public override int Count
        {
            get { return items.Count; }
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public CustomListAdapter1(
            Context context,
            int textViewResourceId,
            System.Collections.Generic.List<string> list
          )
        {
            this.mContext = context;
            this.id = textViewResourceId;
            items = list;
        }

        public override View GetView(int position, View v, ViewGroup parent)
        {
            BaseControl BaseControl = MainActivity.BaseControl;
            var view = v;
            if (view == null)
            {
                var inflater = (LayoutInflater)mContext.GetSystemService(Context.LayoutInflaterService);
                view = inflater.Inflate(id, null);
            }
            var listItemText = view.FindViewById<TextView>(Resource.Id.code);
            if ((items != null) && (items.Count > 0))
            {
                listItemText.SetTextColor(BaseControl.ColorDarkGray.ToAndroid());
                listItemText.SetTextSize(ComplexUnitType.Sp, (float)BaseControl.TextHeight);
                listItemText.Text = items[position];
            }

            var llp = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);

            // Example: MinSizeEdit 40 gives a height from 60 and a left margin from 10, before
            // GetPxSize conversion.
            llp.Height = BaseControl.GetPxSize(1.5 * BaseControl.MinSizeEdit);
            llp.SetMargins(BaseControl.GetPxSize(BaseControl.MinSizeEdit / 4.0), 0, 0, 0);
            listItemText.LayoutParameters = llp;

            return view;
        }
    }
}
