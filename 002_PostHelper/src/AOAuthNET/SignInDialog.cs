using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace AOAuthNET
{
    /// <summary>
    /// Modal dialog that shows a sign-in address as a link, with an OK button and, when asked
    /// for, a box for the code the sign-in page gives.
    /// </summary>
    public class SignInDialog : Form
    {
        public SignInDialog(string url, bool askCode)
        {
            Text = "Sign in";
            Width = 520;
            Height = askCode ? 170 : 130;
            var link = new LinkLabel { Name = "lnkSignIn", Text = url, Left = 10, Top = 10, Width = 490 };
            link.LinkClicked += (s, e) => { try { Process.Start(url); } catch (Exception) { } };
            var code = new TextBox { Name = "txtCode", Left = 10, Top = 40, Width = 490, Visible = askCode };
            var ok = new Button { Name = "btnOK", Text = "OK", DialogResult = DialogResult.OK, Left = 410, Top = askCode ? 75 : 40 };
            Controls.AddRange(new Control[] { link, code, ok });
            AcceptButton = ok;
        }

        /// <summary>
        /// Shows the dialog until it is closed; returns the code typed in (empty when none was asked).
        /// </summary>
        public static string Ask(string url, bool askCode)
        {
            using (var dialog = new SignInDialog(url, askCode))
            {
                dialog.ShowDialog();
                return dialog.Controls["txtCode"].Text;
            }
        }
    }
}
