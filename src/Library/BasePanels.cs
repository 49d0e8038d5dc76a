/*
 * Builds the log panels, each a toolbar of commands over a LogTreeList of items. On load, a panel
 * sets up its columns, registers its handlers and then fills the list from its LoadWorker,
 * wrapping each item in a NewEventArgs. The CanExecute of each toolbar item is kept and run again
 * whenever the selection changes or the data is reloaded, to enable or disable that item. Created
 * and updated items arrive through OnItemCreated and OnItemUpdated, which each change a single
 * row. Open hands the selection to the view module, and Remove drops rows once OnRemove agrees.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraBars;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraTreeList.Columns;
using PELDEBEX.Client.Access.Cache;
using PELDEBEX.Client.Framework;
using PELDEBEX.Client.Framework.Business;
using PELDEBEX.Client.Framework.Generic;
using PELDEBEX.Client.Framework.Tasks;
using PELDEBEX.Client.Global;
using PELDEBEX.Client.Icon;
using PELDEBEX.Client.Language;
using PELDEBEX.Library.BaseTreeList;
using PELDEBEX.Library.FormLibrary;
using PELDEBEX.ServerCluster.Client;
using PELDEBEX.ServerCluster.Common;

namespace PELDEBEX.Library.BasePanels
{
    /// <summary>Gives the items a log panel loads.</summary>
    public abstract class LoadWorker<T> where T : EntityBase
    {
        protected readonly BaseLogPanel<T> m_panel;

        protected LoadWorker(BaseLogPanel<T> panel) { m_panel = panel; }

        public abstract List<T> Load();
    }

    /// <summary>
    /// A panel that lists the items of one kind under a toolbar of commands on the selected items.
    /// Once the panel loads, it customizes its columns, registers its handlers and loads its items.
    /// </summary>
    public abstract class BaseLogPanel<T> : UserControl where T : EntityBase
    {
        private readonly ToolStrip m_toolBar = new ToolStrip();
        /// <summary>
        /// One closure per toolbar item, added by AddItem; UpdateCommands runs them all to set each
        /// item's Enabled state. An item's state is therefore first set at the first selection
        /// change or refresh.
        /// </summary>
        private readonly List<Action> m_canExecute = new List<Action>();
        protected readonly LogTreeList<T> m_lvwList;
        protected readonly string m_viewModule;
        protected BarItem m_cmdDelete;

        /// <summary>
        /// The list is created here, and its constructor calls GetDataTable while this base
        /// constructor runs, before any subclass constructor body. The list is added before the
        /// toolbar because Windows Forms docks the last-added control first, so the toolbar takes
        /// the top and the list fills the space left.
        /// </summary>
        protected BaseLogPanel(IItemDB<T> db, int icon, string viewModule, string previewModule)
        {
            Db = db;
            m_viewModule = viewModule;
            m_lvwList = new LogTreeList<T>(this) { Dock = DockStyle.Fill };
            // Keeps the toolbar's enabled states in step with the selection.
            m_lvwList.SelectionChanged += delegate { UpdateCommands(); };
            Controls.Add(m_lvwList);
            Controls.Add(m_toolBar);
        }

        /// <summary>Where the items are read again from.</summary>
        public IItemDB<T> Db { get; }
        public Server Server => ServerProvider.Server;
        protected BarButtonItem OpenButton { get; set; }
        protected BarButtonItem RemoveButton { get; set; }
        public List<NewEventArgs<T>> Selection => m_lvwList.SelectionArgs;

        protected abstract ItemType ItemType { get; }
        protected abstract string ItemName { get; }
        protected abstract string ItemNamePlural { get; }
        protected abstract LoadWorker<T> GetLoadWorker();
        public abstract DataTable GetDataTable();
        public abstract bool GetDataRow(NewEventArgs<T> args, DataRow row);
        public abstract void CustomizeColumns();
        protected abstract void SetColName();
        protected abstract void Copy();

        public virtual void RegisterHandlers() { }
        protected virtual bool OnRemove() => true;
        public virtual bool IsArgsVisible(NewEventArgs<T> args) => true;
        protected virtual bool DrawIcon(TreeListColumn treeListColumn) => false;

        /// <summary>
        /// The order matters: columns and their image functions must exist before RefreshData fills
        /// the rows, since Fill applies the image functions only as each row is filled.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            CustomizeColumns();
            SetColName();
            RegisterHandlers();
            RefreshData();
        }

        /// <summary>Loads the items again, each row shown or hidden by IsArgsVisible.</summary>
        public void RefreshData()
        {
            // Old rows and their args go first. UpdateCommands runs last, so the commands match
            // the new rows and selection.
            m_lvwList.ClearArgs();
            // Each loaded item gets new args carrying the signed-in user and IsNew false.
            foreach (var item in GetLoadWorker().Load())
                m_lvwList.AddArgs(new NewEventArgs<T>(item, Global.LoginUserId, false));
            m_lvwList.EndSort();
            UpdateCommands();
        }

        /// <summary>Adds the created item unless it is listed already.</summary>
        protected virtual EventArgs OnItemCreated(string key, object sender, EventArgs e)
        {
            var args = (NewEventArgs<T>)e;
            // An item that is already listed, for example one loaded by RefreshData, isn't added
            // again; AddArgs on its own would add a second row for the same UID.
            if (m_lvwList.FindArgs(args.UID) == null)
            {
                m_lvwList.AddArgs(args);
                m_lvwList.EndSort();
            }
            return e;
        }

        /// <summary>Shows the updated item in its row, when it is listed.</summary>
        protected virtual EventArgs OnItemUpdated(string key, object sender, EventArgs e)
        {
            var args = (NewEventArgs<T>)e;
            var listed = m_lvwList.FindArgs(args.UID);
            if (listed != null)
            {
                // The new item goes into the listed args rather than replacing them, because rows
                // are found by args reference. The row is then filled again and the list sorted,
                // without reading the item back from Db.
                listed.Item = args.Item;
                m_lvwList.UpdateArgs(listed, false, true);
            }
            return e;
        }

        /// <summary>Hands each selected item to the view module.</summary>
        protected void Open()
        {
            // Throws when no module has the name in m_viewModule. The first selected item creates
            // the primary module if there is none, and the remaining items reuse it; each item
            // gets its own Open action.
            var info = ModuleInfoCollection.InstanceOf()[m_viewModule];
            foreach (var s in Selection)
                (info.PrimaryModule ?? info.CreateModule(true)).PerformAction<T, TaskKeys>(TaskKeys.Open, this, s);
        }

        protected void Remove()
        {
            // OnRemove returns true by default, and a subclass can return false to keep the rows.
            // Only the list rows are removed here.
            if (OnRemove())
                m_lvwList.RemoveArgs(Selection);
        }

        /// <summary>Shows the entity an item is linked to.</summary>
        protected void LinkClient(EntityBase entity)
        {
            // Nothing is shown when the server has no user or entity with that type and id. The
            // caption key is "Common.Entity." plus the entity type, so an entity of type Task
            // shows the text for "Common.Entity.Task".
            var item = Shared.CommonDB.GetEntityItem(entity);
            if (item != null)
                PELDEBEXMessageBox.Show(item.Name, LanguageService.GetString("Common.Entity." + entity.EntityType), MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Both ignore the right and only count the selected rows: with two rows selected, the
        /// first enables its item and the second disables its item.
        /// </summary>
        protected void CanExecuteIfSelected(BarItem item, AccessRight right) => item.Enabled = Selection.Count > 0;

        protected void CanExecuteIfOneSelected(BarItem item, AccessRight right) => item.Enabled = Selection.Count == 1;

        private void UpdateCommands() => m_canExecute.ForEach(canExecute => canExecute());

        protected BarButtonItem AddCommandButton(string captionId, string hintId, int icon, bool showCaption, bool beginGroup, Action execute, Action<BarItem, AccessRight> canExecute, AccessRight right = AccessRight.Read)
        {
            // The parameterless execute is wrapped to fit CommandInfo. The right is stored on the
            // info and passed to canExecute each time that runs.
            return AddItem(new BarButtonItem(), new CommandInfo(captionId, hintId, icon, showCaption, beginGroup, (item, r) => execute(), canExecute) { Right = right }, m_toolBar.Items);
        }

        /// <summary>A drop-down of check items; without multiSelect, checking one unchecks the others.</summary>
        protected BarSubItem AddCommandCheckItemList(CommandInfo info, List<CommandInfo> items, bool multiSelect)
        {
            var menu = AddItem(new BarSubItem(), info, m_toolBar.Items);
            foreach (var i in items)
                menu.LinksPersistInfo.Add(new LinkPersistInfo(AddItem(new BarCheckItem { Checked = i.Checked }, i, menu.DropDownItems)));
            // Checking one item unchecks all the others, whose CheckedChanged handlers then see
            // Checked false and do nothing, so the handlers don't loop. Unchecking an item leaves
            // none checked.
            if (!multiSelect)
                foreach (var link in menu.LinksPersistInfo)
                    link.Item.CheckedChanged += delegate
                    {
                        if (link.Item.Checked)
                            menu.LinksPersistInfo.Where(l => l != link).ToList().ForEach(l => l.Item.Checked = false);
                    };
            return menu;
        }

        /// <summary>A drop-down of options; option i has the value 2^i, and checkedValues lists the checked ones ("1,2,4").</summary>
        protected BarEditItem AddCommandItem(string[] options, string captionId, string hintId, int icon, bool showCaption, bool beginGroup, string checkedValues, Action execute, Action<BarItem> canExecute)
        {
            var edit = new RepositoryItemCheckedComboBoxEdit();
            // The combo's own command does nothing on click, and canExecute receives only the bar
            // item, without the right.
            var menu = AddItem(new BarEditItem { Edit = edit }, new CommandInfo(captionId, hintId, icon, showCaption, beginGroup, delegate { }, (item, r) => canExecute(item)), m_toolBar.Items);
            // For checkedValues "1,4" and three options, the option values are 1, 2 and 4, so the
            // first and third start checked. Values are matched as text, so "1, 4" with a space
            // would leave 4 unmatched.
            var values = checkedValues.Split(',');
            for (var i = 0; i < options.Length; i++)
            {
                var option = new CheckedListBoxItem(1 << i, options[i]) { CheckState = values.Contains((1 << i).ToString()) ? CheckState.Checked : CheckState.Unchecked };
                var item = new ToolStripMenuItem(options[i]) { CheckOnClick = true, CheckState = option.CheckState };
                // A click copies the menu item's new check state to its matching combo option
                // before execute runs, so execute reads the two in step.
                item.Click += delegate { option.CheckState = item.CheckState; execute(); };
                edit.Items.Add(option);
                menu.DropDownItems.Add(item);
            }
            return menu;
        }

        private TItem AddItem<TItem>(TItem item, CommandInfo info, ToolStripItemCollection items) where TItem : BarItem
        {
            // A separator is added only when the collection already has items, so a group at the
            // very start gets none.
            if (info.BeginGroup && items.Count > 0)
                items.Add(new ToolStripSeparator());
            item.Text = LanguageService.GetString(info.CaptionId);
            item.ToolTipText = LanguageService.GetString(info.HintId);
            // A negative icon leaves the item without an image.
            if (info.Icon >= 0)
                item.Image = ControlIconList.ImageList.Images[info.Icon];
            item.DisplayStyle = info.ShowCaption ? ToolStripItemDisplayStyle.ImageAndText : ToolStripItemDisplayStyle.Image;
            item.Tag = info;
            item.Click += delegate { info.Execute(item, info.Right); };
            // CanExecute isn't run here; UpdateCommands runs it later with this item and the
            // info's Right.
            m_canExecute.Add(() => info.CanExecute(item, info.Right));
            items.Add(item);
            return item;
        }

        /// <summary>The column shows the Image in its cells.</summary>
        protected void CustomizeImageColumn(string fieldName)
        {
            var column = m_lvwList.Columns[fieldName];
            column.CellTemplate = new DataGridViewImageCell();
            column.Caption = string.Empty;
            column.Width = 20;
        }

        /// <summary>The column shows its values as percentages.</summary>
        protected void CustomizeProgressColumn(string fieldName, string caption)
        {
            m_lvwList.Columns[fieldName].Caption = caption;
            // The quoted percent sign is literal, so a value of 40 shows as "40%" rather than
            // being multiplied by 100.
            m_lvwList.Columns[fieldName].DefaultCellStyle.Format = "0'%'";
        }

        protected void CustomizeDateColumn(string fieldName, string captionId)
        {
            m_lvwList.Columns[fieldName].Caption = LanguageService.GetString(captionId);
            // "g" is the current culture's short date followed by its short time.
            m_lvwList.Columns[fieldName].DefaultCellStyle.Format = "g";
        }

        protected void CustomizeImageListColumn(string fieldName, ImageList images, List<ImageComboBoxItem> items, bool showCaption)
        {
            // With showCaption set, the column keeps the caption it has at the time of the call;
            // otherwise it gets an empty caption.
            CustomizeImageListColumn(fieldName, images, items, showCaption ? m_lvwList.Columns[fieldName].Caption : string.Empty);
        }

        /// <summary>Each cell shows the image of the item whose value it holds.</summary>
        protected void CustomizeImageListColumn(string fieldName, ImageList images, List<ImageComboBoxItem> items, string caption)
        {
            CustomizeImageColumn(fieldName);
            m_lvwList.Columns[fieldName].Caption = caption;
            // A cell shows the image of the first item whose Value equals the cell value: a value
            // of 2 on an item with ImageIndex 5 shows images.Images[5]. A value that matches no
            // item gives null.
            m_lvwList.SetImages(fieldName, value => items.Where(i => Equals(i.Value, value)).Select(i => images.Images[i.ImageIndex]).FirstOrDefault());
        }
    }
}
