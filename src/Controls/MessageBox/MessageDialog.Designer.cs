internal sealed partial class MessageDialog : System.Windows.Forms.Form
{
    public MessageDialog(string text, string caption) : this(text, caption, System.Windows.Forms.MessageBoxButtons.OK) {
    }
    public MessageDialog(string text, string caption, System.Windows.Forms.MessageBoxButtons buttons) : this(text, caption, StringResolver.Decode(1224083339), buttons) {
    }
    public MessageDialog(string text, string caption, string icon, System.Windows.Forms.MessageBoxButtons buttons) {
        System.Windows.Forms.Label label1 = new System.Windows.Forms.Label();
        System.Windows.Forms.PictureBox pictureBox = new System.Windows.Forms.PictureBox();
        SuspendLayout();
        pictureBox.Image = LoadIcon(icon);
        pictureBox.Location = new System.Drawing.Point(8, 8);
        pictureBox.Size = new System.Drawing.Size(48, 48);
        pictureBox.TabStop = false;
        label1.Location = new System.Drawing.Point(64, 24);
        label1.Size = new System.Drawing.Size(310, 114);
        label1.Text = text;
        switch (buttons) {
            case System.Windows.Forms.MessageBoxButtons.OK: {
                    OkayButton();
                    break;
                }
            case System.Windows.Forms.MessageBoxButtons.YesNo: {
                    YesNoButtons();
                    break;
                }
        }
        AutoScaleBaseSize = new System.Drawing.Size(5, 13);
        ClientSize = new System.Drawing.Size(388, 197);
        Controls.AddRange(new System.Windows.Forms.Control[] { label1, pictureBox });
        FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        Text = caption;
        StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
        TopMost = true;
        ResumeLayout(false);
    }
}
