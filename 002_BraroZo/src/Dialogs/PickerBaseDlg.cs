/*
 * Base for the app's list-picker dialogs: it inflates a dialog layout, binds a ListView to an
 * adapter from the subclass, and reports the tapped item or a cancel through one EventHandler<T>.
 * Subclasses supply Convert to turn list entries into T and call Initialize once from their
 * constructor. Initialize stores the handler, then builds and shows the dialog at once.
 * PickerBaseProgressDlg adds a progress view from a second layout that subclasses hide when
 * loading ends.
 */
using System;
using System.Collections.Generic;

using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;

using Xamarin.Forms.Platform.Android;

using BraroZo.Controls;
using BraroZo.Core;

namespace BraroZo.Dialogs
{
    public abstract class PickerBaseDlg<T>
    {
        protected AlertDialog _dialog;
        protected EventHandler<T> _onItemSelHandler;
        protected View _mainView;

        //**************************************
        //преобразует объект, пришедший из List, в тип T

        protected abstract T Convert(Java.Lang.Object jo);

        //**************************************
        protected virtual void Initialize(List<T> values, IListAdapter adapter, bool isShowCancel, bool isWide, EventHandler<T> onItemSelHandler)
        {
            this._onItemSelHandler = onItemSelHandler;
            CreatePickerStringDlg(Resource.Layout.picker_dialog, values, adapter, isShowCancel, isWide);
        }

        protected virtual void CreatePickerStringDlg(int resDlgId, List<T> values, IListAdapter adapter, bool isShowCancel, bool isWide)
        {
            BaseControl bc = MainActivity.BaseControl;
            _mainView = LayoutInflater.From(MainActivity.Instance).Inflate(resDlgId, null);
            _mainView.SetBackgroundColor(BaseControl.EditColor.ToAndroid());

            var lv = _mainView.FindViewById<ListView>(Resource.Id.listView1);
            lv.Adapter = adapter;
            LinearLayout.LayoutParams lp = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            // The list is three quarters of the screen width; for example, a ScreenWidth of 400
            // asks GetPxSize for 300.
            int wd = bc.GetPxSize(bc.ScreenWidth * 3d / 4d);
            lp.Width = wd;
            lv.LayoutParameters = lp;

            View v = _mainView.FindViewById<View>(Resource.Id.view1);
            v.SetBackgroundColor(BaseControl.BorderNoActive.ToAndroid());

            var btnCancel = _mainView.FindViewById<Button>(Resource.Id.btnCancel);

            if (isShowCancel)
            {
                bc.SetAndroidButtonAtributes(btnCancel, true, false);
                int hh = bc.GetPxSize(bc.MinSizeButton);
                btnCancel.LayoutParameters.Height = hh;
            }
            else
            {
                // Without a cancel button, the button's height is set to 0 and it is made
                // invisible, so it takes no space.
                btnCancel.LayoutParameters.Height = 0;
                btnCancel.Visibility = ViewStates.Invisible;
            }

            var builder = new AlertDialog.Builder(MainActivity.Instance);
            _dialog = builder.Create();
            // The dialog is shown before SetContentView, and the window size and touch-outside
            // setting are applied after the content.
            _dialog.Show();

            _dialog.SetContentView(_mainView);
            if (isWide)
            {
                // Wide dialogs take 80% of the screen width, e.g. 320 for a ScreenWidth of 400,
                // and wrap their height.
                int lpw = bc.GetPxSize(bc.ScreenWidth * 0.8);
                _dialog.Window.SetLayout(lpw, ViewGroup.LayoutParams.WrapContent);
            }

            if (isShowCancel)
            {
                // IMPORTANT: set cancelable AFTER content has been set to dialog
                _dialog.SetCanceledOnTouchOutside(true);
            }

            btnCancel.Click += (a, ea) =>
            {
                // Cancel reports Convert(null), so each subclass's Convert decides what a cancel
                // looks like to the caller.
                _onItemSelHandler?.Invoke(null, Convert(null));
                _dialog.Dismiss();
            };

            lv.ItemClick += (sender, e) =>
            {
                T c = Convert(lv.GetItemAtPosition(e.Position));
                // SelectItem is virtual, so a subclass can act before the choice is reported and
                // the dialog closes.
                SelectItem(c);
            };
        }

        protected virtual void SelectItem(T selectedFromList)
        {
            _onItemSelHandler?.Invoke(null, selectedFromList);
            _dialog.Dismiss();
        }
    }


    public abstract class PickerBaseProgressDlg<T> : PickerBaseDlg<T>
    {
        View _progressView;

        public void ShowProgress(bool isShow)
        {
            // Gone removes the progress view from the layout rather than only hiding it.
            _progressView.Visibility = isShow ? ViewStates.Visible : ViewStates.Gone;
        }

        /// <summary>
        /// Overridden so the call below binds to this class's CreatePickerStringDlg, which also
        /// looks up progressView; picker_dialog2 must contain that view.
        /// </summary>
        protected override void Initialize(List<T> values, IListAdapter adapter, bool isShowCancel, bool isWide, EventHandler<T> onItemSelHandler)
        {
            this._onItemSelHandler = onItemSelHandler;
            CreatePickerStringDlg(Resource.Layout.picker_dialog2, values, adapter, isShowCancel, isWide);
        }

        protected virtual void CreatePickerStringDlg(int resDlgId, List<T> values, IListAdapter adapter, bool isShowCancel, bool isWide)
        {
            base.CreatePickerStringDlg(resDlgId, values, adapter, isShowCancel, isWide);
            _progressView = _mainView.FindViewById<View>(Resource.Id.progressView);
        }
    }
}
