/*
 * Shows the error log file from the temp path in a scrolling page and keeps the view scrolled to
 * its end whenever the layout or the page resizes. The hardware back button and the on-screen back
 * button both go through Exit, which calls the supplied callback with true.
 */
using System;
using System.IO;
using BraroZo.Controls;
using BraroZo.Core;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BraroZo.Dialogs
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class ShowLogDlg : ContentPage
  {
    private readonly  SetupDlg _parent;
    private EventHandler<bool> _onExit;
    private readonly BaseControl _baseControl;

    public ShowLogDlg(SetupDlg parent, EventHandler<bool> onExit)
    {
      _baseControl = MainActivity.BaseControl;
      _parent = parent; _onExit = onExit;
      InitializeComponent();

      TopStack.BackgroundColor = BaseControl.HeadBkgColor1;
      btBack.BackgroundColor = BaseControl.HeadBkgColor1;

      ControlLayout.BackgroundColor = BaseControl.BtDisableColor;

      InfoLayout.SizeChanged += OnSizeChanged;
      this.SizeChanged += OnSizeChanged;

      ShowLog();

      btBack.ImageSource = _baseControl.BorderWidth == 1 ? "BackS.png" : "Back.png";
    }

    private void OnSizeChanged(object sender, EventArgs e)
    {
      // Scrolling to the layout's height brings the last log lines into view. The task is not
      // awaited.
      InfoScroll.ScrollToAsync(0, InfoLayout.Height, true);
    }

    private void ShowLog()
    {
      string logFile = LogFile.FormatLogFileName(License.GetTempPath(), "SmErrorLog");
      // If the file is missing, the label keeps its existing text and only the header is set.
      if (File.Exists(logFile))
        LogLabel.Text = File.ReadAllText(logFile);

      Header.Text = Path.GetFileName(logFile);
    }


    protected override bool OnBackButtonPressed()
    {
      Exit();
      // Returning true suppresses default back navigation, so leaving the page depends on the
      // callback.
      return true;
    }

    private void OnBack(object sender, EventArgs e)
    {
      Exit();
    }

    private  void Exit()
    {
      if (_onExit != null)
      {
        _onExit(null, true);
        // Clearing the handler means repeated back presses invoke the callback at most once.
        _onExit = null;
      }
    }
  }
}
