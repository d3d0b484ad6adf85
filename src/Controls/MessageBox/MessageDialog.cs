// The members MessageDialog.Designer.cs calls: the dialog's icon and its button sets.
internal sealed partial class MessageDialog
{
    static System.Drawing.Bitmap LoadIcon(string name) {
        var icon = typeof(System.Drawing.SystemIcons).GetProperty(name ?? string.Empty)?.GetValue(null) as System.Drawing.Icon;
        return (icon ?? System.Drawing.SystemIcons.Information).ToBitmap();
    }

    void OkayButton() {
        AddButton("OK", System.Windows.Forms.DialogResult.OK, 300);
    }

    void YesNoButtons() {
        AddButton("Yes", System.Windows.Forms.DialogResult.Yes, 216);
        AddButton("No", System.Windows.Forms.DialogResult.No, 300);
    }

    void AddButton(string text, System.Windows.Forms.DialogResult result, int left) {
        var button = new System.Windows.Forms.Button { Text = text, DialogResult = result, Location = new System.Drawing.Point(left, 160), Size = new System.Drawing.Size(75, 23) };
        Controls.Add(button);
        AcceptButton ??= button;
    }
}
