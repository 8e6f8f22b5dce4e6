/*
 * Fills an Android list with parameter name and value rows, and handles plus and minus presses on
 * a quantity. The adapter inflates the row layout only when no recycled view is passed in. For
 * each row it shows the name in the item's own colour and the value in dark gray, both at text
 * size index 3, and splits the width left after MinSizeEdit 5 to 11 between the two texts. The
 * touch listener changes the CurrentQuantity of the dialog it was given and calls SetAllQuantity
 * on each press so the dialog shows the new count.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Views;
using Android.Widget;
using BraroZo.Controls;
using BraroZo.Objects;
using Xamarin.Forms.Platform.Android;
using RelativeLayout = Android.Widget.RelativeLayout;
using LinearLayout = Android.Widget.LinearLayout;

namespace BraroZo.Dialogs
{
    public class CustomListAdapterParVals : BaseAdapter<ParamValue>
    {
        private Context mContext;
        private int id; //the layout resource file name
        /// <summary>
        /// Holds the caller's list by reference, so Count and the indexer see later changes to that
        /// list.
        /// </summary>
        private List<ParamValue> items;
        public override ParamValue this[int position] { get { return items[position]; } }
        public override int Count { get { return items.Count; } }

        /// <summary>
        /// The row position doubles as the id, so ids are not stable if the list is reordered.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }

        public CustomListAdapterParVals(Context context, int textViewResourceId, List<ParamValue> list)
        {
            mContext = context;
            id = textViewResourceId;
            items = list;
        }

        public override View GetView(int position, View v, ViewGroup parent)
        {
            var bc = MainActivity.BaseControl;
            View mView = v;

            // A recycled row already has its views, so inflating happens only on first use.
            if (mView == null)
            {
                LayoutInflater vi = (LayoutInflater)mContext.GetSystemService(Context.LayoutInflaterService);
                mView = vi.Inflate(id, null);
            }
            TextView paramTxt = (TextView)mView.FindViewById(Resource.Id.ParamTxt);
            if (items != null && items.Count > 0)
            {
                paramTxt.SetTextColor(items[position].ParamColor.ToAndroid());
                paramTxt.SetTextSize(Android.Util.ComplexUnitType.Sp, (float)bc.GetTextSizeByIndex(3));
                paramTxt.Text = items[position].Param;
            }
            LinearLayout.LayoutParams paramTxtLp = new LinearLayout.LayoutParams(
            RelativeLayout.LayoutParams.WrapContent, RelativeLayout.LayoutParams.MatchParent);
            // The space left after MinSizeEdit is split 5/16 for the name and 11/16 for the value
            // before GetPxSize converts it to pixels; with 320 left, the name gets 100 and the
            // value 220.
            int width = bc.GetPxSize((bc.ScreenWidth - bc.MinSizeEdit) * 5d / 16d);
            paramTxtLp.Width = width;
            paramTxtLp.SetMargins(Convert.ToInt32(items[position].MargPosAddPar.Left), Convert.ToInt32(items[position].MargPosAddPar.Top),
                Convert.ToInt32(items[position].MargPosAddPar.Right), Convert.ToInt32(items[position].MargPosAddPar.Bottom));
            paramTxt.LayoutParameters = paramTxtLp;

            TextView paramVal = (TextView)mView.FindViewById(Resource.Id.ParamValTxt);
            if (items != null && items.Count > 0)
            {
                paramVal.SetTextColor(BaseControl.ColorDarkGray.ToAndroid());
                paramVal.SetTextSize(Android.Util.ComplexUnitType.Sp, (float)bc.GetTextSizeByIndex(3));
                paramVal.Text = items[position].Value;
            }
            LinearLayout.LayoutParams paramValLp = new LinearLayout.LayoutParams(
            RelativeLayout.LayoutParams.WrapContent, RelativeLayout.LayoutParams.MatchParent);
            width = bc.GetPxSize((bc.ScreenWidth - bc.MinSizeEdit) * 11d / 16d);
            paramValLp.Width = width;
            // The value text gets twice the item's right margin, keeping it further from the row's
            // edge than the name.
            paramValLp.SetMargins(Convert.ToInt32(items[position].MargPosAddPar.Left), Convert.ToInt32(items[position].MargPosAddPar.Top),
                Convert.ToInt32(items[position].MargPosAddPar.Right*2), Convert.ToInt32(items[position].MargPosAddPar.Bottom));
            paramVal.LayoutParameters = paramValLp;
            return mView;
        }
    }

    public class MyTouchListener : Java.Lang.Object, View.IOnTouchListener
    {
        private CardLogViewDlg _dlg;
        private bool _isPlus;

        /// <summary>
        /// isPlus picks the direction: true adds one per press, false takes one away.
        /// </summary>
        public MyTouchListener(CardLogViewDlg dlg, bool isPlus)
        {
            _dlg = dlg;
            _isPlus = isPlus;
        }

        // This method is called for every touch of the user.
        public bool OnTouch(View v, MotionEvent e)
        {
            // Only the press itself changes the count, so holding a finger down adds or removes
            // just one.
            if (e.Action == MotionEventActions.Down)
            {
                if (_isPlus)
                {
                    _dlg.CurrentQuantity += 1;
                    _dlg.SetAllQuantity();
                }
                else
                {
                    // The count never goes below zero: 1 becomes 0, 0 stays 0, and a negative
                    // start such as -3 is set to 0.
                    if (_dlg.CurrentQuantity > 0)
                        _dlg.CurrentQuantity -= 1;
                    if (_dlg.CurrentQuantity < 0)
                        _dlg.CurrentQuantity = 0;
                    _dlg.SetAllQuantity();
                }

                // Returning true on Down lets this listener go on getting the rest of the gesture.
                return true;
            }
            else if (e.Action == MotionEventActions.Up)
            {
                return true;
            }

            // Move and other actions are not consumed, so other handlers can still get them.
            return false;
        }
    }
}
