/*
 * Keys into the English strings file, grouped by where the client shows them: panel names, toolbar
 * captions and hints with their prompts, permission messages, and task list columns. Each
 * constant's value is what LanguageService.GetString looks up. A value that is missing from the
 * file shows on screen as the key text itself.
 */
namespace PELDEBEX.Client.Language
{
    // Keys of the strings file (Language/strings.en.txt).
    public static class LangResPanel
    {
        public const string Task = "Common.Entity.Task", Tasks = "Common.Entity.TaskPlural";
    }

    public static class LangResCommon
    {
        /// <summary>
        /// The value, not the constant's name, decides the text shown: LinkToCaption reads the Find
        /// button's key, and FilterCaption reads the ShowOptions key.
        /// </summary>
        public const string OpenCaption = "Common.Menu.View", OpenDescript = "Common.Menu.View.Hint";
        public const string AssignToCaption = "Task.Button.Assign", AssignToDescript = "Task.Button.Assign.Hint";
        public const string MarkAsCompleteCaption = "Task.Button.MarkComplete", MarkAsCompleteDescript = "Task.Button.MarkComplete.Hint";
        public const string ShowHistoryCaption = "Task.Button.ShowHistory", ShowHistoryDescript = "Task.Button.ShowHistory.Hint";
        public const string LinkToCaption = "Task.Button.Find", LinkToDescript = "Task.Button.Find.Hint";
        public const string FilterCaption = "Task.Button.ShowOptions", FilterDescript = "Task.Button.ShowOptions.Hint";
        public const string CreatedByMe = "Task.Button.ShowOptions.Mine", AssignedToMe = "Task.Button.ShowOptions.Assigned";
        public const string SharedWithMe = "Task.Button.ShowOptions.Shared", ShowCompleted = "Task.Button.ShowOptions.Completed";
        public const string CopyCaption = "Common.Menu.Copy", CopyDescript = "Common.Menu.Copy.Hint";
        public const string DeleteTasksCaption = "Common.Menu.Delete", DeleteTasksDescript = "Common.Menu.Delete.Hint";
        /// <summary>
        /// DeleteItemsTitle reuses a key under the task viewer form's name, so the title is
        /// whatever the file holds for that key.
        /// </summary>
        public const string DeleteItemsPrompt = "Common.DeleteItems.Prompt", DeleteItemsTitle = "Form.Task.Viewer.frmTaskViewer.ConfirmDelete.Caption";
    }

    public static class LangResPermission
    {
        public const string RemoveTaskErrTxt = "Form.Task.Viewer.frmTaskViewer.ConfirmDelete.Message3", CantPerformThisAction = "Permission.CantPerformThisAction";
        public const string AssignFromToTaskOwnerErrTxt = "Form.Task.Viewer.frmTaskViewer.ConfirmAssign.Message4", AssignNotAssignedCancelled = "Form.Task.Viewer.frmTaskViewer.ConfirmAssign.Caption";
    }

    public static class LangResList
    {
        /// <summary>
        /// CustomizeDateColumn takes a key such as StartDate or DueDate and looks up its text
        /// itself.
        /// </summary>
        public const string Subject = "Task.Column.Subject", StartDate = "Task.Column.StartDate", DueDate = "Task.Column.DueDate", Type = "Task.Column.Type";
        public const string Status = "Task.Column.Status", Progress = "Task.Column.Progress", AssignTo = "Task.Column.AssignedTo", Linked_to = "Task.Column.LinkedTo";
    }
}
