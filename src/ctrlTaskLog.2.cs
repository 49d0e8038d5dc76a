/*
 * A task list panel built on a generic log panel base. It defines the table columns and fills one
 * row per task, fetching assignee names and linked item names from the server for each row.
 * Toolbar commands open, assign, mark complete, show history, find the linked item, copy and
 * delete tasks. A checked combo stores three filter options in the shared TaskFilter config and
 * refreshes the list. RegisterHandlers subscribes to live task messages: new tasks are added only
 * when DoesPassFilter accepts them, while assign, complete and update messages go to the base
 * without filtering.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.XtraBars;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Columns;
using log4net;
using PELDEBEX.Client.Access.Cache;
using PELDEBEX.Client.Access.Proxy;
using PELDEBEX.Client.Config;
using PELDEBEX.Client.Framework;
using PELDEBEX.Client.Framework.Attributes;
using PELDEBEX.Client.Framework.Business;
using PELDEBEX.Client.Framework.Default.EventArgs;
using PELDEBEX.Client.Framework.Generic;
using PELDEBEX.Client.Framework.Tasks;
using PELDEBEX.Client.Global;
using PELDEBEX.Client.Icon;
using PELDEBEX.Client.Language;
using PELDEBEX.Client.Task.Components;
using PELDEBEX.Library.BaseTreeList;
using PELDEBEX.Library.FormLibrary;

using PELDEBEX.ServerCluster.Client;
using PELDEBEX.ServerCluster.Common;
using PELDEBEX.ServerCluster.Task;

using BaseClientPanels = PELDEBEX.Library.BasePanels;
#endregion

namespace PELDEBEX.Client.Task.LogPanel
{
    [Module("Task.Module.LogPanel")]
    public class ctrlTaskLog : BaseClientPanels.BaseLogPanel<ServerCluster.Task.Task>
    {
        /// <summary>
        /// Logger named after the declaring type, found through reflection on the current method.
        /// </summary>
        private readonly static ILog s_logger = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Created on the first GetLoadWorker call and reused on later calls.
        /// </summary>
        protected MyFilteredLoadWorker m_loadWorker;

        #region --- Constructor ---

        /// <summary>
        /// Releases the designer container only on an explicit dispose, not from a finalizer, then
        /// lets the base release its own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            this.AutoScaleMode = AutoScaleMode.Font;
        }

        /// <summary>
        /// Each read looks up the primary module registered as "Task.Module.Viewer" again. When
        /// there is none, it creates one, so the result is not cached here and OnShowHistory
        /// repeats the lookup for every selected item.
        /// </summary>
        private IModule Viewer
        {
            get
            {
                var module = ModuleInfoCollection.InstanceOf()["Task.Module.Viewer"].PrimaryModule;
                module = module ?? ModuleInfoCollection.InstanceOf()["Task.Module.Viewer"].CreateModule(true);
                return module;
            }
        }

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// InitializeComponent must run first so the container exists. InitControls then builds the
        /// toolbar, and InitEvents hooks the custom sort onto the tree list that the base
        /// constructor provides.
        /// </summary>
        public ctrlTaskLog()
            : base(ServerProvider.Server.TaskDB, ControlIconList.Task, "Task.Module.Viewer", "Task.Module.Preview")
        {
            InitializeComponent();
            InitControls();
            InitEvents();
        }

        protected override ItemType ItemType { get { return ItemType.Task; } }
        protected override string ItemName { get { return LanguageService.GetString("Common.Entity.Task"); } }
        protected override string ItemNamePlural { get { return LanguageService.GetString("Common.Entity.TaskPlural"); } }
        #endregion

        private void InitEvents()
        {
            m_lvwList.CompareNodeValues += m_lvwList_CompareNodeValues;
        }


        /// <summary>
        /// The Priority column holds Image objects, so sorting on it compares each node's
        /// Priority.IconIndex instead. For example, IconIndex 2 against 0 gives a Result of 2, and
        /// the first node sorts after the second. GetDataRow leaves Priority empty for tasks with
        /// no priority. Comparing such a node throws, the error is logged, and e.Result is not set
        /// here.
        /// </summary>
        private void m_lvwList_CompareNodeValues(object sender, CompareNodeValuesEventArgs e)
        {
            if (e.Column != m_lvwList.Columns["Priority"])
                return;

            try
            {
                var arg1 = m_lvwList.FindArgs(e.Node1);
                var arg2 = m_lvwList.FindArgs(e.Node2);

                e.Result = arg1.Item.Priority.IconIndex - arg2.Item.Priority.IconIndex;
            }
            catch (Exception err)
            {
                // wasnt able to sort
                s_logger.Error("Error on compare node value", err);
            }
        }

        /// <summary>
        /// Lazily creates the loader and keeps it in m_loadWorker, so repeated calls return the
        /// same instance.
        /// </summary>
        protected override BaseClientPanels.LoadWorker<ServerCluster.Task.Task> GetLoadWorker()
        {
            return m_loadWorker ?? (m_loadWorker = new MyFilteredLoadWorker(this));
        }

        #region --- Menus and Controls ---
        private BarButtonItem ShowMineButton { get; set; }
        private BarButtonItem ShowOthersButton { get; set; }
        private BarEditItem ShowOptions { get; set; }
        /// <summary>
        /// Adds the command buttons in toolbar order. It then builds the show-options combo from
        /// the saved TaskFilter, whose initial value lists the checked options as "1", ",2" and
        /// ",4". With only AssignedToMe and SharedToMe saved, the string is "1,4".
        /// </summary>
        private void InitControls()
        {
            OpenButton = AddCommandButton("Common.Menu.View", "Common.Menu.View.Hint", ControlIconList.Open, true, false, Open, CanExecuteIfSelected);
            AddCommandButton("Task.Button.Assign", "Task.Button.Assign.Hint", ControlIconList.Assign, true, true, OnAssign, CanExecuteIfOneSelected);
            AddCommandButton("Task.Button.MarkComplete", "Task.Button.MarkComplete.Hint", ControlIconList.Checkmark, false, true, OnMarkComplete, CanExecuteIfSelected);
            AddCommandButton("Task.Button.ShowHistory", "Task.Button.ShowHistory.Hint", ControlIconList.History, false, false, OnShowHistory, CanExecuteIfSelected);
            AddCommandButton("Task.Button.Find", "Task.Button.Find.Hint", ControlIconList.Find, false, false, OnFind, CanExecuteIfSelected);

            var filter = TaskFilter.InstanceOf();
            filter.LoadConfig();
            var filterstring = (filter.AssignedToMe ? "1" : string.Empty) +
                               (filter.CreatedByMe ? ",2" : string.Empty) +
                               (filter.SharedToMe ? ",4" : string.Empty);

            // The order of these three captions sets the item indexes that OnShowChanged reads: 0
            // is assigned, 1 is mine, 2 is shared.
            var taskOptions = new[] { LanguageService.GetString("Task.Button.ShowOptions.Assigned"), LanguageService.GetString("Task.Button.ShowOptions.Mine"), LanguageService.GetString("Task.Button.ShowOptions.Shared") };
            // The combo's enable callback always sets Enabled to true, so the filter stays usable
            // even with no selection.
            ShowOptions = AddCommandItem(taskOptions, "Task.Button.ShowOptions", "Task.Button.ShowOptions.Hint", -1, true, true, filterstring, OnShowChanged, x => x.Enabled = true);

            AddCommandButton("Common.Menu.Copy", "Common.Menu.Copy.Hint", ControlIconList.Copy, false, true, Copy, CanExecuteIfSelected);
            // The delete command is created only when the user has the delete permission.
            // Otherwise RemoveButton is not assigned here.
            if (Administration.IsAllowed(Permission.AllowDeleteItems))
                RemoveButton = AddCommandButton("Common.Menu.Delete", "Common.Menu.Delete.Hint", ControlIconList.Delete, false, false, OnRemove, CanExecuteIfSelected);
        }
        /// <summary>
        /// Puts a TaskDragItem for the current selection on the clipboard, using its type as the
        /// data format. Passing true to SetDataObject keeps the data on the clipboard after the
        /// application exits.
        /// </summary>
        protected override void Copy()
        {
            var data = new DataObject();
            var item = new TaskDragItem(m_viewModule, m_lvwList.SelectionArgs.ToArray());

            data.SetData(typeof(TaskDragItem), item);
            Clipboard.SetDataObject(data, true);
        }
        #endregion

        #region --- Event Handlers ---
        /// <summary>
        /// Calls the base registration first, then adds the task messages. Create goes to
        /// OnNewItemReceived, which filters. AssignTask, MarkComplete and Update all go to
        /// OnUpdateTask, which does not filter. The generic ItemUpdated key goes to
        /// OnListItemUpdated.
        /// </summary>
        public override void RegisterHandlers()
        {
            base.RegisterHandlers();
            ModuleInfoCollection.DefaultModule.AddSupportedEvent<ServerCluster.Task.Task, TaskMessageType>(TaskMessageType.Create, OnNewItemReceived);
            ModuleInfoCollection.DefaultModule.AddSupportedEvent<ServerCluster.Task.Task, TaskMessageType>(TaskMessageType.AssignTask, OnUpdateTask);
            ModuleInfoCollection.DefaultModule.AddSupportedEvent<ServerCluster.Task.Task, TaskMessageType>(TaskMessageType.MarkComplete, OnUpdateTask);
            ModuleInfoCollection.DefaultModule.AddSupportedEvent<ServerCluster.Task.Task, TaskMessageType>(TaskMessageType.Update, OnUpdateTask);

            ModuleInfoCollection.DefaultModule.AddSupportedEvent("Default.EventKeys.ItemUpdated", OnListItemUpdated);
        }

        /// <summary>
        /// Uses a direct cast, so a null e gives null and returns null, while an argument of
        /// another type throws. Tasks rejected by DoesPassFilter are dropped by returning null
        /// before the base sees them.
        /// </summary>
        protected override EventArgs OnItemCreated(string key, object sender, EventArgs e)
        {
            var entityArgs = (NewEventArgs<ServerCluster.Task.Task>)e;
            if (entityArgs == null || !DoesPassFilter(entityArgs.Item))
                return null;

            // ToLocalTime leaves Local values unchanged and treats Utc or Unspecified values as
            // UTC. OnNewItemReceived and OnUpdateTask call the base methods directly, so items
            // from live messages skip this conversion.
            entityArgs.Item.StartDate = entityArgs.Item.StartDate.ToLocalTime();
            entityArgs.Item.EndDate = entityArgs.Item.EndDate.ToLocalTime();

            return base.OnItemCreated(key, sender, entityArgs);
        }

        /// <summary>
        /// Unlike OnItemCreated, this does not consult the filter, so any update reaching it is
        /// passed to the base after the date conversion.
        /// </summary>
        protected override EventArgs OnItemUpdated(string key, object sender, EventArgs e)
        {
            var entityArgs = (NewEventArgs<ServerCluster.Task.Task>)e;
            if (entityArgs == null)
                return null;

            entityArgs.Item.StartDate = entityArgs.Item.StartDate.ToLocalTime();
            entityArgs.Item.EndDate = entityArgs.Item.EndDate.ToLocalTime();

            return base.OnItemUpdated(key, sender, entityArgs);
        }

        /// <summary>
        /// Accepts only the exact generic ItemUpdatedEventArgs type, because the check compares
        /// types and rejects subclasses. For each incoming UID it refreshes the row already in the
        /// list, using the args the list holds. Unknown UIDs are skipped, so this never adds rows.
        /// Any exception is logged and null is returned.
        /// </summary>
        private EventArgs OnListItemUpdated(string key, object sender, EventArgs e)
        {
            try
            {
                #region --- Sanity Check ---
                if (e.GetType() != typeof(ItemUpdatedEventArgs<NewEventArgs<ServerCluster.Task.Task>>))
                    return null;
                var args = (ItemUpdatedEventArgs<NewEventArgs<ServerCluster.Task.Task>>)e;
                #endregion

                #region --- Update Item if it exists ---
                for (var i = 0; i < args.Args.Count; i++)
                {
                    NewEventArgs<ServerCluster.Task.Task> item = args.Args[i];
                    var currentLog = m_lvwList.FindArgs(item.UID);
                    if (currentLog == null)
                    {
                        continue;
                    }

                    m_lvwList.UpdateArgs(currentLog, false, true);
                }
                #endregion
            }
            catch (Exception exc)
            {
                s_logger.Error("Error on item update", exc);
            }

            return null;
        }

        #region --- Button Event ---

        /// <summary>
        /// Enables commands that act on every selected task when at least one is selected.
        /// </summary>
        private void CanExecuteIfSelected(BarButtonItem button)
        {
            button.Enabled = Selection.Any();
        }

        /// <summary>
        /// Used for Assign, which preselects users from a single task, so it requires exactly one
        /// selected row.
        /// </summary>
        private void CanExecuteIfOneSelected(BarButtonItem button)
        {
            button.Enabled = Selection.Count == 1;
        }

        /// <summary>
        /// Refuses the whole batch if any selected task is owned by another user. Otherwise it asks
        /// for confirmation with No as the default button, and only Yes continues. Each task gets a
        /// removal record inserted before it is deleted on the server. If a server call throws
        /// partway, earlier tasks are already deleted and the list is not updated.
        /// </summary>
        private void OnRemove()
        {
            if (Selection.Any(s => s.Item.OwnerId != Global.Global.LoginUserId))
            {
                // cant delete a shared task
                PELDEBEXMessageBox.Show(LanguageService.GetString("Form.Task.Viewer.frmTaskViewer.ConfirmDelete.Message3"),
                    LanguageService.GetString("Form.Task.Viewer.frmTaskViewer.ConfirmDelete.Caption"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            if (PELDEBEXMessageBox.Show(LanguageService.GetString("Form.Task.Viewer.frmTaskViewer.ConfirmDelete.Message2"),
                LanguageService.GetString("Form.Task.Viewer.frmTaskViewer.ConfirmDelete.Caption"), MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) != DialogResult.Yes) 
                return;

            foreach (var s in Selection)
            {
                var item = new ItemNew(Global.Global.LoginUserId, ItemType.Task, s.Item.Id, ItemDirection.None, true, true);
                item.IsRemoved = true;
                // insert a new detele history
                Server.ItemNewDB.Insert(item);

                // delete from task
                Server.TaskDB.Delete(s.Item);
            }
            // Drops the selected rows from the list only after all server deletes have returned.
            Remove();
        }

        /// <summary>
        /// Fails the same ownership check as delete if any selected task belongs to someone else.
        /// The user picker lists every cached user as a name and id pair and is preselected with
        /// the first selected task's current assignees. On OK, the chosen ids replace the assignees
        /// of each owned selected task, and the affected rows are refreshed.
        /// </summary>
        private void OnAssign()
        {
            // if trying to assign a item that doesnt belong to user
            if (Selection.Any(s => s.Item.OwnerId != Global.Global.LoginUserId))
            {
                PELDEBEXMessageBox.Show(LanguageService.GetString("Form.Task.Viewer.frmTaskViewer.ConfirmAssign.Message4"),
                    LanguageService.GetString("Form.Task.Viewer.frmTaskViewer.ConfirmAssign.Caption"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            var users = Access.Cache.Shared.UserDB.ReadAll().Select(x => new Tuple<string, Guid>(x.Name, x.Id)).ToArray();
            using (var form = new FrmChooseUser(users))
            {

                var taskId = Selection.First().Item.Id;
                form.SetSelectedUsers(ServerProvider.Server.TaskDB.GetTaskAssignees(taskId));

                // if click ok 
                if (form.ShowDialog(Global.Global.FrmMain) != DialogResult.OK) 
                    return;

                // grab the selected users
                var userId = form.GetSelectedUsers();

                // update the users asigned to this task
                foreach (var item in Selection)
                {
                    var task = item.Item;
                    if (task.OwnerId == Global.Global.LoginUserId)
                        Server.TaskDB.UpdateTaskAssigneees(task.Id, userId);
                }

                // update the selection
                m_lvwList.UpdateArgsRange(Selection, true, true);
            }
        }

        /// <summary>
        /// Looks for the first Status property flagged IsCompleted. Each selected task is set to
        /// 100 percent and, when such a status exists, moved to it. If no completed status is
        /// defined, only the percentage changes. The task is saved before its history is recorded,
        /// and the rows are refreshed after every task is done.
        /// </summary>
        private void OnMarkComplete()
        {
            var props = ServerProvider.Server.TaskPropertyDB.ReadAll();
            var complete = props.FirstOrDefault(p =>
                p.PropertyType == TaskPropertyType.Status &&
                p.IsCompleted);

            // update all of the selected items
            foreach (var t in Selection)
            {
                var task = t.Item;
                task.PercentComplete = 100;
                task.DidPercentCompleteChange = true;
                if (complete != null)
                    task.Status = complete;

                ServerProvider.Server.TaskDB.Update(task);
                ServerProvider.Server.TaskDB.RecordTaskHistory(task, Global.Global.LoginUserId);
            }

            // update the items shown on log
            m_lvwList.UpdateArgsRange(Selection, true, true);
        }

        /// <summary>
        /// Runs the viewer module's Preview action once for each selected task.
        /// </summary>
        private void OnShowHistory()
        {
            foreach (var item in Selection)
                Viewer.PerformAction<ServerCluster.Task.Task, TaskKeys>(TaskKeys.Preview, this, item);
        }

        /// <summary>
        /// Uses only the first selected task. It lists that user's own relations for the task and
        /// falls back to shared relations only when there are none. It then opens the left side of
        /// the first link found, and does nothing when no link exists.
        /// </summary>
        private void OnFind()
        {
            var task = Selection.First().Item;
            var tasklink = ServerProvider.Server.ItemRelationDB.ListAll(Global.Global.LoginUserId, ItemType.Task, task.Id);
            if (tasklink.Count == 0)
                tasklink = ServerProvider.Server.ItemRelationDB.ListAllShared(Global.Global.LoginUserId, ItemType.Task, task.Id);

            var link = tasklink.FirstOrDefault();
            if (link == null)
                return;

            var linkTo = new EntityBase(link.LeftType, link.LeftId);
            LinkClient(linkTo);
        }

        private void OnShowMine()
        {
            var opt = TaskFilter.InstanceOf();
            opt.AssignedToMe = ShowMineButton.Down;
            opt.SaveConfig();

            RefreshData();
        }

        private void OnShowOthers()
        {
            var opt = TaskFilter.InstanceOf();
            opt.CreatedByMe = ShowOthersButton.Down;
            opt.SaveConfig();

            RefreshData();
        }

        /// <summary>
        /// Reads the three check states by index, in the caption order set in InitControls. It
        /// saves them to the shared TaskFilter, which DoesPassFilter reloads, and then refreshes
        /// the list.
        /// </summary>
        private void OnShowChanged()
        {
            var combo = (RepositoryItemCheckedComboBoxEdit)ShowOptions.Edit;
            var items = combo.GetItems();
            var opt = TaskFilter.InstanceOf();
            opt.AssignedToMe = items[0].CheckState == CheckState.Checked;
            opt.CreatedByMe = items[1].CheckState == CheckState.Checked;
            opt.SharedToMe = items[2].CheckState == CheckState.Checked;
            opt.SaveConfig();

            RefreshData();
        }

        #endregion
        #endregion

        #region --- Implemented Functions ---
        /// <summary>
        /// UID is the primary key, so rows are matched by it. These column names are also used as
        /// keys by GetDataRow, CustomizeColumns, SetColName and the Priority sort handler, so
        /// renaming one means changing every user.
        /// </summary>
        public override DataTable GetDataTable()
        {
            var table = new DataTable("TaskLog");
            table.PrimaryKey = new[] { table.Columns.Add("UID", typeof(string)) };
            table.Columns.Add("ParentID", typeof(string));
            table.Columns.Add("ImageIndex", typeof(int));

            table.Columns.Add("Task", typeof(Image));
            table.Columns.Add("Priority", typeof (Image));
            table.Columns.Add("Subject", typeof(string));
            table.Columns.Add("DueDate", typeof(DateTime));
            table.Columns.Add("AssignedTo", typeof (string));
            table.Columns.Add("Status", typeof(Guid));
            table.Columns.Add("Progress", typeof(float));
            table.Columns.Add("LinkedTo", typeof (string));

            return table;
        }

        /// <summary>
        /// Cells not set stay DBNull. DueDate is left empty unless EndDate's year is after the SQL
        /// minimum date's year, so an unset end date shows blank. Status stores the status Guid,
        /// which the image combo from CustomizeColumns maps to a name and icon. Each row costs two
        /// extra server lookups, and the method always returns true.
        /// </summary>
        public override bool GetDataRow(NewEventArgs<ServerCluster.Task.Task> log, DataRow row)
        {
            row["UID"] = log.UID;
            row["ParentID"] = log.ParentID;
            row["ImageIndex"] = log.ImageIndex;

            row["Task"] = ControlIconList.ImageList.Images[ControlIconList.Task];
            row["Subject"] = log.Item.Subject;

            if (log.Item.EndDate.Year > ServerCluster.Common.Constants.SqlMinimumDateTime.Year)
                row["DueDate"] = log.Item.EndDate;
            row["Progress"] = log.Item.PercentComplete;

            if (log.Item.Status != null)
                row["Status"] = log.Item.StatusId;
            if (log.Item.Priority != null)
                row["Priority"] = ControlIconList.TaskPriorityIcons.Images[log.Item.Priority.IconIndex];

            row["LinkedTo"] = PopulateLinkedTo(log.Item);
            row["AssignedTo"] = PopulateAssignedTo(log.Item);
            return true;
        }

        /// <summary>
        /// Resolves each assignee id to a cached user name, sorts the names and joins them with
        /// commas. For example, names Lee and Ahn give "Ahn, Lee". Any exception during the lookup
        /// empties the whole cell instead of failing the row.
        /// </summary>
        private string PopulateAssignedTo(ServerCluster.Task.Task task)
        {
            try
            {
                var userids = ServerProvider.Server.TaskDB.GetTaskAssignees(task.Id);
                var users = userids.Select(id => Access.Cache.Shared.UserDB.UserFromUserId(id).Name).OrderBy(name => name);
                return string.Join(", ", users.ToArray());
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Lists all relations of the task and takes the left side of each as the linked entity.
        /// Entities the cache cannot resolve are skipped, and the names keep the relation order.
        /// Any exception returns an empty string.
        /// </summary>
        private string PopulateLinkedTo(ServerCluster.Task.Task task)
        {
            try
            {
                var names = new List<string>();
                var links = ServerProvider.Server.ItemRelationDB.ListAll(ItemType.Task, task.Id);
                var entities = links.Select(e => new EntityBase(e.LeftType, e.LeftId)).ToList();
                foreach (var entity in entities)
                {
                    var item = Access.Cache.Shared.CommonDB.GetEntityItem(entity);
                    if (item == null)
                        continue;

                    names.Add(item.Name);
                }
                return string.Join(", ", names.ToArray());
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Turns on sorting for the image-valued Priority column, which relies on the
        /// CompareNodeValues handler to order it. DueDate sorts descending by default. The Status
        /// editor is built from every Status-type task property, mapping its Guid to its name and
        /// icon index.
        /// </summary>
        public override void CustomizeColumns()
        {
            CustomizeImageColumn("Task");
            CustomizeImageColumn("Priority");
            m_lvwList.Columns["Priority"].OptionsColumn.AllowSort = true;

            CustomizeProgressColumn("Progress", LanguageService.GetString("Task.Column.Progress"));

            m_lvwList.Columns["Subject"].Caption = LanguageService.GetString("Task.Column.Subject");
            m_lvwList.Columns["Subject"].Width = 100;

            CustomizeDateColumn("DueDate", "Task.Column.DueDate");
            m_lvwList.Columns["DueDate"].SortOrder = SortOrder.Descending;

            var taskstatus = ServerProvider.Server.TaskPropertyDB.ReadAll().Where(t => t.PropertyType == TaskPropertyType.Status).ToList();
            var list = new List<DevExpress.XtraEditors.Controls.ImageComboBoxItem>();
            for (var i = 0; i < taskstatus.Count; i++)
                list.Add(new DevExpress.XtraEditors.Controls.ImageComboBoxItem(taskstatus[i].Name, taskstatus[i].Id, taskstatus[i].IconIndex));

            CustomizeImageListColumn("Status", ControlIconList.TaskStatusIcons, list, LanguageService.GetString("Task.Column.Status"));
            m_lvwList.Columns["Status"].Width = 90;

            m_lvwList.Columns["LinkedTo"].Caption = LanguageService.GetString("Task.Column.LinkedTo");
            m_lvwList.Columns["LinkedTo"].OptionsColumn.AllowSize = true;

            m_lvwList.Columns["AssignedTo"].Caption = LanguageService.GetString("Task.Column.AssignedTo");
        }

        /// <summary>
        /// Reapplies only the text captions also set in CustomizeColumns, leaving the image columns
        /// as they are.
        /// </summary>
        protected override void SetColName()
        {
            m_lvwList.Columns["Subject"].Caption = LanguageService.GetString("Task.Column.Subject");
            m_lvwList.Columns["DueDate"].Caption = LanguageService.GetString("Task.Column.DueDate");
            m_lvwList.Columns["Progress"].Caption = LanguageService.GetString("Task.Column.Progress");
            m_lvwList.Columns["Status"].Caption = LanguageService.GetString("Task.Column.Status");
            m_lvwList.Columns["LinkedTo"].Caption = LanguageService.GetString("Task.Column.LinkedTo");
            m_lvwList.Columns["AssignedTo"].Caption = LanguageService.GetString("Task.Column.AssignedTo");
        }

        /// <summary>
        /// Only the Task column gets the row icon drawn.
        /// </summary>
        protected override bool DrawIcon(TreeListColumn treeListColumn)
        {
            return treeListColumn.FieldName == "Task";
        }
        #endregion

        /// <summary>
        /// Casts directly, so a message of another type throws. It applies the filter and then
        /// calls the base OnItemCreated directly, bypassing this class's override and its
        /// local-time conversion. The new args use the logged-in user's id.
        /// </summary>
        private EventArgs OnNewItemReceived(string key, object sender, EventArgs e)
        {
            var newItem = (MessageReceivedArgs<ServerCluster.Task.Task, TaskMessageType>)e;

            if (!DoesPassFilter(newItem.Item))
                return null;

            base.OnItemCreated(null, null, new NewEventArgs<ServerCluster.Task.Task>(newItem.Item, Global.Global.LoginUserId, true));
            return null;
        }

        /// <summary>
        /// Reloads the saved filter on every call, so a live message is judged against the latest
        /// saved choices. The options are checked in a fixed order and the first one that applies
        /// decides. When AssignedToMe is set, a task assigned to this user passes, and any other
        /// task goes on to the later options.
        /// </summary>
        private bool DoesPassFilter(ServerCluster.Task.Task task)
        {
            // show the correct options 
            var opt = TaskFilter.InstanceOf();
            // Each call reads the saved config and asks the server for assignees, so every
            // filtered message costs a server round trip.
            opt.LoadConfig();

            // get the list of assignees 
            var users = ServerProvider.Server.TaskDB.GetTaskAssignees(task.Id);
            
            // check assigned to
            if (opt.AssignedToMe && users != null && users.Contains(Global.Global.LoginUserId))
                return true;

            // check created by
            if (opt.CreatedByMe && task.OwnerId == Global.Global.LoginUserId)
                return users != null && users.Count > 0;

            // check shared with me
            if (opt.SharedToMe && task.OwnerId != Global.Global.LoginUserId)
                return users == null || users.Count == 0;
            
            // Reached when no enabled option applies. For example, with AssignedToMe and
            // SharedToMe on, a task owned by someone else and assigned to others fails the first
            // check, skips created-by, and fails shared because it has assignees.
            return false;
        }

        /// <summary>
        /// No filter check here, so updates for tasks the filter hides are still handed to the base
        /// OnItemUpdated, skipping this class's local-time conversion.
        /// </summary>
        private EventArgs OnUpdateTask(string key, object sender, EventArgs e)
        {
            var newItem = (MessageReceivedArgs<ServerCluster.Task.Task, TaskMessageType>)e;
            base.OnItemUpdated(null, null, new NewEventArgs<ServerCluster.Task.Task>(newItem.Item, Global.Global.LoginUserId, true));
            return null;
        }
    }
}
