/*
 * Shows a List<T> in an Android list view, with each row's text taken from the abstract
 * Description that subclasses supply. Initialize must run before the adapter is used, because it
 * sets the context, row layout id and list that the indexer, Count and GetView read. GetView
 * reuses a recycled row or inflates a new one, then sets text and sizing from
 * MainActivity.BaseControl.
 */
using System.Collections.Generic;

using Android.Content;
using Android.Views;
using Android.Widget;

using Xamarin.Forms.Platform.Android;
using Color = Android.Graphics.Color;
using TextAlignment = Android.Views.TextAlignment;

using BraroZo.Controls;

namespace BraroZo.Dialogs
{
    public abstract class ListAdapterBase<T> : BaseAdapter<T>
    {
        private Context mContext;
        private int id;
        List<T> items;

        protected abstract string Description(T item);

        public override T this[int position]
        {
            get { return items[position]; }
        }
        public override int Count
        {
            get { return items.Count; }
        }
        public override long GetItemId(int position)
        {
            // The id is just the row index, so ids shift when items are inserted.
            return position;
        }
        public void Initialize(Context context, int textViewResourceId, List<T> list)
        {
            this.mContext = context;
            this.id = textViewResourceId;
            this.items = list;
        }
        public override View GetView(int position, View v, ViewGroup parent)
        {
            BraroZo.Controls.BaseControl ctl = MainActivity.BaseControl;
            View view = v;

            // Android passes a recycled row when one is available, so inflating happens only when
            // there is none.
            if (view == null)
            {
                LayoutInflater vi = (LayoutInflater)mContext.GetSystemService(Context.LayoutInflaterService);
                view = vi.Inflate(id, null);
            }

            TextView textView = (TextView)view.FindViewById(Resource.Id.item_text_view);
            // With an empty or unset list, the row's text is left unchanged.
            if (items != null && items.Count > 0)
            {
                textView.SetTextColor(BaseControl.ColorDarkGray.ToAndroid());
                textView.SetTextSize(Android.Util.ComplexUnitType.Sp, (float)ctl.TextHeight);
                textView.Text = Description(items[position]);
            }

            LinearLayout.LayoutParams tb_params = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
            // Row height is 1.5 MinSizeEdit units converted to pixels, and the left margin is a
            // quarter unit.
            tb_params.Height = ctl.GetPxSize(1.5 * ctl.MinSizeEdit);
            tb_params.SetMargins(ctl.GetPxSize(ctl.MinSizeEdit / 4.0), 0, 0, 0);
            textView.LayoutParameters = tb_params;

            return view;
        }
        public void AddItem(T item)
        {
            items.Add(item);
            // Tells the list view to redraw so the appended item appears.
            NotifyDataSetChanged();
        }
    }

}
