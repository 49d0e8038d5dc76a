/*
 * Checks Delete on the task panel. The user's own tasks leave the list and stay gone after a
 * reload. A selection that holds another owner's task is refused as a whole. A confirmation
 * setting makes the panel ask before deleting.
 */
using System;
using System.Windows.Forms;
using PELDEBEX.Client.Config;
using Xunit;

namespace PELDEBEX.Tests
{
    public class DeleteTests : PanelTest
    {
        [Fact]
        public void DeleteRemovesTheOwnTasksForGood()
        {
            Select("Call supplier");
            Assert.Empty(Click("Delete"));
            Assert.DoesNotContain("Call supplier", Shown);
            Panel.RefreshData();
            Assert.Equal(new[] { "Plan team offsite", "Prepare quarterly report", "Review contract" }, Shown);
        }

        [Fact]
        public void DeleteRefusesATaskOfAnotherOwner()
        {
            Select("Call supplier", "Review contract");
            Assert.Equal(new[] { "You can only delete your own tasks." }, Click("Delete"));
            Assert.Contains("Call supplier", Shown);
        }

        [Fact]
        public void DeleteAsksFirstFromTheSetCount()
        {
            // With the prompt count set to 2, deleting two tasks asks first; answering No keeps
            // all four rows.
            UserSettings.Set(Tuple.Create("ClientPrompt.LogItemsConfirmDelete", (object)2));
            Select("Call supplier", "Prepare quarterly report");
            Assert.Equal(new[] { "Delete the 2 selected tasks?" }, Click("Delete", DialogResult.No));
            Assert.Equal(4, Shown.Count);
            Click("Delete", DialogResult.Yes);
            Assert.Equal(new[] { "Plan team offsite", "Review contract" }, Shown);
        }
    }
}
