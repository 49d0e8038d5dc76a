/*
 * Tests that the task panel follows changes. The changes covered are filter menu clicks, tasks
 * added to the server's store after start, and the server time changed event. The filter test also
 * checks that filter choices survive a restart.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PELDEBEX.Client.Framework;
using PELDEBEX.Client.Framework.Default.EventArgs;
using PELDEBEX.Client.Framework.Generic;
using PELDEBEX.ServerCluster.Client;
using Xunit;
using TaskItem = PELDEBEX.ServerCluster.Task.Task;

namespace PELDEBEX.Tests
{
    public class UpdateTests : PanelTest
    {
        [Fact]
        public void FilterItemsChangeTheRowsAndAreKept()
        {
            // Held so that, after the filter toggle, the check can confirm the grid kept the same
            // row object.
            var row = Row("Review contract");
            Item("Show completed").PerformClick();
            Assert.Contains("Send invoices", Shown);
            Assert.Same(row, Row("Review contract"));

            Item("Created by me").PerformClick();
            // With Created by me on, only these three sample tasks stay visible, in this order.
            Assert.Equal(new[] { "Plan team offsite", "Review contract", "Send invoices" }, Shown);
            Item("Shared with me").PerformClick();
            Item("Assigned to me").PerformClick();
            // After Shared with me and Assigned to me are also clicked, no row is visible.
            Assert.Empty(Shown);

            Restart();
            // After a restart, the four Filter items keep the check states they had before.
            Assert.Equal(new[] { false, false, false, true }, Item("Filter").DropDownItems.Cast<System.Windows.Forms.ToolStripMenuItem>().Select(i => i.Checked));
            Assert.Empty(Shown);
        }

        [Fact]
        public void ANewTaskIsListedWhenTheFilterShowsIt()
        {
            var open = Stored("Call supplier");
            var done = Stored("Send invoices");
            foreach (var task in new[] { open, done })
            {
                // With a fresh Id, each updated copy reaches the panel as a task it has not listed
                // yet.
                task.Id = Guid.NewGuid();
                task.Subject += " again";
                ServerProvider.Server.TaskDB.Update(task);
            }
            Assert.Contains("Call supplier again", Shown);
            // All rows are searched, hidden ones included. This shows the completed copy was not
            // added at all while completed tasks are filtered out.
            Assert.DoesNotContain("Send invoices again", m_list.Rows.Cast<System.Windows.Forms.DataGridViewRow>().Select(r => r.Cells["Subject"].Value));
        }

        [Fact]
        public void ServerTimeChangedTurnsListedTasksToLocalTime()
        {
            var listed = new NewEventArgs<TaskItem>(Stored("Call supplier"), Guid.Empty, false);
            var other = new NewEventArgs<TaskItem>(new TaskItem { Id = Guid.NewGuid() }, Guid.Empty, false);
            // First raised with plain EventArgs, which the panel must accept. Then it is raised
            // with a list whose first task is not in the grid.
            ModuleInfoCollection.DefaultModule.RaiseEvent(EventNames.ServerTimeChangedEvent, null, EventArgs.Empty);
            ModuleInfoCollection.DefaultModule.RaiseEvent(EventNames.ServerTimeChangedEvent, null, new ItemUpdatedEventArgs<NewEventArgs<TaskItem>>(new List<NewEventArgs<TaskItem>> { other, listed }));

            Select("Call supplier");
            var task = Panel.Selection.Single().Item;
            Assert.Equal(DateTimeKind.Local, task.StartDate.Kind);
            // The stored start time is UTC; after the event, the listed task holds it converted to
            // local time.
            Assert.Equal(new DateTime(2026, 12, 10, 9, 0, 0, DateTimeKind.Utc).ToLocalTime(), task.StartDate);
        }
    }
}
