/*
 * A modal report dialog: ErrorDetails fills a read-only scrolling text box, and each of the two
 * buttons closes the dialog with its DialogResult.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DAModder
{
    /// <summary>
    /// Shows an error report and asks whether to send it: Send gives DialogResult.OK, Don't send
    /// gives Cancel.
    /// </summary>
    class Error : Form
    {
        private TextBox textDetails = new TextBox();

        public Error()
        {
            Text = "DAModder error";
            ClientSize = new Size(500, 330);

            textDetails.Multiline = true;
            textDetails.ReadOnly = true;
            textDetails.ScrollBars = ScrollBars.Both;
            textDetails.SetBounds(10, 10, 480, 270);

            Button buttonSend = new Button();
            buttonSend.Text = "Send";
            buttonSend.DialogResult = DialogResult.OK;
            buttonSend.SetBounds(330, 295, 75, 25);
            Button buttonDontSend = new Button();
            buttonDontSend.Text = "Don't send";
            buttonDontSend.DialogResult = DialogResult.Cancel;
            buttonDontSend.SetBounds(415, 295, 75, 25);
            // Enter acts as Send, and Escape or closing the window acts as Don't send, so a
            // dismissed dialog sends nothing.
            AcceptButton = buttonSend;
            CancelButton = buttonDontSend;

            Controls.AddRange(new Control[] { textDetails, buttonSend, buttonDontSend });
        }

        /// <summary>
        /// Holds whatever text the caller sets; the box is read-only, so the user can select and
        /// copy the text but not edit it.
        /// </summary>
        public String ErrorDetails { get { return textDetails.Text; } set { textDetails.Text = value; } }
    }
}
