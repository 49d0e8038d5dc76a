/*
 * Checks the panel's change commands, Assign to and Mark as complete. Assign to edits a task's
 * assignees through a checked-list dialog, and Mark as complete updates each selected task. Each
 * test drives toolbar items by caption and answers the dialogs they open, then compares the grid
 * cells with what the server stores.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace PELDEBEX.Tests
{
    public class ChangeTests : PanelTest
    {
        [Fact]
        public void AssignToWritesTheCheckedUsers()
        {
            Select("Call supplier");
            // Cancel changes nothing.
            Click("Assign to", DialogResult.Cancel);
            Assert.Equal("carol", Row("Call supplier").Cells["AssignedTo"].Value);

            string[] preset = null;
            Answering(Item("Assign to").PerformClick, dialog =>
            {
                var users = dialog.Controls.OfType<CheckedListBox>().Single();
                preset = users.CheckedItems.Cast<string>().ToArray();
                // Checking a second user next to the preset carol must then show in the row and in
                // storage as bob, carol.
                users.SetItemChecked(1, true);
                dialog.DialogResult = DialogResult.OK;
            });
            Assert.Equal(new[] { "carol" }, preset);
            Assert.Equal("bob, carol", Row("Call supplier").Cells["AssignedTo"].Value);
            Assert.Equal(new[] { "bob", "carol" }, Stored("Call supplier").AssignedTo.Select(id => PELDEBEX.Client.Access.Cache.Shared.UserDB.UserFromUserId(id).Name));
        }

        [Fact]
        public void AssignToRefusesATaskOfAnotherOwner()
        {
            Select("Review contract");
            Assert.Equal(new[] { "You can only assign your own tasks." }, Click("Assign to"));
            Assert.Equal("alice", Row("Review contract").Cells["AssignedTo"].Value);
        }

        [Fact]
        public void MarkAsCompleteCompletesEachSelectedTask()
        {
            Select("Call supplier", "Prepare quarterly report");
            Click("Mark as complete");
            foreach (var subject in new[] { "Call supplier", "Prepare quarterly report" })
            {
                Assert.Equal(new object[] { "Completed", 100f }, new[] { "Status", "Progress" }.Select(c => Row(subject).Cells[c].Value));
                // Completed rows stay visible right after the command, even though the default
                // filter hides completed tasks.
                Assert.True(Row(subject).Visible);
                var stored = Stored(subject);
                Assert.Equal(new object[] { "Completed", 100f }, new object[] { stored.Status.Name, stored.PercentComplete });
                // Completing a task records history: exactly one entry per task, carrying the new
                // completed status.
                Assert.Equal(stored.StatusId, PELDEBEX.ServerCluster.Client.ServerProvider.Server.TaskDB.ReadHistory(stored.Id).Single().StatusId);
            }
        }
    }
}
