/*
 * A modal form for entering a mod's UID, name, version, publisher, URL and details. The caller
 * presets the properties, shows the dialog and reads them back after OK. Each property reads and
 * writes its text box directly, so the values are whatever the user left in the boxes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DAModder
{
    /// <summary>
    /// Asks for the details of a mod that came without a compatible package before it is staged
    /// as a core override. OK accepts what was entered, Cancel stages nothing.
    /// </summary>
    class NonCompatibleMod : Form
    {
        private TextBox textUID = new TextBox();
        private TextBox textName = new TextBox();
        private TextBox textVersion = new TextBox();
        private TextBox textPublisher = new TextBox();
        private TextBox textURL = new TextBox();
        private TextBox textDetails = new TextBox();

        public NonCompatibleMod()
        {
            Text = "Mod details";
            ClientSize = new Size(400, 290);
            FormBorderStyle = FormBorderStyle.FixedDialog;

            // The five single-line boxes sit in rows 30 pixels apart starting at y=10, so the
            // fifth row is at y=130 and the multiline details box follows at y=160.
            TextBox[] boxes = { textUID, textName, textVersion, textPublisher, textURL };
            for (int i = 0; i < boxes.Length; i++)
                boxes[i].SetBounds(80, 10 + i * 30, 310, 20);
            textDetails.Multiline = true;
            textDetails.ScrollBars = ScrollBars.Vertical;
            textDetails.SetBounds(80, 160, 310, 80);
            String[] captions = { "UID", "Name", "Version", "Publisher", "URL", "Details" };
            // Six captions line up with the six rows, and each label is 3 pixels lower than its
            // box; for example, the Details label is at 13+5*30=163 beside the box at 160.
            for (int i = 0; i < captions.Length; i++)
            {
                Label label = new Label();
                label.Text = captions[i];
                label.SetBounds(10, 13 + i * 30, 65, 20);
                Controls.Add(label);
            }

            Button buttonOK = new Button();
            buttonOK.Text = "OK";
            buttonOK.DialogResult = DialogResult.OK;
            buttonOK.SetBounds(230, 255, 75, 25);
            Button buttonCancel = new Button();
            buttonCancel.Text = "Cancel";
            buttonCancel.DialogResult = DialogResult.Cancel;
            buttonCancel.SetBounds(315, 255, 75, 25);
            AcceptButton = buttonOK;
            CancelButton = buttonCancel;

            Controls.AddRange(boxes);
            Controls.AddRange(new Control[] { textDetails, buttonOK, buttonCancel });
        }

        public String UID { get { return textUID.Text; } set { textUID.Text = value; } }
        /// <summary>
        /// new hides Control.Name, so through a NonCompatibleMod reference Name is the entered mod
        /// name, not the control's name.
        /// </summary>
        public new String Name { get { return textName.Text; } set { textName.Text = value; } }
        public String Version { get { return textVersion.Text; } set { textVersion.Text = value; } }
        public String Publisher { get { return textPublisher.Text; } set { textPublisher.Text = value; } }
        public String URL { get { return textURL.Text; } set { textURL.Text = value; } }
        public String Details { get { return textDetails.Text; } set { textDetails.Text = value; } }
    }
}
