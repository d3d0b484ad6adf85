/*
 * Button sets a message box can show: Yes/No/Cancel or a single OK.
 */
namespace belreren.Controls.MessageBox;

public enum MsgBoxButtons
{
    YesNoCancel,
    OK
}
