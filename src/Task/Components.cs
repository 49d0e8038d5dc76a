using System;
using System.Collections.Generic;
using System.Linq;
using PELDEBEX.Client.Config;
using PELDEBEX.Client.Framework.Generic;
using PELDEBEX.Library.BasePanels;
using TaskItem = PELDEBEX.ServerCluster.Task.Task;

namespace PELDEBEX.Client.Task.Components
{
    /// <summary>
    /// Loads the signed-in user's tasks that the saved TaskFilter selects: created by the user, assigned to
    /// the user, or shared (neither). ShowCompleted is left to the panel.
    /// </summary>
    public class MyFilteredLoadWorker : LoadWorker<TaskItem>
    {
        public MyFilteredLoadWorker(BaseLogPanel<TaskItem> panel) : base(panel) { }

        public override List<TaskItem> Load()
        {
            var filter = TaskFilter.InstanceOf();
            filter.LoadConfig();
            var me = Global.Global.LoginUserId;
            return m_panel.Server.TaskDB.ListByUser(me).Where(t => filter.CreatedByMe && t.OwnerId == me || filter.AssignedToMe && t.AssignedTo.Contains(me)
                || filter.SharedWithMe && t.OwnerId != me && !t.AssignedTo.Contains(me)).ToList();
        }
    }

    /// <summary>Tasks carried to the clipboard, with the module that views them.</summary>
    [Serializable]
    public class TaskDragItem
    {
        public TaskDragItem(string module, NewEventArgs<TaskItem>[] items) { Module = module; Items = items; }

        public string Module { get; }
        public NewEventArgs<TaskItem>[] Items { get; }
    }
}
