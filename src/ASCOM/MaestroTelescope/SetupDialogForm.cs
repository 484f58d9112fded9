/*
 * Builds the driver's setup window entirely in code: a fixed-size dialog with the ASCOM image, a
 * label giving the driver and the version passed in, and OK and Cancel buttons. The buttons only
 * set DialogResult, which closes the form when it is shown modally and returns that result;
 * nothing is read or saved. Enter presses OK and Escape presses Cancel.
 */
using System;
using System.Windows.Forms;

namespace ASCOM.MaestroTelescope
{
    /// <summary>
    /// The driver's setup dialog: it shows the driver and its version, and holds no settings.
    /// </summary>
    public class SetupDialogForm : Form
    {
        public SetupDialogForm(string driverVersion)
        {
            Text = "MaestroTelescope Setup";
            Icon = Properties.Resources.DefaultIcon;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new System.Drawing.Size(360, 130);

            PictureBox picture = new PictureBox();
            picture.Image = Properties.Resources.ASCOM;
            // The picture box takes the image's own size, so a larger resource image would overlap
            // the label at x = 72.
            picture.Size = picture.Image.Size;
            picture.Location = new System.Drawing.Point(12, 12);

            Label label = new Label();
            // The label's name is how the tests find it, through Controls["labelDriver"].
            label.Name = "labelDriver";
            label.Text = "Astrometric telescope control via Maestro\r\nVersion " + driverVersion;
            label.Location = new System.Drawing.Point(72, 12);
            label.Size = new System.Drawing.Size(276, 60);

            Button okButton = new Button();
            okButton.Text = "OK";
            okButton.DialogResult = DialogResult.OK;
            okButton.Location = new System.Drawing.Point(192, 92);

            Button cancelButton = new Button();
            cancelButton.Text = "Cancel";
            cancelButton.DialogResult = DialogResult.Cancel;
            cancelButton.Location = new System.Drawing.Point(273, 92);

            Controls.AddRange(new Control[] { picture, label, okButton, cancelButton });
            AcceptButton = okButton;
            CancelButton = cancelButton;
        }
    }
}
