/*
 * A Xamarin.Forms page that lets the user pick a work mode with three check-style buttons,
 * starting from the mode stored in user settings. The choice is kept in the bound model's
 * SelectedIndex. OK saves it, clears the store ID when switching into or out of Test mode, and
 * passes the index to the handler given to the constructor. Back asks whether to save an unsaved
 * change, and otherwise reports the original mode.
 */
using System;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Xaml;

using BraroZo;
using BraroZo.Controls;

using static BraroZo.Controls.BaseControl;

namespace BraroZo.Dialogs
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SelectModeWorkDlg : ContentPage
	{
		#region переменные
		private readonly BaseControl _baseControl = MainActivity.BaseControl;

		private readonly EventHandler <int> _onSelectHandler;

		private SelectModeWorkModel _model;
		/// <summary>
		/// Mode read from settings at construction. It is compared with SelectedIndex to detect an
		/// unsaved change.
		/// </summary>
		private int mMode;


		#endregion переменные

		#region  констурктор
		public SelectModeWorkDlg(EventHandler <int> onSelectHandler)
		{
			_model = new SelectModeWorkModel();

			InitializeComponent();

			BindingContext = _model;

			TopStack.BackgroundColor = HeadBkgColor1;

			btBack.BackgroundColor = HeadBkgColor1;

			_onSelectHandler = onSelectHandler;

			this.SizeChanged += OnSizeChanged;

			mMode = UserSettings.UserSettings.GetModeWork();

			// A negative stored value falls back to Main, but mMode stays negative. Back therefore
			// sees the Main selection as a change and asks whether to save.
			if (mMode < 0)
				_model.SelectedIndex = (int)ModeWork.Main;
			else
				_model.SelectedIndex = mMode;


			// rbModePromo stands for Test and rbModeTest for SandBox. Any other value, including a
			// negative one, checks rbModeMain.
			if(mMode == (int)ModeWork.Test)
			{
				rbModePromo.Checked = true;
			}
			else
				if (mMode == (int)ModeWork.SandBox)
				{
					rbModeTest.Checked = true;
				}
			else
			{
				rbModeMain.Checked = true;
			}
		}
		#endregion констурктор

		private void OnSizeChanged(object sender, EventArgs e)
		{
			btOK.SetButtonWidth();
		}

		private void OnChangeMode(object sender, PropertyChangedEventArgs e)
		{
			// Counts the checked buttons. The handler acts only when a second button has just been
			// checked, clearing the others so one remains. Unchecking leaves the count at one or
			// less and is ignored, so SelectedIndex keeps the last choice.
			int count = 0;
			if (rbModeMain.Checked)
				count++;
			if (rbModePromo.Checked)
				count++;
			if (rbModeTest.Checked)
				count++;

			if (e.PropertyName == "Checked" && count > 1)
			{
				if (sender == rbModeMain)
				{
					rbModePromo.Checked = false;
					rbModeTest.Checked = false;
					_model.SelectedIndex = (int)ModeWork.Main;
				}
				else
				if(sender == rbModeTest)
				{
					rbModeMain.Checked = false;
					rbModePromo.Checked = false;
					_model.SelectedIndex = (int)ModeWork.SandBox;
				}
				else
				{
					rbModeMain.Checked = false;
					rbModeTest.Checked = false;
					_model.SelectedIndex = (int)ModeWork.Test;
				}

			}
		}

		private void OnOK(object sender, EventArgs e)
		{
			OnOk();
		}

		private void OnOk()
		{
			UserSettings.UserSettings.SetModeWork(_model.SelectedIndex);

			if (mMode != _model.SelectedIndex)
			{
				// The store ID is reset only when Test is on either side of the change, e.g. Main
				// to Test or Test to SandBox, but not Main to SandBox.
				if (mMode == (int)ModeWork.Test || _model.SelectedIndex == (int)ModeWork.Test)
				{
					UserSettings.UserSettings.SetStoreID(string.Empty);
				}
			}

			_onSelectHandler.Invoke(null, _model.SelectedIndex);
		}

		protected override bool OnBackButtonPressed()
		{
			CheckChangedData((sndr2, ev2) =>
			{
				_onSelectHandler.Invoke(null, ev2);
			});

			// Returning true suppresses the default back navigation, leaving the page change to
			// the handler.
			return true;
		}

		private void OnBack(object sender, EventArgs e)
		{
			CheckChangedData((sndr2, ev2) =>
			{
				_onSelectHandler.Invoke(null, ev2);
			});
		}

		/// <summary>
		/// On Yes, OnOk saves and reports the new index. On No, or when nothing changed, the
		/// original mMode is reported without saving.
		/// </summary>
		private void CheckChangedData(EventHandler <int> onSelectHandler)
		{
			if (_model.SelectedIndex != mMode)
			{
				MessageBox.Show("Режим работы был изменен. Сохранить изменения?", "Внимание!", MessageBoxButtons.YesNo, MessageBoxIcon.Question,
					(sndr2, ev2) =>
					{
						if (ev2 == DialogResult.Yes)
						{
							OnOk();

						}
						else
						{
							onSelectHandler.Invoke(this, mMode);
						}
					});
			}
			else
				onSelectHandler.Invoke(this, mMode);
		}

		#region OnAppering, OnDisappering
		// Вход на страницу
		protected override void OnAppearing()
		{
			base.OnAppearing();
		}

		// Выход со страницы
		protected override void OnDisappearing()
		{
			base.OnDisappearing();
		}
		#endregion OnAppering, OnDisappering

		#region Событие, возникающее при изменении данных. Можно подписаться
		public event EventHandler DataChaged;
		void OnDataChaged(object sender, EventArgs e)
		{

		}
		#endregion

	}
}
