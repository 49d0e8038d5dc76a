/*
 * Shows message boxes over the main form and lets the user pick users from a checked list.
 * FrmChooseUser lists the names in the order of the array it is given, so a list index is also an
 * index into that array. SetSelectedUsers and GetSelectedUsers use that match to translate between
 * user ids and checked rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using PELDEBEX.Client.Language;

namespace PELDEBEX.Library.FormLibrary
{
    /// <summary>The client's message box, over the main form.</summary>
    public static class PELDEBEXMessageBox
    {
        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            // The owner is whatever Global.FrmMain holds at the time of the call.
            return Show(Client.Global.Global.FrmMain, text, caption, buttons, icon);
        }

        public static DialogResult Show(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return MessageBox.Show(owner, text, caption, buttons, icon);
        }

        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
        {
            return MessageBox.Show(Client.Global.Global.FrmMain, text, caption, buttons, icon, defaultButton);
        }
    }

    /// <summary>Lets the user check users from a list.</summary>
    public class FrmChooseUser : Form
    {
        private readonly CheckedListBox m_lstUsers = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true };
        private readonly Tuple<string, Guid>[] m_users;

        /// <param name="users">Each user's name and id.</param>
        public FrmChooseUser(Tuple<string, Guid>[] users)
        {
            m_users = users;
            Text = LanguageService.GetString("Form.ChooseUsers.Caption");
            StartPosition = FormStartPosition.CenterParent;
            m_lstUsers.Items.AddRange(users.Select(u => (object)u.Item1).ToArray());
            // Each button's DialogResult closes the form with OK or Cancel, and setting them as
            // AcceptButton and CancelButton ties them to Enter and Escape.
            AcceptButton = new Button { Text = LanguageService.GetString("Common.Button.OK"), DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
            CancelButton = new Button { Text = LanguageService.GetString("Common.Button.Cancel"), DialogResult = DialogResult.Cancel, Dock = DockStyle.Bottom };
            Controls.AddRange(new[] { m_lstUsers, (Control)AcceptButton, (Control)CancelButton });
        }

        public void SetSelectedUsers(List<Guid> userIds)
        {
            // A user is checked when their id is in userIds and unchecked otherwise, so checks
            // made earlier are cleared.
            for (var i = 0; i < m_users.Length; i++)
                m_lstUsers.SetItemChecked(i, userIds.Contains(m_users[i].Item2));
        }

        /// <summary>
        /// Checked indices map back to ids through m_users, so two users with the same name still
        /// return their own ids.
        /// </summary>
        public List<Guid> GetSelectedUsers() => m_lstUsers.CheckedIndices.Cast<int>().Select(i => m_users[i].Item2).ToList();
    }
}
