/*
 * Shows a message box captioned with the task's subject for a module action on a task. The box
 * holds either the task's fields or its recorded history. PerformAction picks History for the
 * AllHistory key and Fields for any other key, and does nothing unless the item is a task. Both
 * texts are built from localized format strings, and user ids are turned into names through the
 * shared user cache.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using PELDEBEX.Client.Access.Cache;
using PELDEBEX.Client.Framework;
using PELDEBEX.Client.Framework.Attributes;
using PELDEBEX.Client.Framework.Generic;
using PELDEBEX.Client.Framework.Tasks;
using PELDEBEX.Client.Language;
using PELDEBEX.Library.FormLibrary;
using PELDEBEX.ServerCluster.Client;
using PELDEBEX.ServerCluster.Common;
using TaskItem = PELDEBEX.ServerCluster.Task.Task;

namespace PELDEBEX.Client.Task.Viewer
{
    /// <summary>Shows a task: its fields (Open, Preview) or the history recorded for it (AllHistory).</summary>
    [Module(ModuleName.Task)]
    public class TaskViewerModule : IModule
    {
        public void PerformAction<T, TKeys>(TKeys key, object sender, NewEventArgs<T> args) where T : EntityBase
        {
            var task = args.Item as TaskItem;
            if (task != null)
                PELDEBEXMessageBox.Show(Equals(key, TaskKeys.AllHistory) ? History(task) : Fields(task), task.Subject, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// When the cache gives no user for the id, the name is null, and string.Join and
        /// string.Format show it as empty text.
        /// </summary>
        private static string UserName(Guid id) => Shared.UserDB.UserFromUserId(id)?.Name;

        private static string Fields(TaskItem task)
        {
            return string.Format(LanguageService.GetString("Task.Viewer.Fields"), task.Subject, task.StartDate.ToLocalTime(), task.EndDate.ToLocalTime(),
                task.Status?.Name, task.Priority?.Name, task.PercentComplete, string.Join(", ", task.AssignedTo.Select(UserName)));
        }

        private static string History(TaskItem task)
        {
            var history = ServerProvider.Server.TaskDB.ReadHistory(task.Id);
            if (history.Count == 0)
                return LanguageService.GetString("Task.Viewer.NoHistory");
            var statuses = ServerProvider.Server.TaskPropertyDB.ReadAll();
            // Each history entry becomes one line. Its status id is looked up in the property list
            // read once above, so a status id with no matching property shows an empty status.
            return string.Join(Environment.NewLine, history.Select(h => string.Format(LanguageService.GetString("Task.Viewer.HistoryEntry"),
                UserName(h.UserId), h.Date.ToLocalTime(), statuses.FirstOrDefault(s => s.Id == h.StatusId)?.Name, h.PercentComplete)));
        }
    }
}
