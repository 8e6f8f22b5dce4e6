/*
 * A page for entering or viewing the connection to an organisation's server: the server address,
 * the organisation key, and an administrator's login and password. The constructor loads the saved
 * settings. It shows either the locked company view or the editable fields, and opens a scanner
 * unless the page is read-only. OK checks the local database for tasks and asks for confirmation
 * if there are any, then validates the input. It then logs in through an HttpsConnection, whose
 * callbacks save the settings, unregister the old device and log out. Closing the page reports to
 * the caller's handler whether the stored settings form a complete connection.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Net.Http.Headers;
using BraroZo.Controls;
using System.Web;
using System.Net.Http;
using BraroZo.Core;
using Xamarin.Forms.Shapes;
using SkiaSharp;
using Android.Graphics.Drawables;
using System.Linq;
using BraroZo.UserSettings;
using BraroZo.Scanner;
using System.Collections.Generic;
using System.Threading;
using BraroZo.Https;
using BraroZo.DataBase;
using System.Globalization;

namespace BraroZo.Dialogs;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class SelectServerDlg : ContentPage
{
	//---------------------------------------------------------------------------
	string _serverName;
	string _keyOrg;
	string _infoOrg;
	readonly string _devID;
	int _mode;
	/// <summary>
	/// Reads the mode, server, key and organisation info from settings again on every access, which
	/// also overwrites the matching fields. The server comes from the promo setting in promo mode.
	/// It is true only when all three strings are non-empty.
	/// </summary>
	bool IsConnected
	{
		get
		{
			_mode = UserSettings.UserSettings.GetModeWork();
			_serverName = _mode == SelectModeWorkModel.MODE_PROMO ? UserSettings.UserSettings.GetHTTPServerPromo() : UserSettings.UserSettings.GetHTTPServer();
			_keyOrg = UserSettings.UserSettings.GetKeyOrg();
			_infoOrg = UserSettings.UserSettings.GetInfoOrg();
			return !string.IsNullOrEmpty(_serverName) && !string.IsNullOrEmpty(_keyOrg) && !string.IsNullOrEmpty(_infoOrg);
		}
	}
	readonly EventHandler<bool> _onSelectHandler;
	readonly bool _isReadOnly = false;   //true - только просмотр
	/// <summary>
	/// The one-argument constructor passes false here. SetCompanyInfo uses this flag to choose
	/// between showing ChangeStack and ConnectStack.
	/// </summary>
	readonly bool _isChange = true;
	readonly BaseControl _baseControl = MainActivity.BaseControl;
	IScanner _scanner;

	public event EventHandler<string> Scan;
	//---------------------------------------------------------------------------
	public SelectServerDlg(EventHandler<bool> onSelectHandler) : this(false, false, onSelectHandler)
	{
	}
	//---------------------------------------------------------------------------

	public SelectServerDlg(bool isReadOnly, bool isChange, EventHandler<bool> onSelectHandler)
	{
		_isReadOnly = isReadOnly;
		_isChange = isChange;
		// Scanning by camera is switched on first. SetCompanyInfo later turns it off, while
		// PrepareToChange keeps it on.
		MainActivity.Instance.IsScanCamera = true;
		InitializeComponent ();

		_mode = UserSettings.UserSettings.GetModeWork();
		_serverName = _mode == SelectModeWorkModel.MODE_PROMO ? UserSettings.UserSettings.GetHTTPServerPromo() : UserSettings.UserSettings.GetHTTPServer();
		_keyOrg = UserSettings.UserSettings.GetKeyOrg();
		_infoOrg = UserSettings.UserSettings.GetInfoOrg();
		_devID = UserSettings.UserSettings.GetDevID();

		TopStack.BackgroundColor = BaseControl.HeadBkgColor1;
		btBack.BackgroundColor = BaseControl.HeadBkgColor1;
		btScan.BackgroundColor = Color.Transparent;
		_onSelectHandler = onSelectHandler;
		SizeChanged += OnSizeChanged;
		eServer.Text = _serverName;
		// Saved organisation info decides the starting view: the company view, with fields locked
		// as _isReadOnly says, or the editable input fields.
		if(!string.IsNullOrEmpty(_infoOrg))
			SetCompanyInfo();
		else
			PrepareToChange();
		// In read-only mode no scanner is opened and Scan gets no handler, so CloseScanner later
		// finds nothing to release.
		if(!_isReadOnly)
		{
			Scan += OnScan;
			// GetScanner may return null. In that case only the scan event of btScan feeds OnScan.
			_scanner = MainModel.GetScanner(Scan);
			if(_scanner != null)
				_scanner.Open();
			btScan.SetScanEvent(OnScan);
		}
		lbPlace.TextColor = BaseControl.ColorMustard;
		// Spacing scales with the label font. A font size of 18 gives delta 12, so btScan gets
		// margins (0, 3, 6, 6), the entries get 6 on each side and 12 below, and the body gets a
		// top padding of 8.
		double delta = lbPlace.FontSize * 2/3;
		btScan.Margin = new Thickness(0, delta/4, delta/2, delta/2);
		lbPlace.Margin = new Thickness(delta/2, 0, delta/2, delta/2);
		eServer.Margin = new Thickness(delta/2, 0, delta/2, delta);
		eKey.Margin = new Thickness(delta/2, 0, delta/2, delta);
		eLogin.Margin = new Thickness(delta/2, 0, delta/2, delta);
		ePassword.Margin = new Thickness(delta/2, 0, delta/2, delta/2);
		btBack.ImageSource = _baseControl.BorderWidth == 1 ? "BackS.png" : "Back.png";
		BodyLayout.Padding = new Thickness(0, delta * 2 / 3, 0, 0);
		// With no saved server, lbConnect shows a prompt to enter connection data instead of an
		// error.
		if(string.IsNullOrEmpty(_serverName))
		{
			lbConnect.IsVisible = true;
			lbConnect.Text = "Введите данные для подключения к серверу организации";
			lbConnect.TextColor = BaseControl.ColorMustard;
		}

		if(_mode == SelectModeWorkModel.MODE_PROMO || _mode == SelectModeWorkModel.MODE_TEST)
		{
			AttentionStack.IsVisible = true;
			AttentionInfo.Text = SelectModeWorkModel.GetTextByIdx(_mode);
			// In promo mode only the server can be entered. The key, login and password are
			// cleared and disabled. The button text changes, so its width is computed again.
			if(_mode == SelectModeWorkModel.MODE_PROMO)
			{
				eKey.IsEnabled = false;
				eLogin.IsEnabled = false;
				ePassword.IsEnabled = false;
				eLogin.Text = "";
				ePassword.Text = "";
				eKey.Text = "";
				btOK.Text = "Сохранить";
				btOK.SetButtonWidth();
			}
		}
		else
			AttentionStack.IsVisible = false;
	}

	//---------------------------------------------------------------------------
	public void OnScan(object sender, string e)
	{
		// The scanner is paused while a code is handled and for 500 ms before it, then turned back
		// on.
		if(_scanner != null)
			_scanner.Activate(false);
		Thread.Sleep(500);

		e = e.Trim();
		if(e.StartsWith("http", true, CultureInfo.InvariantCulture))
			eServer.Text = e;
		else
			eKey.Text = e;
		if(_scanner != null)
			_scanner.Activate(true);
	}
	//---------------------------------------------------------------------------
	private void OnSizeChanged(object sender, EventArgs e)
	{
		// Both buttons recompute their widths on every size change, so their text fits after
		// rotation or resize.
		btOK.SetButtonWidth();
		btChange.SetButtonWidth();
	}
	//-----------------------------------------------------------------------------------------
	private void OnOK(object sender, EventArgs e)
	{
		OnOk();
	}
	//-----------------------------------------------------------------------------------------
	void OnOk()
	{
		// Tasks are loaded from the local database first. If the list is null or empty, the
		// connection is tried at once. Otherwise the user must answer Yes, because No returns
		// without connecting.
		DBase db = new();
		List<BraroZo.Https.DataTask> data = MainModel.BD_GetTasks(db.DBPath, false);
		if(data != null && data.Count > 0)
		{
			MessageBox.Show("Присутствуют незавершённые или отложенные задания. При смене соединения на предыдущем соединении останутся задания со статусом \"принят на исполнение\". Продолжать?", "Внимание!", MessageBoxButtons.YesNo, MessageBoxIcon.Question, (sndr, ev) =>
			{
				if(ev == DialogResult.No)
					return;
				TryConnect();
			});
		}
		else
			TryConnect();
	}
	//-----------------------------------------------------------------------------------------
	private void TryConnect()
	{
		// These are trimmed copies of the entry texts, passed on to the connection once
		// IsValidInputData has checked the same entries.
		var server = eServer.Text.AvoidNull().Trim();
		var key = eKey.Text.AvoidNull().Trim();
		var login = eLogin.Text.AvoidNull().Trim();
		var password = ePassword.Text.AvoidNull().Trim();
		if(IsValidInputData())
			TryConnectServerAndRegTsd(server, key, login, password);
	}
	//-----------------------------------------------------------------------------------------
	private bool IsValidInputData()
	{
		// Checks run in a fixed order and stop at the first empty field, which is the one
		// reported. In promo mode only the server is required.
		if(string.IsNullOrEmpty(eServer.Text.AvoidNull().Trim()))
		{
			SetErrConnectMess("Не задан сервер.");
			return false;
		}
		if(_mode != SelectModeWorkModel.MODE_PROMO)
		{
			if(string.IsNullOrEmpty(eKey.Text.AvoidNull().Trim()))
			{
				SetErrConnectMess("Не задан ключ организации.");
				return false;
			}
			if(string.IsNullOrEmpty(eLogin.Text.AvoidNull().Trim()))
			{
				SetErrConnectMess("Не задан логин администратора.");
				return false;
			}
			if(string.IsNullOrEmpty(ePassword.Text.AvoidNull().Trim()))
			{
				SetErrConnectMess("Не задан пароль администратора.");
				return false;
			}
		}
		return true;
	}

	//-----------------------------------------------------------------------------------------
	private void TryConnectServerAndRegTsd(string server, string key, string login, string password)
	{
		// In promo mode the server is only saved to the promo setting. No login, network call or
		// message follows.
		if(_mode == SelectModeWorkModel.MODE_PROMO)
		{
			UserSettings.UserSettings.SetHTTPServerPromo(server);
			return;
		}

		TryConnectServer(server, key, login, password, (sndr, ev) =>
		{
			// Settings are written only after a successful admin login. The store ID is reset to
			// empty because it belonged to the previous connection; so did the device registration,
			// which TryUnregOldTsd cancels when the organisation is the same.
			if(ev != null && ev.Item1)
			{
				// The old key is kept before _keyOrg is overwritten so TryUnregOldTsd can compare
				// them. Since _keyOrg becomes the entered key, unregistration happens only when
				// the new key equals the previous one.
				string keyOrgOld = _keyOrg;
				_serverName = server;
				_keyOrg = key;
				UserSettings.UserSettings.SetHTTPServer(server);
				UserSettings.UserSettings.SetKeyOrg(key);
				UserSettings.UserSettings.SetStoreID(string.Empty);
				// This refreshes the view from _infoOrg, which SetCompanyInfo(info) already
				// updated during the login callback.
				SetCompanyInfo();
				lbConnect.IsVisible = true;
				lbConnect.Text = "Подключение выполнено";
				lbConnect.TextColor = BaseControl.ColorMustard;
				TryUnregOldTsd(ev.Item2, keyOrgOld, _devID);
			}
		});
	}
	//-----------------------------------------------------------------------------------------
	private void TryUnregOldTsd(HttpsConnection conn, string keyOrgOld, string devIDOld)
	{
		// Unregistering runs only when there is a previous device ID and the old key equals the
		// current _keyOrg. Whatever the result, the stored device ID is cleared. The connection is
		// logged out in either case.
		if(!string.IsNullOrEmpty(devIDOld) && keyOrgOld == _keyOrg)
		{
			// The callback gets true on success. On false a warning is shown, but the cleanup
			// steps still run.
			conn.TryUnregOldTsd(devIDOld, (sndr, ev) =>
			{
				if(!ev)
					MessageBox.Show("Ошибка отмены регистрации устройства на предыдущем соединении. Обратитесь к администратору!", "Внимание!",
						MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
				UserSettings.UserSettings.SetDevID(string.Empty);
				conn.LogOut();
			});
		}
		else
			conn.LogOut();
	}
	//-----------------------------------------------------------------------------------------
	private void TryConnectServer(string server, string key, string login, string password, EventHandler<Tuple<bool, HttpsConnection>> isConnecEvent)
	{
		// Each attempt uses a new connection. The ConnectServerReg callback carries login data in
		// Item1, or null with an error text in Item2.
		HttpsConnection conn = new(server);
		conn.ConnectServerReg(key, login, password, (sndr1, ev1) =>
		{
			if(ev1.Item1 != null)
			{
				// A user whose roles lack "1" is logged out and shown an error, and the caller
				// receives false. Nothing is saved in that case.
				if(!ev1.Item1.roles.Contains("1"))
				{
					conn.LogOut();
					SetErrConnectMess("Подключение может выполнить только администратор!");
					isConnecEvent(this, new Tuple<bool, HttpsConnection>(false, conn));
				}
				else
				{
					// Only here does the caller receive true. The organisation title is stored
					// before that, so the caller's SetCompanyInfo() shows the new name.
					SetCompanyInfo(ev1.Item1);
					isConnecEvent(this, new Tuple<bool, HttpsConnection>(true, conn));
				}
			}
			else
			{
				SetErrConnectMess(ev1.Item2);
				isConnecEvent(this, new Tuple<bool, HttpsConnection>(false, conn));
			}
		});
	}
	//-----------------------------------------------------------------------------------------
	private void SetErrConnectMess(string mess)
	{
		ServiceFunc.PlayError();
		lbConnect.Text = "Ошибка подключения.";
		// An empty detail leaves only the base error text. A non-empty one is appended on a new
		// line.
		if(!string.IsNullOrEmpty(mess))
			lbConnect.Text += "\n " + mess;
		lbConnect.IsVisible = true;
		lbConnect.TextColor = BaseControl.AlertColor;
	}
	//-----------------------------------------------------------------------------------------
	private void SetCompanyInfo(DataOutLogin info)
	{
		// This stores the organisation title in both the field and settings. It does not update
		// the view.
		ServiceFunc.PlayGood();
		_infoOrg = info.cust_title;
		UserSettings.UserSettings.SetInfoOrg(_infoOrg);
	}
	//-----------------------------------------------------------------------------------------
	public static FormattedString CreateCompanyInfoStr(string info)
	{
		// The result has two spans: a mustard heading and the info text in dark gray, both at text
		// size index 2.
		FormattedString fStr = new FormattedString();
		fStr.Spans.Add(new Span
		{
			Text = "Организация: \n\r",
			ForegroundColor = BaseControl.ColorMustard,
			FontSize = MainActivity.BaseControl.GetTextSizeByIndex(2)
		});

		fStr.Spans.Add(new Span
		{
			Text = info,
			ForegroundColor = BaseControl.ColorDarkGray,
			FontSize = MainActivity.BaseControl.GetTextSizeByIndex(2)
		});
		return fStr;
	}
	//-----------------------------------------------------------------------------------------
	protected override bool OnBackButtonPressed()   ///Переопределение кнопки Назад
	{
		// The scanner is closed before the handler gets the result of IsConnected, which is read
		// from settings again. Returning true marks the back press as handled, so the default
		// navigation does not run.
		CloseScanner();
		_onSelectHandler(null, IsConnected);
		return true;
	}
	//---------------------------------------------------------------------------
	private void OnBack(object sender, EventArgs e)
	{
		// The on-screen back button does the same as the hardware back button, without the return
		// value.
		CloseScanner();
		_onSelectHandler(null, IsConnected);
	}
	//-----------------------------------------------------------------------------------------
	protected override void OnAppearing()
	{
		base.OnAppearing();
		// This is set on every appearance of the page.
		ePassword.HideKeyboard = true;

	}
	//-----------------------------------------------------------------------------------------
	protected override void OnDisappearing()
	{
		base.OnDisappearing();
	}
	//---------------------------------------------------------------------------
	private void OnChange(object sender, EventArgs e)
	{
	}
	//---------------------------------------------------------------------------
	private void PrepareToChange()
	{
		// Switches to the edit view: input fields are visible and the server entry is writable,
		// while the company label and ChangeStack are hidden.
		ChangeStack.IsVisible = false;
		ConnectStack.IsVisible = true;
		eServer.EntryCtrl.IsReadOnly = false;
		eKey.IsVisible = true;
		eLogin.IsVisible = true;
		ePassword.IsVisible = true;
		lbPlace.IsVisible = false;
		MainActivity.Instance.IsScanCamera = true;
		btScan.IsVisible = true;
	}
	//---------------------------------------------------------------------------
	private void SetCompanyInfo()
	{
		// The organisation name is shown in every mode except promo.
		if(_mode != SelectModeWorkModel.MODE_PROMO)
		{
			lbPlace.IsVisible = true;
			lbPlace.Text = _infoOrg;
		}

		eServer.EntryCtrl.IsReadOnly = _isReadOnly;
		eKey.EntryCtrl.IsReadOnly = _isReadOnly;
		eLogin.EntryCtrl.IsReadOnly = _isReadOnly;
		ePassword.EntryCtrl.IsReadOnly = _isReadOnly;

		// When _isChange is false, ConnectStack is shown unless the page is read-only. When it is
		// true, ChangeStack is shown unless the page is read-only. A read-only page therefore
		// shows neither stack.
		if(!_isChange)
		{
			ChangeStack.IsVisible = false;
			ConnectStack.IsVisible = !_isReadOnly;
		}
		else
		{

			ChangeStack.IsVisible = !_isReadOnly;
			ConnectStack.IsVisible = false;
		}
		lbAttention.TextColor = BaseControl.AlertColor;
		lOnlyRead.IsVisible = _isReadOnly;
		MainActivity.Instance.IsScanCamera = false;
		btScan.IsVisible = !_isReadOnly;
	}
	//---------------------------------------------------------------------------
	private void OnServerComplet(object sender, EventArgs e)
	{
		// Pressing Enter moves focus from server to key to login to password, and the password
		// field submits the form through OnOk.
		eKey.Focus();
	}
	//---------------------------------------------------------------------------
	private void OnKeyComplet(object sender, EventArgs e)
	{
		eLogin.Focus();
	}
	//---------------------------------------------------------------------------
	private void OnLoginComplet(object sender, EventArgs e)
	{
		ePassword.Focus();
	}
	//---------------------------------------------------------------------------
	private void OnPasswordComplet(object sender, EventArgs e)
	{
		OnOk();
	}
	//---------------------------------------------------------------------------
	private void CloseScanner()
	{
		// After the first call _scanner is null, so later calls do nothing. Scan is unsubscribed
		// together with the scanner.
		if(_scanner != null)
		{
			_scanner.Close();
			Scan -= OnScan;
			_scanner = null;
		}
	}
}
