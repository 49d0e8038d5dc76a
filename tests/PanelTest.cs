/*
 * Base for the panel tests. Each test instance points the settings folder variable at a new
 * temporary directory. It then starts the program on the sample data file next to the test
 * assembly and shows the main form. Helpers read the task grid, select rows by subject, find tool
 * strip menu items at any depth by caption, and read tasks straight from the server's store.
 * Answering runs an action while a timer catches each modal dialog, records its text and answers
 * it. Parallel runs are switched off because the tests share process-wide state such as that
 * variable and the open forms.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using PELDEBEX.Client;
using PELDEBEX.Client.Task.LogPanel;
using PELDEBEX.ServerCluster.Client;
using Xunit;
using TaskItem = PELDEBEX.ServerCluster.Task.Task;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PELDEBEX.Tests
{
    /// <summary>Starts the program on the sample data as a user, in a settings folder of its own, with the task log shown.</summary>
    public abstract class PanelTest : IDisposable
    {
        protected static readonly string DataFile = Path.Combine(Path.GetDirectoryName(typeof(PanelTest).Assembly.Location), "sample.xml");
        protected Form m_main;
        protected DataGridView m_list;

        protected PanelTest()
        {
            // The folder gets a GUID name, so settings saved by one test are not read by another.
            // Restart keeps the same folder, so saved settings do survive it.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName);
            Restart();
        }

        public void Dispose() => m_main.Dispose();

        /// <summary>Starts the program again, as alice, on the sample data.</summary>
        protected void Restart()
        {
            // On the first call from the constructor m_main is still null, so nothing is disposed.
            m_main?.Dispose();
            m_main = Program.Start(DataFile, "alice");
            m_main.Show();
            // Pending messages from Show are processed before the grid is looked up.
            Application.DoEvents();
            m_list = Panel.Controls.OfType<DataGridView>().Single();
        }

        protected CtrlTaskLog Panel => m_main.Controls.OfType<CtrlTaskLog>().Single();

        /// <summary>
        /// Only rows with Visible set count, so rows hidden by a filter are left out.
        /// </summary>
        protected List<string> Shown => m_list.Rows.Cast<DataGridViewRow>().Where(r => r.Visible).Select(r => (string)r.Cells["Subject"].Value).ToList();

        protected DataGridViewRow Row(string subject) => m_list.Rows.Cast<DataGridViewRow>().Single(r => (string)r.Cells["Subject"].Value == subject);

        /// <summary>
        /// Reads the logged-in user's tasks from the server, not from the grid. It throws unless
        /// exactly one has the subject.
        /// </summary>
        protected static TaskItem Stored(string subject) => ServerProvider.Server.TaskDB.ListByUser(PELDEBEX.Client.Global.Global.LoginUserId).Single(t => t.Subject == subject);

        protected void Select(params string[] subjects)
        {
            // Clearing first makes the selection exactly the given rows; with no subjects, nothing
            // stays selected.
            m_list.ClearSelection();
            foreach (var subject in subjects)
                Row(subject).Selected = true;
        }

        protected ToolStripMenuItem Item(string caption) => Items(Panel.Controls.OfType<ToolStrip>().Single().Items).Single(i => i.Text == caption);

        /// <summary>
        /// Walks depth first: each menu item is followed by its dropdown items, so nested entries
        /// such as those under Filter are found.
        /// </summary>
        private static IEnumerable<ToolStripMenuItem> Items(ToolStripItemCollection items) => items.OfType<ToolStripMenuItem>().SelectMany(i => new[] { i }.Concat(Items(i.DropDownItems)));

        /// <summary>Runs the action, answering each dialog it opens as a user would; gives the dialogs' texts.</summary>
        protected static List<string> Answering(Action action, Action<Form> answer)
        {
            var texts = new List<string>();
            // This Windows Forms timer ticks on the UI thread, so it still fires while a modal
            // dialog's loop runs inside action.
            using (var timer = new Timer { Interval = 50 })
            {
                timer.Tick += delegate
                {
                    // Each tick handles at most one dialog; a second dialog is caught on a later
                    // tick.
                    var dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal && f.Visible);
                    if (dialog == null)
                        return;
                    // Mono's message box keeps its text in this field.
                    texts.Add((string)dialog.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(dialog) ?? dialog.Text);
                    // Setting DialogResult closes the modal form and returns control to action.
                    answer(dialog);
                };
                timer.Start();
                action();
            }
            return texts;
        }

        /// <summary>
        /// Every dialog gets the same answer, OK unless another is given.
        /// </summary>
        protected List<string> Click(string caption, DialogResult answer = DialogResult.OK) => Answering(Item(caption).PerformClick, dialog => dialog.DialogResult = answer);
    }
}
