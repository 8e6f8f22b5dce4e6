/*
 * Builds a tappable menu panel with a label and an image, and a set of subclasses that each run
 * one task action. The Text, TextColor and image bindable properties copy each new value straight
 * into the child elements lInfo and iImage. Taps raise the Clicked event first and then run
 * ClickedCommand. Visibility is recomputed through the virtual RefreshIsVisible whenever a
 * non-null MainModel is set, or the binding context changes while a model is present. Most task
 * subclasses open a TaskViewDlg modally with a callback that runs the action only when it receives
 * true, then pops the modal in either case.
 */
using BraroZo.Dialogs;
using BraroZo.Droid;
using System;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Color = Xamarin.Forms.Color;

namespace BraroZo.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ButtonFlayout : ContentView
    {
        /// <summary>
        /// Registered under the name "ClickedCommand", which matches the ClickedCommand wrapper
        /// below. The null default makes OnClicked skip execution until a command is bound.
        /// </summary>
        public static readonly BindableProperty ClickedProperty = BindableProperty.Create(
            "ClickedCommand", typeof(ICommand), typeof(ButtonFlayout), null, BindingMode.TwoWay);

        public static readonly BindableProperty MainModelProperty =
            BindableProperty.Create(nameof(MainModel), typeof(MainModel), typeof(ButtonFlayout), defaultValue: null,
                defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: (bindable, oldVal, newVal) =>
                {
                    ButtonFlayout bt = (ButtonFlayout)bindable;
                    bt.MainModel = (MainModel)newVal;
                    // A null model skips the refresh, because the subclass overrides read
                    // MainModel.CurrenPageTitle without a null check.
                    if (newVal != null)
                        bt.RefreshIsVisible();
                });

        /// <summary>
        /// Each change is pushed into the lInfo label at once, so the label always shows the latest
        /// Text.
        /// </summary>
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(
                nameof(Text),
                typeof(string),
                typeof(ButtonFlayout), null, BindingMode.TwoWay,
                propertyChanged: (bindable, oldVal, newVal) =>
                {
                    ((ButtonFlayout)bindable).lInfo.Text = (string)newVal;
                });

        /// <summary>
        /// Defaults to ColorDarkGray, and each change is written to the lInfo label's TextColor.
        /// </summary>
        public static readonly BindableProperty TextColorProperty =
            BindableProperty.Create(
                nameof(TextColor),
                typeof(Color),
                typeof(ButtonFlayout), BaseControl.ColorDarkGray, BindingMode.TwoWay,
                propertyChanged: (bindable, oldVal, newVal) =>
                {
                    ((ButtonFlayout)bindable).lInfo.TextColor = (Color)newVal;

                });

        /// <summary>
        /// Registered with the name of the SourceImage wrapper, not the field name. Each new source
        /// is assigned to the iImage element.
        /// </summary>
        public static readonly BindableProperty ImageSourceProperty =
            BindableProperty.Create(
                nameof(SourceImage),
                typeof(ImageSource),
                typeof(ButtonFlayout), null, BindingMode.TwoWay,
                propertyChanged: (bindable, oldVal, newVal) =>
                {
                    ((ButtonFlayout)bindable).iImage.Source = (ImageSource)newVal;
                });



        /// <summary>
        /// The subclasses subscribe their action handlers to this event in their constructors.
        /// </summary>
        public event EventHandler Clicked;

        /// <summary>
        /// Базовый элемент
        /// </summary>
        private BaseControl BaseControl
        {
            get { return MainActivity.BaseControl; }
        }

        /// <summary>
        /// Обработчик нажатия на панель
        /// </summary>
        /// <param name="e"></param>
        void OnClicked(EventArgs e)
        {
            // Subscribers run first, then the bound command.
            Clicked?.Invoke(this, e);
            // The command is executed with a null parameter, so bound commands must not depend on
            // one.
            ClickedCommand?.Execute(null);
        }

        /// <summary>
        /// Текст
        /// </summary>
        public string Text
        {
            get => this.GetValue<string>(TextProperty);
            set => SetValue(TextProperty, value);
        }

        /// <summary>
        /// Цвет текста
        /// </summary>
        public Color TextColor
        {
            get => this.GetValue<Color>(TextColorProperty);
            set => SetValue(TextColorProperty, value);
        }

        /// <summary>
        /// Изображение
        /// </summary>
        public ImageSource SourceImage
        {
            get => this.GetValue<ImageSource>(ImageSourceProperty);
            set => SetValue(ImageSourceProperty, value);
        }

        /// <summary>
        /// Основная модель
        /// </summary>
        public MainModel MainModel
        {
            get => this.GetValue<MainModel>(MainModelProperty);
            set => SetValue(MainModelProperty, value);
        }

        /// <summary>
        /// The base version leaves IsVisible unchanged. Subclasses override it and may assume
        /// MainModel is non-null, since both call sites check for that.
        /// </summary>
        public virtual void RefreshIsVisible()
        {

        }


        void OnClick(object sender, EventArgs e)
        {
            // Forwards the original EventArgs unchanged to OnClicked.
            OnClicked(e);
        }

        /// <summary>
        /// Команда при нажатии кнопки
        /// </summary>
        public ICommand ClickedCommand
        {
            get => (ICommand)GetValue(ClickedProperty);
            set => SetValue(ClickedProperty, value);
        }



        /// <summary>
        /// Конструктор
        /// </summary>
        public ButtonFlayout()
        {
            // This runs before any subclass constructor body. That order matters because the Text
            // and SourceImage setters used there write into lInfo and iImage, which must already
            // exist.
            InitializeComponent();

            BindingContextChanged += ButtonFlayout_BindingContextChanged;
        }

        /// <summary>
        /// Обработчик изменения контекста привязки
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonFlayout_BindingContextChanged(object sender, EventArgs e)
        {
            // Without a model there is nothing to compute visibility from, so the current
            // IsVisible is kept.
            if (MainModel != null)
            {
                RefreshIsVisible();
            }
        }
    }

    public class BtFlProcUndo : ButtonFlayout
    {
        public BtFlProcUndo()
        {
            Text = "Отменить задание";
            SourceImage = "Undo.png";
            Clicked += OnProcUndo;
        }

        void OnProcUndo(object sender, EventArgs e)
        {
            // Declared before it is assigned so the callback lambda can capture the variable and
            // clear it when the dialog closes.
            TaskViewDlg vw = null;

            // Passes 2 as the third argument, where the sibling buttons pass 3, 1 and 0. The
            // callback's bool decides whether the undo request is sent.
            vw = new TaskViewDlg(MainModel, null, 2,
                (object sndr, bool ev) =>
                {
                    if (ev)
                    {
                        MainModel.HTTP_UndoTaskEx();
                    }

                    // The modal is popped whether the user confirmed or not. The call is not
                    // awaited, so the callback returns at once.
                    Navigation.PopModalAsync();
                    vw = null;
                });

            // Not awaited, so the handler returns before the dialog is shown.
            Navigation.PushModalAsync(vw);
        }

        /// <summary>
        /// Обновить состояние кнопки
        /// </summary>
        public override void RefreshIsVisible()
        {
            // Shown only while the current page title equals the name of Proc; hidden on every
            // other page.
            IsVisible = MainModel.CurrenPageTitle == nameof(Proc);
        }
    }

    public class BtFlProcWait : ButtonFlayout
    {
        public BtFlProcWait()
        {
            Text = "Отложить задание";
            SourceImage = "PostPone.png";
            Clicked += OnProcWait;
        }

        void OnProcWait(object sender, EventArgs e)
        {
            // Task types that do not allow interruption get a notice, and no dialog is opened.
            if (!MainModel.IsAllowInterrupt)
            {
                MessageBox.Show("Данный тип задания не поддерживает прерывание.", "Внимание!", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }


            TaskViewDlg vw = null;

            vw = new TaskViewDlg(MainModel, null, 3,
                (object sndr, bool ev) =>
                {

                    if (ev)
                    {
                        // Runs only after the user confirms in the dialog.
                        MainModel.ToWaitTask();
                    }

                    Navigation.PopModalAsync();
                    vw = null;
                });

            Navigation.PushModalAsync(vw);
        }

        /// <summary>
        /// Обновить состояние кнопки
        /// </summary>
        public override void RefreshIsVisible()
        {
            IsVisible = MainModel.CurrenPageTitle == nameof(Proc);
        }
    }

    public class BtFlProcClose : ButtonFlayout
    {
        public BtFlProcClose()
        {
            Text = "Завершить задание";
            // AlertColor sets this button's text apart from the other menu entries, which keep the
            // default dark gray.
            TextColor = BaseControl.AlertColor;
            SourceImage = "Error.png";
            Clicked += OnProcClose;
        }

        void OnProcClose(object sender, EventArgs e)
        {
            TaskViewDlg vw = null;
            vw = new TaskViewDlg(MainModel, null, 1,
                (object sndr, bool ev) =>
                {

                    if (ev)
                    {
                        // Sending goes through SendProc, which may ask one more question before it
                        // transmits.
                        SendProc();
                    }

                    Navigation.PopModalAsync();
                    vw = null;

                });

            Navigation.PushModalAsync(vw);
        }


        /// <summary>
        /// Передает журнал выполения задания
        /// </summary>
        private void SendProc()
        {
            // When the log for the current TaskId has no records, the user must answer Yes before
            // sending. Answering No sends nothing.
            if (!MainModel.BD_IsPersistLog(MainModel.TaskId))
            {
                MessageBox.Show("В журнале отсутствуют записи. Продолжать?",
                    "Внимание!", MessageBoxButtons.YesNo, MessageBoxIcon.Question, (object sndr2, DialogResult ev2) =>
                    {
                        if (ev2 == DialogResult.Yes)
                        {
                            MainModel.HTTP_SendLogEx((object sndr3, bool ev3) =>
                            {
                                // The confirmation appears only when the send callback reports
                                // true. A false result shows nothing here.
                                if (ev3)
                                {
                                    MessageBox.Show("Задание передано!", "Внимание!", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                                }
                            });
                        }
                    });
            }
            else
            {
                // When the log has records, it is sent without further prompting, using the same
                // success message.
                MainModel.HTTP_SendLogEx((object sndr3, bool ev3) =>
                {
                    if (ev3)
                    {
                        MessageBox.Show("Задание передано!", "Внимание!", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    }
                });
            }
        }

        /// <summary>
        /// Обновить состояние кнопки
        /// </summary>
        public override void RefreshIsVisible()
        {
            IsVisible = MainModel.CurrenPageTitle == nameof(Proc);
        }


    }

    public class BtFlProcAbout : ButtonFlayout
    {
        public BtFlProcAbout()
        {
            Text = "O задаче";
            SourceImage = "Info.png";
            Clicked += OnAboutProc;
        }

        void OnAboutProc(object sender, EventArgs e)
        {
            TaskViewDlg vw = null;

            vw = new TaskViewDlg(MainModel, null, 0,
                (object sndr, bool ev) =>
                {
                    // Only displays the task. The callback ignores its bool and simply closes the
                    // modal.
                    Navigation.PopModalAsync();

                    vw = null;
                });

            Navigation.PushModalAsync(vw);
        }

        /// <summary>
        /// Обновить состояние кнопки
        /// </summary>
        public override void RefreshIsVisible()
        {
            IsVisible = MainModel.CurrenPageTitle == nameof(Proc);
        }
    }

    /// <summary>
    /// There is no RefreshIsVisible override, so this button keeps whatever visibility it was
    /// given, on every page.
    /// </summary>
    public class BtFlExit : ButtonFlayout
    {
        public BtFlExit()
        {
            Text = "Выйти";
            SourceImage = "Out.png";
            Clicked += OnExit;
        }

        void OnExit(object sender, EventArgs e)
        {
            // The null-conditional call makes a tap do nothing while no model is bound.
            MainModel?.CloseApp();
        }
    }
}
