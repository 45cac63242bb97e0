using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace ValleTia.GUISupport
{
    /// <summary>
    /// A modeless progress dialog with a message, a progress bar and a Cancel button.
    /// </summary>
    public class ProgressDialog : Form
    {
        private readonly Label m_message;
        private readonly ProgressBar m_progressBar;

        private ProgressDialog(string title, string message, bool indeterminate)
        {
            Text = title;
            FormBorderStyle = FormBorderStyle.FixedDialog;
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
            cancelButton.Click += (sender, e) => Cancelled = true;
            Controls.AddRange(new Control[] { m_message, m_progressBar, cancelButton });
        }

        /// <summary>
        /// Shows a new dialog; an indeterminate one shows a moving bar instead of steps.
        /// </summary>
        public static Task<ProgressDialog> CreateAsync(string title, string message, bool indeterminate)
        {
            var dlg = new ProgressDialog(title, message, indeterminate);
            dlg.Show();
            return Task.FromResult(dlg);
        }

        public int ProgressMaximum
        {
            get { return m_progressBar.Maximum; }
            set { m_progressBar.Maximum = value; }
        }

        public string Message
        {
            get { return m_message.Text; }
            set { m_message.Text = value; }
        }

        public int ProgressValue
        {
            get { return m_progressBar.Value; }
        }

        /// <summary>
        /// True once Cancel was pressed.
        /// </summary>
        public bool Cancelled { get; private set; }

        public void Step()
        {
            m_progressBar.PerformStep();
        }

        /// <summary>
        /// Closes the dialog.
        /// </summary>
        public Task RemoveAsync()
        {
            Close();
            return Task.FromResult(true);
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
