/*
 * Answers a message box can return: Yes, No or Cancel.
 */
namespace belreren.Controls.MessageBox;

public enum MsgBoxResult
{
    Yes,
    No,
    Cancel
}
