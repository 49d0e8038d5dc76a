/*
 * Tests the panel's viewing commands on selected tasks: Open, Show history, Link to and Copy.
 * Results are read from the dialog texts that Click collects, or from the clipboard.
 */
using System.Linq;
using System.Windows.Forms;
using PELDEBEX.Client.Task.Components;
using Xunit;

namespace PELDEBEX.Tests
{
    public class ViewTests : PanelTest
    {
        [Fact]
        public void OpenShowsEachSelectedTask()
        {
            Select();
            // With no row selected, Open is disabled.
            Assert.False(Item("Open").Enabled);
            Select("Call supplier", "Prepare quarterly report");
            var texts = Click("Open");
            // One dialog per selected task, not in the order given to Select: the quarterly
            // report's dialog comes first.
            Assert.Equal(2, texts.Count);
            Assert.Contains("Subject: Prepare quarterly report", texts[0]);
            Assert.Contains("Assigned to: bob", texts[0]);
            Assert.Contains("Progress: 40%", texts[0]);
            Assert.Contains("Subject: Call supplier", texts[1]);
            Assert.Contains("Assigned to: carol", texts[1]);
        }

        [Fact]
        public void ShowHistoryShowsWhatWasRecorded()
        {
            Select("Call supplier");
            Assert.Equal(new[] { "This task has no history." }, Click("Show history"));
            // Completing the task adds a history entry by the logged-in user with status and
            // progress.
            Click("Mark as complete");
            Assert.EndsWith("alice: Completed, 100%", Click("Show history").Single());
        }

        [Fact]
        public void LinkToShowsTheOwnLinkElseTheShared()
        {
            Select("Call supplier");
            Assert.Equal(new[] { "Acme Ltd" }, Click("Link to"));
            Select("Review contract");
            // The first two tasks show the same link. The third opens no dialog, so Click returns
            // an empty list.
            Assert.Equal(new[] { "Acme Ltd" }, Click("Link to"));
            Select("Prepare quarterly report");
            Assert.Empty(Click("Link to"));
        }

        [Fact]
        public void CopyPutsTheSelectedTasksOnTheClipboard()
        {
            Select("Call supplier", "Review contract");
            Click("Copy");
            var item = (TaskDragItem)Clipboard.GetDataObject().GetData(typeof(TaskDragItem));
            Assert.Equal(new[] { "Call supplier", "Review contract" }, item.Items.Select(i => i.Item.Subject));
            // The copied item also carries the viewer module's name.
            Assert.Equal("Task.Module.Viewer", item.Module);
        }
    }
}
