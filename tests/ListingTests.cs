/*
 * Checks what the task panel lists and offers after sign-in, and what happens when a name matches
 * no user. The first test pins the rows the default filter leaves visible, their order, cell
 * values, column headers, filter menu entries and command captions. The second expects
 * Program.Start to show one message and return no form.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using PELDEBEX.Client;
using Xunit;

namespace PELDEBEX.Tests
{
    public class ListingTests : PanelTest
    {
        [Fact]
        public void ListsTheTasksTheSavedFilterSelects()
        {
            // The default filter: created by me, assigned to me, shared with me; completed ones hidden. Latest due first.
            Assert.Equal(new[] { "Plan team offsite", "Prepare quarterly report", "Call supplier", "Review contract" }, Shown);
            Assert.False(Row("Send invoices").Visible);

            var row = Row("Prepare quarterly report");
            // Task dates are stored as UTC and the cells show local time, so the expected values
            // are converted the same way.
            Assert.Equal(new DateTime(2026, 12, 1, 9, 0, 0, DateTimeKind.Utc).ToLocalTime(), row.Cells["StartDate"].Value);
            Assert.Equal(new DateTime(2026, 12, 20, 17, 0, 0, DateTimeKind.Utc).ToLocalTime(), row.Cells["EndDate"].Value);
            Assert.Equal(new object[] { "In progress", "High", "Meeting", 40f, "bob", "" }, new[] { "Status", "Priority", "Type", "Progress", "AssignedTo", "LinkedTo" }.Select(c => row.Cells[c].Value));
            Assert.NotNull(row.Cells["AttIcon"].Value);
            // Only a task with an attachment gets an icon; the others keep a null cell, which the
            // list draws blank.
            Assert.Null(Row("Call supplier").Cells["AttIcon"].Value);
            Assert.Equal("Acme Ltd", Row("Call supplier").Cells["LinkedTo"].Value);

            Assert.Equal(new[] { "Subject", "Start", "Due", "Status", "Progress", "Assigned to", "Linked to" }, new[] { "Subject", "StartDate", "EndDate", "Status", "Progress", "AssignedTo", "LinkedTo" }.Select(c => m_list.Columns[c].HeaderText));
            Assert.Equal(new[] { "Created by me", "Assigned to me", "Shared with me", "Show completed" }, Item("Filter").DropDownItems.Cast<ToolStripItem>().Select(i => i.Text));
            foreach (var caption in new[] { "Open", "Assign to", "Mark as complete", "Show history", "Link to", "Copy", "Delete" })
                Assert.NotNull(Item(caption));
        }

        [Fact]
        public void AnUnknownUserIsToldSo()
        {
            Form main = null;
            var texts = Answering(() => main = Program.Start(DataFile, "mallory"), dialog => dialog.DialogResult = DialogResult.OK);
            Assert.Null(main);
            Assert.Equal(new[] { "There is no user named mallory." }, texts);
        }
    }
}
