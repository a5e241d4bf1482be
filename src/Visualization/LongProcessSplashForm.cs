using System.Drawing;
using System.Windows.Forms;

namespace SelveVia.FileMind.Visualization
{
    /// <summary>
    /// Small "please wait" window shown over a disabled owner while a long job runs, with a Cancel
    /// button that calls the job's cancel action.
    /// </summary>
    public class LongProcessSplashForm : Form
    {
        private SelveVia.FileMind.MetaLibs.Etc.Action m_cancel;

        #region Construction

        private LongProcessSplashForm(SelveVia.FileMind.MetaLibs.Etc.Action cancel)
        {
            m_cancel = cancel;
            Text = "QuickFix";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ControlBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            ClientSize = new Size(260, 80);

            Label label = new Label();
            label.Text = "Adding files, please wait...";
            label.SetBounds(12, 12, 236, 20);

            Button cancelButton = new Button();
            cancelButton.Text = "Cancel";
            cancelButton.SetBounds(92, 44, 76, 26);
            cancelButton.Click += (sender, e) => m_cancel();

            Controls.Add(label);
            Controls.Add(cancelButton);
        }

        #endregion

        /// <summary>
        /// Shows the window centred over the owner and disables the owner; the caller closes the
        /// returned window and enables the owner again.
        /// </summary>
        public static LongProcessSplashForm RunInstance(Form owner, SelveVia.FileMind.MetaLibs.Etc.Action cancel)
        {
            LongProcessSplashForm form = new LongProcessSplashForm(cancel);
            form.Location = new Point(owner.Left + (owner.Width - form.Width) / 2, owner.Top + (owner.Height - form.Height) / 2);
            form.Show(owner);
            owner.Enabled = false;
            // Painted now, since the job runs on this thread before the next paint message.
            form.Refresh();
            return form;
        }
    }
}
