/*
 * A fixed-size progress dialog with a one-line status label and a bar; callers drive it only
 * through the Status, ProgressLocal and ProgressLocalMax properties.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DAModder
{
    /// <summary>
    /// The progress window shown while a session backup is staged and compressed.
    /// </summary>
    class CreateSessionProgress : Form
    {
        private Label labelStatus = new Label();
        private ProgressBar progressLocal = new ProgressBar();

        public CreateSessionProgress()
        {
            Text = "Creating session backup";
            ClientSize = new Size(500, 80);
            FormBorderStyle = FormBorderStyle.FixedDialog;

            labelStatus.AutoEllipsis = true;
            labelStatus.SetBounds(10, 10, 480, 20);
            progressLocal.SetBounds(10, 40, 480, 25);

            Controls.AddRange(new Control[] { labelStatus, progressLocal });
        }

        /// <summary>
        /// Refresh repaints the label at once, so a new status shows even while the calling thread
        /// is busy staging or compressing.
        /// </summary>
        public String Status { get { return labelStatus.Text; } set { labelStatus.Text = value; labelStatus.Refresh(); } }
        /// <summary>
        /// ProgressBar.Value throws for a number outside Minimum..Maximum, so set ProgressLocalMax
        /// before a larger ProgressLocal.
        /// </summary>
        public int ProgressLocal { get { return progressLocal.Value; } set { progressLocal.Value = value; } }
        public int ProgressLocalMax { get { return progressLocal.Maximum; } set { progressLocal.Maximum = value; } }
    }
}
