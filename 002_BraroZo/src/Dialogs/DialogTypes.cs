/*
 * Enums for the app's message box (button sets, icons, results) and ModalWorkerProgress, a mutable
 * holder for a progress window's operation text and its minimum, maximum and current values.
 */
namespace BraroZo.Dialogs
{
    public enum MessageBoxButtons
    {
        OK,
        YesNo
    }

    public enum MessageBoxIcon
    {
        Hand,
        Exclamation,
        Question,
        Asterisk
    }

    public enum DialogResult
    {
        None,
        OK,
        Yes,
        No
    }

    /// <summary>
    /// Состояние длительной операции для окна с полосой прогресса.
    /// </summary>
    public class ModalWorkerProgress
    {
        public ModalWorkerProgress(string operation)
        {
            Operation = operation;
        }

        public string Operation { get; set; }

        public int MinValue { get; set; }

        public int MaxValue { get; set; }

        public int CurValue { get; set; }
    }
}
