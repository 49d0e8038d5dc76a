/*
 * Shows the current user's tasks as a log list: it builds one table row per task, filters rows
 * through a persisted filter menu, and offers commands to open, assign, complete, copy, link and
 * delete tasks. The constructor creates the command buttons and the filter menu, and the menu
 * handler writes the check states into the shared TaskFilter. IsItemVisible reads that same filter
 * to decide which tasks appear, both for list filtering and for tasks pushed by the server. Server
 * messages and time-change events are routed through RegisterHandlers into the base class's create
 * and update paths. Dates are converted to local time before display.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.XtraBars;
using PELDEBEX.Library.BasePanels;
using PELDEBEX.Client.Config;
using PELDEBEX.Client.Framework;
using PELDEBEX.Client.Framework.Generic;
using PELDEBEX.Client.Framework.Tasks;
using PELDEBEX.Client.Task.Components;
using DevExpress.XtraTreeList.Columns;
using PELDEBEX.Client.Language;
using PELDEBEX.Client.Framework.Business;
using PELDEBEX.Client.Icon;
using PELDEBEX.Client.Access.Proxy;
using DevExpress.XtraEditors.Controls;
using PELDEBEX.Client.Access.Cache;
using log4net;
using PELDEBEX.Client.Global;
using PELDEBEX.Library.FormLibrary;
using PELDEBEX.ServerCluster.Client;
using System.Drawing;
using PELDEBEX.ServerCluster.Common;
using PELDEBEX.ServerCluster.Entity;
using PELDEBEX.ServerCluster.Task;
using PELDEBEX.ServerCluster.Usr;
using System.Linq;

namespace PELDEBEX.Client.Task.LogPanel
{
    /// <summary>
    /// Log panel for tasks, bound to the server's task database. Column names created in
    /// GetDataTable must match those written in GetDataRow and referenced in CustomizeColumns and
    /// SetColName.
    /// </summary>
    [Client.Framework.Attributes.Module("Task.Module.LogPanel")]
    public class CtrlTaskLog : BaseLogPanel<PELDEBEX.ServerCluster.Task.Task>
    {
        private static readonly ILog s_log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Filter state shared by the filter menu handler and IsItemVisible. Its config is loaded
        /// in SetCommandButton before the menu items are built, so the check items start from the
        /// saved state.
        /// </summary>
        private readonly TaskFilter m_filter = new TaskFilter();
        /// <summary>
        /// Created lazily by GetLoadWorker and reused after that, so the panel keeps a single load
        /// worker.
        /// </summary>
        protected MyFilteredLoadWorker m_loadWorker;
        /// <summary>
        /// The filter submenu returned by AddCommandCheckItemList. FilterCommand_Execute walks its
        /// links, so it must be set before any filter item can be clicked.
        /// </summary>
        private BarSubItem m_mnuFilter;
        private IContainer components;

        public CtrlTaskLog()
            : base(ServerProvider.Server.TaskDB, ControlIconList.Task, ModuleName.Task, "Task.Module.Preview")
        {
            // Runs before SetCommandButton so the component container exists before any buttons
            // are added.
            InitializeComponent();
            SetCommandButton();
        }

        private IModule Module
        {
            // Uses the task module's primary module if it has one; otherwise it creates a module
            // through CreateModule(true) on each access.
            get { return ModuleInfoCollection.InstanceOf()[ModuleName.Task].PrimaryModule ?? ModuleInfoCollection.InstanceOf()[ModuleName.Task].CreateModule(true); }
        }

        protected override PELDEBEX.ServerCluster.Common.ItemType ItemType
        {
            get { return PELDEBEX.ServerCluster.Common.ItemType.Task; }
        }

        protected override string ItemName
        {
            get { return LanguageService.GetString(LangResPanel.Task); }
        }

        protected override string ItemNamePlural
        {
            get { return LanguageService.GetString(LangResPanel.Tasks); }
        }

        private void SetButtonManager()
        {
        }

        protected override LoadWorker<PELDEBEX.ServerCluster.Task.Task> GetLoadWorker()
        {
            // Creates the worker on the first call and returns the cached instance on later calls.
            return m_loadWorker ?? (m_loadWorker = new MyFilteredLoadWorker(this));
        }

        private BarSubItem MnuFilter { get => m_mnuFilter; set => m_mnuFilter = value; }

        /// <summary>
        /// The execute callback for every filter check item. It walks all items in the filter menu
        /// and copies each checked state into m_filter, so one call picks up the whole menu state,
        /// not just the item that was clicked.
        /// </summary>
        private void FilterCommand_Execute(BarItem item, AccessRight right)
        {
            // The two flags are kept apart because they lead to different refreshes. Changing
            // ownership or assignment filters reloads the data, while ShowCompleted only
            // re-filters the rows already loaded.
            bool filterChanged = false, forceHistory = false;
            foreach (LinkPersistInfo p in MnuFilter.LinksPersistInfo)
            {
                // Every link in the filter menu is expected to be a BarCheckItem whose Tag holds
                // the CommandInfo it was built from.
                var button = (BarCheckItem)p.Item;
                var taginfo = (CommandInfo)button.Tag;
                // The check state is compared with the filter value, so items whose state did not
                // change set no flag. Because of this, one pass handles any number of changed
                // items.
                if (taginfo.CaptionId == LangResCommon.CreatedByMe && m_filter.CreatedByMe != button.Checked)
                {
                    m_filter.CreatedByMe = button.Checked;
                    filterChanged = true;
                }
                else if (taginfo.CaptionId == LangResCommon.AssignedToMe && m_filter.AssignedToMe != button.Checked)
                {
                    m_filter.AssignedToMe = button.Checked;
                    filterChanged = true;
                }
                else if (taginfo.CaptionId == LangResCommon.SharedWithMe && m_filter.SharedWithMe != button.Checked)
                {
                    m_filter.SharedWithMe = button.Checked;
                    filterChanged = true;
                }
                else if (taginfo.CaptionId == LangResCommon.ShowCompleted && m_filter.ShowCompleted != button.Checked)
                {
                    m_filter.ShowCompleted = button.Checked;
                    forceHistory = true;
                }
            }

            // Saved on every click, even when nothing changed, so the stored config always matches
            // the menu.
            m_filter.SaveConfig();

            // RefreshData takes priority. If both an ownership filter and ShowCompleted changed in
            // one pass, only the full reload runs, and it also picks up the new ShowCompleted
            // value.
            if (filterChanged)
                RefreshData();
            else if (forceHistory)
                m_lvwList.RefreshFilter();
        }

        private void SetCommandButton()
        {
            // Add buttons.
            OpenButton = AddCommandButton(LangResCommon.OpenCaption, LangResCommon.OpenDescript, ControlIconList.Open, true, false, Open, CanExecuteIfSelected);
            // Registered with CanExecuteIfOneSelected and AccessRight.Write. Assign reads the
            // current assignees from the first selected task only.
            AddCommandButton(LangResCommon.AssignToCaption, LangResCommon.AssignToDescript, ControlIconList.Assign, true, true, Assign, CanExecuteIfOneSelected, AccessRight.Write);
            AddCommandButton(LangResCommon.MarkAsCompleteCaption, LangResCommon.MarkAsCompleteDescript, ControlIconList.Checkmark, false, true, MarkAsComplete, CanExecuteIfSelected, AccessRight.Write);
            AddCommandButton(LangResCommon.ShowHistoryCaption, LangResCommon.ShowHistoryDescript, ControlIconList.History, false, false, InvokeLogHistoryForm, CanExecuteIfSelected);
            AddCommandButton(LangResCommon.LinkToCaption, LangResCommon.LinkToDescript, ControlIconList.Find, false, false, LinkToCallback, CanExecuteIfSelected);

            // The filter
            m_filter.LoadConfig();
            // The filter parent button does nothing when run and is always enabled. Only its child
            // check items carry behavior.
            var filterButton = new CommandInfo(LangResCommon.FilterCaption, LangResCommon.FilterDescript, ControlIconList.Filter, true, true, delegate { }, (item, right) => item.Enabled = true);
            var commandInfos = new System.Collections.Generic.List<CommandInfo>();
            // The last argument is the initial check state, read from the config loaded just
            // above. All four items share FilterCommand_Execute.
            commandInfos.Add(new CommandInfo(LangResCommon.CreatedByMe, LangResCommon.CreatedByMe, -1, true, false, FilterCommand_Execute, (item, right) => item.Enabled = true, m_filter.CreatedByMe));
            commandInfos.Add(new CommandInfo(LangResCommon.AssignedToMe, LangResCommon.AssignedToMe, -1, true, false, FilterCommand_Execute, (item, right) => item.Enabled = true, m_filter.AssignedToMe));
            commandInfos.Add(new CommandInfo(LangResCommon.SharedWithMe, LangResCommon.SharedWithMe, -1, true, false, FilterCommand_Execute, (item, right) => item.Enabled = true, m_filter.SharedWithMe));
            commandInfos.Add(new CommandInfo(LangResCommon.ShowCompleted, LangResCommon.ShowCompleted, -1, true, false, FilterCommand_Execute, (item, right) => item.Enabled = true, m_filter.ShowCompleted));
            // Keeps the returned submenu so FilterCommand_Execute can later read every item's
            // check state.
            MnuFilter = AddCommandCheckItemList(filterButton, commandInfos, true);

            // Copy command button
            AddCommandButton(LangResCommon.CopyCaption, LangResCommon.CopyDescript, ControlIconList.Copy, false, true, Copy, CanExecuteIfSelected);

            // Remove command button
            m_cmdDelete = AddCommandButton(LangResCommon.DeleteTasksCaption, LangResCommon.DeleteTasksDescript, ControlIconList.Delete, false, false, Remove, CanExecuteIfSelected, AccessRight.Remove);
        }

        protected override void Copy()
        {
            // Packs the view module and all selected rows into one drag item, so a paste receives
            // the whole selection.
            var data = new TaskDragItem(m_viewModule, m_lvwList.SelectionArgs.ToArray());
            var dataObject = new DataObject();
            dataObject.SetData(typeof(TaskDragItem), data);
            // Stores the data under the TaskDragItem type as the key. Passing true keeps the data
            // on the clipboard after the application exits.
            System.Windows.Forms.Clipboard.SetDataObject(dataObject, true);
        }

        public override void RegisterHandlers()
        {
            base.RegisterHandlers();
            // Task messages from the server are handled here; the trailing false is passed to
            // every AddSupportedEvent call. New tasks go through a visibility check, while the
            // three update messages below share one handler.
            ModuleInfoCollection.DefaultModule.AddSupportedEvent<PELDEBEX.ServerCluster.Task.Task, TaskMessageType>(TaskMessageType.NewTask, HandleReceivedCreated, false);
            ModuleInfoCollection.DefaultModule.AddSupportedEvent<PELDEBEX.ServerCluster.Task.Task, TaskMessageType>(TaskMessageType.Reassigned, HandleReceivedUpdated, false);
            ModuleInfoCollection.DefaultModule.AddSupportedEvent<PELDEBEX.ServerCluster.Task.Task, TaskMessageType>(TaskMessageType.Completed, HandleReceivedUpdated, false);
            ModuleInfoCollection.DefaultModule.AddSupportedEvent<PELDEBEX.ServerCluster.Task.Task, TaskMessageType>(TaskMessageType.SubtasksChanged, HandleReceivedUpdated, false);
            // Convert the task dates to the local time zone
            ModuleInfoCollection.DefaultModule.AddSupportedEvent(EventNames.ServerTimeChangedEvent, ServerTimeChanged, false);
        }

        protected override EventArgs OnItemCreated(string key, object sender, EventArgs e)
        {
            // A null args value makes the method return null, so the base class does not add a
            // row. Tasks hidden by the current filter are also dropped before they reach the base
            // class.
            var args = (NewEventArgs<PELDEBEX.ServerCluster.Task.Task>)e;
            if (args == null || !IsItemVisible(args.Item))
                return null;
            return base.OnItemCreated(key, sender, args);
        }

        protected override EventArgs OnItemUpdated(string key, object sender, EventArgs e)
        {
            var args = (NewEventArgs<PELDEBEX.ServerCluster.Task.Task>)e;
            // Updates skip the visibility check and only reject null args.
            if (args == null)
                return null;
            return base.OnItemUpdated(key, sender, args);
        }

        private EventArgs ServerTimeChanged(string key, object sender, EventArgs e)
        {
            try
            {
                // Accepts only this exact generic event type; subclasses and other event types are
                // ignored.
                if (e.GetType() != typeof(Framework.Default.EventArgs.ItemUpdatedEventArgs<NewEventArgs<PELDEBEX.ServerCluster.Task.Task>>))
                    return null;
                var updated = (Framework.Default.EventArgs.ItemUpdatedEventArgs<NewEventArgs<PELDEBEX.ServerCluster.Task.Task>>)e;
                for (var i = 0; i < updated.Args.Count; i++)
                {
                    var arg = updated.Args[i];
                    // Only tasks already in the list are adjusted. Unknown UIDs are skipped.
                    var foundArg = m_lvwList.FindArgs(arg.UID);
                    if (foundArg == null)
                        continue;
                    // Both dates are converted in place on the listed item, and the row is then
                    // refreshed through UpdateArgs.
                    foundArg.Item.StartDate = foundArg.Item.StartDate.ToLocalTime();
                    foundArg.Item.EndDate = foundArg.Item.EndDate.ToLocalTime();
                    m_lvwList.UpdateArgs(foundArg, false, true);
                }
            }
            catch (Exception ex)
            {
                // Any failure in the loop is logged rather than thrown. Tasks processed before the
                // failure keep their converted dates.
                s_log.Error("Failed to adjust task date time values to the local time zone.", ex);
            }
            return null;
        }

        protected override bool OnRemove()
        {
            // Permission is checked for the whole selection at once. If it fails, nothing is
            // deleted and an information box is shown.
            if (!Shared.PermissionDB.IsAuthorized(Selection.ToArray(), AccessRight.Remove))
            {
                PELDEBEXMessageBox.Show(LanguageService.GetString(LangResPermission.RemoveTaskErrTxt), LanguageService.GetString(LangResPermission.CantPerformThisAction), MessageBoxButtons.OK, MessageBoxIcon.Information);
                return false;
            }

            var prompt = ClientPrompt.Prompt;
            // Confirmation is asked only when the selection reaches the configured threshold. For
            // example, with a threshold of 5, deleting 3 tasks skips the prompt, while deleting 5
            // asks Yes/No. Any answer other than Yes cancels.
            if (Selection.Count >= prompt.LogItemsConfirmDelete
                && PELDEBEXMessageBox.Show(this, string.Format(LanguageService.GetString(LangResCommon.DeleteItemsPrompt), Selection.Count, ItemNamePlural.ToLower()), LanguageService.GetString(LangResCommon.DeleteItemsTitle), MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
            {
                return false;
            }

            // Each selected task is marked as removed on the server one at a time. Returning true
            // then tells the base class the removal went ahead.
            foreach (var s in Selection)
                Server.TaskDB.MarkAsRemoved(s.Item.Id);
            return true;
        }
        private void Assign()
        {
            // Make sure all of the selected tasks are owned by this user
            if (Selection.Any(s => s.Item.OwnerId != Global.Global.LoginUserId))
            {
                PELDEBEXMessageBox.Show(LanguageService.GetString(LangResPermission.AssignFromToTaskOwnerErrTxt), LanguageService.GetString(LangResPermission.AssignNotAssignedCancelled), MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            // Get user list and display it.
            var users = Shared.UserDB.ReadAll().Select(x => new Tuple<string, Guid>(x.Name, x.Id)).ToArray();
            using (var assignFrm = new FrmChooseUser(users))
            {
                // The dialog is preselected with the first selected task's assignees. The chosen
                // set then replaces the assignees on every selected task.
                assignFrm.SetSelectedUsers(ServerProvider.Server.TaskDB.GetTaskAssignees(Selection.First().Item.Id));
                if (assignFrm.ShowDialog(Global.Global.FrmMain) != DialogResult.OK)
                    return;
                var assignees = assignFrm.GetSelectedUsers();
                foreach (var s in Selection)
                {
                    var log = s.Item;
                    if (log.OwnerId == Global.Global.LoginUserId)
                        Server.TaskDB.UpdateTaskAssigneees(log.Id, assignees);
                }

                // Rows are refreshed after all server updates have been made.
                m_lvwList.UpdateArgsRange(Selection, true, true);
            }
        }

        private void MarkAsComplete()
        {
            var propertyList = ServerProvider.Server.TaskPropertyDB.ReadAll();
            // Uses the first Status property flagged as completed. If none exists, the tasks only
            // get 100 percent and keep their status.
            var complete = propertyList.FirstOrDefault(p => p.PropertyType == TaskPropertyType.Status && p.IsCompleted);
            foreach (var s in Selection)
            {
                var log = s.Item;
                log.PercentComplete = 100;
                // Flags the percentage change explicitly, alongside the new value, before the
                // update is sent.
                log.DidPercentCompleteChange = true;
                if (complete != null)
                    log.Status = complete;
                // The row's item is replaced with the object the server returns. History is then
                // recorded for the local task object.
                s.Item = ServerProvider.Server.TaskDB.Update(log);
                ServerProvider.Server.TaskDB.RecordTaskHistory(log, Global.Global.LoginUserId);
            }

            m_lvwList.UpdateArgsRange(Selection, true, true);
        }

        private void InvokeLogHistoryForm()
        {
            // Runs the task module's AllHistory action once for each selected row.
            foreach (var s in Selection)
                Module.PerformAction<PELDEBEX.ServerCluster.Task.Task, Framework.Tasks.TaskKeys>(Framework.Tasks.TaskKeys.AllHistory, this, s);
        }

        private void LinkToCallback()
        {
            // Only the first selected task is used, even when several are selected.
            var task = Selection.First().Item;
            // Check if the log is in some client.
            var relations = ServerProvider.Server.ItemRelationDB.ListAll(Global.Global.LoginUserId, ItemType.Task, task.Id);
            // Relations the user owns are checked first. Shared relations are queried only when
            // there are none.
            if (relations.Count == 0)
                // Check if the log is in some shared client.
                relations = ServerProvider.Server.ItemRelationDB.ListAllShared(Global.Global.LoginUserId, ItemType.Task, task.Id);
            var rel = relations.FirstOrDefault();
            if (rel == null)
                return;
            // Links to the left side of the first relation found. If neither query returns any
            // relation, nothing happens.
            var u = new EntityBase(rel.LeftType, rel.LeftId);
            LinkClient(u);
        }

        public override DataTable GetDataTable()
        {
            var dt = new DataTable("TaskTable");
            // UID is the primary key, so every task row needs a unique UID.
            dt.PrimaryKey = new[] { dt.Columns.Add("UID", typeof(string)) };
            dt.Columns.Add("ParentID", typeof(string));
            dt.Columns.Add("ImageIndex", typeof(int));
            dt.Columns.Add("TypeIcon", typeof(Image));
            dt.Columns.Add("AttIcon", typeof(Image));
            dt.Columns.Add("PriorityIcon", typeof(int));
            dt.Columns.Add("Priority", typeof(string));
            dt.Columns.Add("Subject", typeof(string));
            dt.Columns.Add("StartDate", typeof(DateTime));
            dt.Columns.Add("EndDate", typeof(DateTime));
            dt.Columns.Add("Type", typeof(string));
            dt.Columns.Add("StatusIcon", typeof(int));
            dt.Columns.Add("Status", typeof(string));
            dt.Columns.Add("Progress", typeof(float));
            dt.Columns.Add("AssignedTo", typeof(string));
            dt.Columns.Add("LinkedTo", typeof(string));
            return dt;
        }

        public override bool GetDataRow(NewEventArgs<PELDEBEX.ServerCluster.Task.Task> log, DataRow row)
        {
            row["UID"] = log.UID;
            row["ParentID"] = log.ParentID;
            row["ImageIndex"] = log.ImageIndex;
            row["TypeIcon"] = ControlIconList.ImageList.Images[ControlIconList.Task];
            row["Subject"] = log.Item.Subject;
            // Dates whose local year is not later than the SQL minimum date's year are left as
            // DBNull, so placeholder minimum dates show as empty cells.
            if (log.Item.StartDate.ToLocalTime().Year > Constants.SqlMinimumDateTime.Year)
                row["StartDate"] = log.Item.StartDate.ToLocalTime();
            if (log.Item.EndDate.ToLocalTime().Year > Constants.SqlMinimumDateTime.Year)
                row["EndDate"] = log.Item.EndDate.ToLocalTime();
            row["Progress"] = log.Item.PercentComplete;
            // Asks the server about attachments for each row built.
            if (ServerProvider.Server.TaskDB.HasAttachments(log.Item.Id))
                row["AttIcon"] = ControlIconList.ImageList.Images[ControlIconList.Attachment];
            // Status, priority and type are optional. When they are missing, their cells stay
            // DBNull.
            if (log.Item.Status != null)
            {
                row["StatusIcon"] = log.Item.Status.IconIndex;
                row["Status"] = log.Item.Status.Name;
            }

            if (log.Item.Priority != null)
            {
                row["PriorityIcon"] = log.Item.Priority.IconIndex;
                row["Priority"] = log.Item.Priority.Name;
            }

            if (log.Item.Type != null)
                row["Type"] = log.Item.Type.Name;

            // Format assigned people and linked entities to strings
            var assignedNames = log.Item.AssignedTo.Select(e => Shared.CommonDB.GetEntityItem(new EntityBase(EntityType.User, e))).Where(e => e != null).Select(e => e.Name).ToArray();
            row["AssignedTo"] = string.Join(", ", assignedNames);
            // Linked entities are resolved the same way, but their names are sorted alphabetically
            // before joining.
            var linkedNames = log.Item.LinkedTo.Select(e => Shared.CommonDB.GetEntityItem(new EntityBase(e.EntityType, e.Id))).Where(e => e != null).Select(e => e.Name).OrderBy(name => name).ToArray();
            row["LinkedTo"] = string.Join(", ", linkedNames);

            return true;
        }

        public override void CustomizeColumns()
        {
            CustomizeImageColumn("TypeIcon");
            CustomizeImageColumn("AttIcon");
            CustomizeProgressColumn("Progress", LanguageService.GetString(LangResList.Progress));
            // Width and caption are set after CustomizeProgressColumn for this column.
            m_lvwList.Columns["Progress"].Width = 50;
            m_lvwList.Columns["Subject"].Caption = LanguageService.GetString(LangResList.Subject);
            m_lvwList.Columns["Subject"].Width = 150;
            m_lvwList.Columns["AssignedTo"].Caption = LanguageService.GetString(LangResList.AssignTo);
            m_lvwList.Columns["AssignedTo"].Width = 100;
            m_lvwList.Columns["Type"].Caption = LanguageService.GetString(LangResList.Type);
            m_lvwList.Columns["Type"].Width = 50;
            CustomizeDateColumn("StartDate", LangResList.StartDate);
            CustomizeDateColumn("EndDate", LangResList.DueDate);
            // Rows are sorted by due date, latest first, by default.
            m_lvwList.Columns["EndDate"].SortOrder = SortOrder.Descending;

            var types = ServerProvider.Server.TaskPropertyDB.ReadAll().Where(t => t.PropertyType == TaskPropertyType.Status).ToList();
            var statusImages = new System.Collections.Generic.List<ImageComboBoxItem>();
            for (var i = 0; i < types.Count; i++)
                statusImages.Add(new ImageComboBoxItem("", types[i].IconIndex, types[i].IconIndex));
            CustomizeImageListColumn("StatusIcon", ControlIconList.TaskStatusIcons, statusImages, false);
            m_lvwList.Columns["StatusIcon"].Width = 20;
            m_lvwList.Columns["Status"].Width = 50;

            // Reads the properties again and keeps only priorities, built in the same way as the
            // status icons.
            types = ServerProvider.Server.TaskPropertyDB.ReadAll().Where(t => t.PropertyType == TaskPropertyType.Priority).ToList();
            var priorityImages = new System.Collections.Generic.List<ImageComboBoxItem>();
            for (var i = 0; i < types.Count; i++)
                priorityImages.Add(new ImageComboBoxItem("", types[i].IconIndex, types[i].IconIndex));
            CustomizeImageListColumn("PriorityIcon", ControlIconList.TaskPriorityIcons, priorityImages, false);
            m_lvwList.Columns["PriorityIcon"].Width = 20;
            m_lvwList.Columns["Priority"].Width = 50;

            m_lvwList.Columns["LinkedTo"].Caption = LanguageService.GetString(LangResList.Linked_to);
            m_lvwList.Columns["LinkedTo"].Width = 100;
        }

        protected override void SetColName()
        {
            // Resets the captions of the localized columns. Columns not listed keep their current
            // captions.
            m_lvwList.Columns["Subject"].Caption = LanguageService.GetString(LangResList.Subject);
            m_lvwList.Columns["EndDate"].Caption = LanguageService.GetString(LangResList.DueDate);
            m_lvwList.Columns["Progress"].Caption = LanguageService.GetString(LangResList.Progress);
            m_lvwList.Columns["Status"].Caption = LanguageService.GetString(LangResList.Status);
            m_lvwList.Columns["AssignedTo"].Caption = LanguageService.GetString(LangResList.AssignTo);
            m_lvwList.Columns["LinkedTo"].Caption = LanguageService.GetString(LangResList.Linked_to);
        }

        protected override bool DrawIcon(TreeListColumn treeListColumn)
        {
            // Only the TypeIcon column is drawn as an icon.
            return treeListColumn.FieldName == "TypeIcon";
        }

        private EventArgs HandleReceivedCreated(string key, object sender, EventArgs e)
        {
            var args = (Framework.Default.EventArgs.MessageReceivedArgs<PELDEBEX.ServerCluster.Task.Task, TaskMessageType>)e;
            // Tasks hidden by the current filter are ignored. Visible ones are passed straight to
            // the base class's OnItemCreated, wrapped for the logged-in user with the third
            // argument set to true.
            if (!IsItemVisible(args.Item))
                return null;
            base.OnItemCreated(null, null, new NewEventArgs<PELDEBEX.ServerCluster.Task.Task>(args.Item, Global.Global.LoginUserId, true));
            return null;
        }

        public override bool IsArgsVisible(NewEventArgs<PELDEBEX.ServerCluster.Task.Task> args)
        {
            return IsItemVisible(args.Item);
        }

        private bool IsItemVisible(PELDEBEX.ServerCluster.Task.Task t)
        {
            // A null assignee list is treated as empty, so the Contains checks below are always
            // safe.
            var assignees = t.AssignedTo ?? new System.Collections.Generic.List<Guid>();
            // Completed tasks are hidden first, regardless of the other filters, unless
            // ShowCompleted is on.
            if (!m_filter.ShowCompleted && t.Status != null && t.Status.IsCompleted)
                return false;
            // The three remaining filters combine with OR, and with all three off no task is
            // visible. For example, a task owned by the user with only CreatedByMe on is shown. A
            // task owned by someone else and assigned to the user, with only SharedWithMe on, is
            // hidden.
            if (m_filter.AssignedToMe && assignees.Contains(Global.Global.LoginUserId))
                return true;
            if (m_filter.CreatedByMe && t.OwnerId == Global.Global.LoginUserId)
                return true;
            // "Shared" means the user is neither the owner nor an assignee.
            if (m_filter.SharedWithMe && t.OwnerId != Global.Global.LoginUserId && !assignees.Contains(Global.Global.LoginUserId))
                return true;
            return false;
        }

        private EventArgs HandleReceivedUpdated(string key, object sender, EventArgs e)
        {
            var args = (Framework.Default.EventArgs.MessageReceivedArgs<PELDEBEX.ServerCluster.Task.Task, TaskMessageType>)e;
            // Updates skip the visibility check and go straight to the base class's OnItemUpdated.
            base.OnItemUpdated(null, null, new NewEventArgs<PELDEBEX.ServerCluster.Task.Task>(args.Item, Global.Global.LoginUserId, true));
            return null;
        }

        protected override void Dispose(bool disposing)
        {
            // Releases the container created in InitializeComponent before the base class
            // disposes.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        }
    }
}
