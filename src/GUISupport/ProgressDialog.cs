using System;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace ValleTia.GUISupport
{
    /// <summary>
    /// A modeless progress dialog with a message, a progress bar and a Cancel button. It runs its
    /// own message loop on its own thread, so it paints and takes Cancel while the caller works,
    /// and its members may be called from any thread (the ones awaits resume on included).
    /// </summary>
    public class ProgressDialog : Form
    {
        private readonly Label m_message;
        private readonly ProgressBar m_progressBar;
        private volatile bool m_cancelled;
        private Thread m_thread;

        private ProgressDialog(string title, string message, bool indeterminate)
        {
            Text = title;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ControlBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(360, 110);
            m_message = new Label { Text = message, Left = 12, Top = 12, Width = 336 };
            m_progressBar = new ProgressBar
            {
                Left = 12,
                Top = 40,
                Width = 336,
                Step = 1,
                Style = indeterminate ? ProgressBarStyle.Marquee : ProgressBarStyle.Continuous
            };
            var cancelButton = new Button { Text = "Cancel", Left = 273, Top = 75 };
            cancelButton.Click += (sender, e) => m_cancelled = true;
            Controls.AddRange(new Control[] { m_message, m_progressBar, cancelButton });
        }

        /// <summary>
        /// Shows a new dialog; an indeterminate one shows a moving bar instead of steps.
        /// </summary>
        public static Task<ProgressDialog> CreateAsync(string title, string message, bool indeterminate)
        {
            var shown = new TaskCompletionSource<ProgressDialog>(TaskCreationOptions.RunContinuationsAsynchronously);
            var thread = new Thread(() =>
            {
                try
                {
                    var dlg = new ProgressDialog(title, message, indeterminate);
                    dlg.m_thread = Thread.CurrentThread;
                    dlg.Shown += (sender, e) => shown.TrySetResult(dlg);
                    Application.Run(dlg);
                }
                catch (Exception ex)
                {
                    // A dialog that cannot be shown (no display) fails the caller's await.
                    shown.TrySetException(ex);
                }
            });
            thread.IsBackground = true;
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            return shown.Task;
        }

        public int ProgressMaximum
        {
            get { return OnDialogThread(() => m_progressBar.Maximum); }
            set { OnDialogThread(() => m_progressBar.Maximum = value); }
        }

        public string Message
        {
            get { return OnDialogThread(() => m_message.Text); }
            set { OnDialogThread(() => m_message.Text = value); }
        }

        /// <summary>
        /// True once Cancel was pressed.
        /// </summary>
        public bool Cancelled
        {
            get { return m_cancelled; }
        }

        public void Step()
        {
            OnDialogThread(() => { m_progressBar.PerformStep(); return 0; });
        }

        /// <summary>
        /// Closes the dialog; the task ends when its thread has ended.
        /// </summary>
        public Task RemoveAsync()
        {
            OnDialogThread(() => { Close(); return 0; });
            return Task.Run(() => m_thread.Join());
        }

        private T OnDialogThread<T>(Func<T> func)
        {
            return InvokeRequired ? (T)Invoke(func) : func();
        }
    }

    /// <summary>
    /// Calls on a progress dialog that do nothing when there is none.
    /// </summary>
    public static class ProgressDialogExtensions
    {
        public static bool TryCancel(this ProgressDialog dlg)
        {
            return dlg != null && dlg.Cancelled;
        }

        public static void TrySetMessage(this ProgressDialog dlg, string message)
        {
            if (dlg != null)
                dlg.Message = message;
        }

        public static void TryStep(this ProgressDialog dlg)
        {
            if (dlg != null)
                dlg.Step();
        }
    }
}
