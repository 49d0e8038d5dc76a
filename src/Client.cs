using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using PELDEBEX.Client.Config;
using PELDEBEX.Client.Framework.Business;
using PELDEBEX.Client.Framework.Generic;
using PELDEBEX.ServerCluster.Client;
using PELDEBEX.ServerCluster.Common;
using PELDEBEX.ServerCluster.Entity;
using PELDEBEX.ServerCluster.Usr;

namespace PELDEBEX.Client.Global
{
    public static class Global
    {
        public static Guid LoginUserId { get; set; }
        public static Form FrmMain { get; set; }
    }
}

namespace PELDEBEX.Client.Language
{
    /// <summary>The texts the user sees, by key, from the English strings file.</summary>
    public static class LanguageService
    {
        private static Dictionary<string, string> s_strings;

        /// <summary>The text for the key, or the key itself when the file has none.</summary>
        public static string GetString(string key)
        {
            if (s_strings == null)
                s_strings = UserSettings.ReadPairs(Path.Combine(Path.GetDirectoryName(typeof(LanguageService).Assembly.Location), "Language", "strings.en.txt"));
            return s_strings.TryGetValue(key, out var text) ? text.Replace("\\n", Environment.NewLine) : key;
        }
    }
}

namespace PELDEBEX.Client.Icon
{
    /// <summary>The client's icons. Their art is not part of this project: each image is a blank placeholder.</summary>
    public static class ControlIconList
    {
        public const int Task = 0, Open = 1, Assign = 2, Checkmark = 3, History = 4, Find = 5, Filter = 6, Copy = 7, Delete = 8, Attachment = 9;

        public static ImageList ImageList { get; } = Blank(10);
        public static ImageList TaskStatusIcons { get; } = Blank(8);
        public static ImageList TaskPriorityIcons { get; } = Blank(8);

        private static ImageList Blank(int count)
        {
            var list = new ImageList();
            for (var i = 0; i < count; i++)
                list.Images.Add(new Bitmap(16, 16));
            return list;
        }
    }
}

namespace PELDEBEX.Client.Config
{
    /// <summary>The signed-in user's settings, kept as key=value lines in a file of their own.</summary>
    public static class UserSettings
    {
        private static string FilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "PELDEBEX", Global.Global.LoginUserId + ".txt");

        public static Dictionary<string, string> ReadPairs(string path)
        {
            return !File.Exists(path) ? new Dictionary<string, string>() : File.ReadAllLines(path).Select(l => l.Split(new[] { '=' }, 2)).Where(p => p.Length == 2).ToDictionary(p => p[0], p => p[1]);
        }

        public static string Get(string key, object defaultValue) => ReadPairs(FilePath).TryGetValue(key, out var value) ? value : defaultValue.ToString();

        public static void Set(params Tuple<string, object>[] values)
        {
            var all = ReadPairs(FilePath);
            foreach (var value in values)
                all[value.Item1] = value.Item2.ToString();
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllLines(FilePath, all.Select(p => p.Key + "=" + p.Value));
        }
    }

    /// <summary>Which of the user's tasks the task log shows.</summary>
    public class TaskFilter
    {
        private static TaskFilter s_instance;

        public static TaskFilter InstanceOf() => s_instance ?? (s_instance = new TaskFilter());

        public bool CreatedByMe { get; set; } = true;
        public bool AssignedToMe { get; set; } = true;
        public bool SharedWithMe { get; set; } = true;
        /// <summary>The older name of SharedWithMe.</summary>
        public bool SharedToMe { get => SharedWithMe; set => SharedWithMe = value; }
        public bool ShowCompleted { get; set; }

        public void LoadConfig()
        {
            CreatedByMe = bool.Parse(UserSettings.Get("TaskFilter.CreatedByMe", true));
            AssignedToMe = bool.Parse(UserSettings.Get("TaskFilter.AssignedToMe", true));
            SharedWithMe = bool.Parse(UserSettings.Get("TaskFilter.SharedWithMe", true));
            ShowCompleted = bool.Parse(UserSettings.Get("TaskFilter.ShowCompleted", false));
        }

        public void SaveConfig()
        {
            UserSettings.Set(Tuple.Create("TaskFilter.CreatedByMe", (object)CreatedByMe), Tuple.Create("TaskFilter.AssignedToMe", (object)AssignedToMe),
                Tuple.Create("TaskFilter.SharedWithMe", (object)SharedWithMe), Tuple.Create("TaskFilter.ShowCompleted", (object)ShowCompleted));
        }
    }

    public class ClientPrompt
    {
        public static ClientPrompt Prompt => new ClientPrompt { LogItemsConfirmDelete = int.Parse(UserSettings.Get("ClientPrompt.LogItemsConfirmDelete", 5)) };

        /// <summary>How many items a delete takes before it asks first.</summary>
        public int LogItemsConfirmDelete { get; set; }
    }
}

namespace PELDEBEX.Client.Access.Cache
{
    /// <summary>What the client reads of the server's users and entities, and their rights.</summary>
    public static class Shared
    {
        public static UserCache UserDB { get; } = new UserCache();
        public static CommonCache CommonDB { get; } = new CommonCache();
        public static PermissionCache PermissionDB { get; } = new PermissionCache();
    }

    public class UserCache
    {
        public List<User> ReadAll() => ServerProvider.Server.ReadUsers();
        public User UserFromUserId(Guid id) => ReadAll().FirstOrDefault(u => u.Id == id);
    }

    public class CommonCache
    {
        /// <summary>The user or entity, or null when the server has none.</summary>
        public EntityItem GetEntityItem(EntityBase entity)
        {
            return ServerProvider.Server.ReadUsers().Concat(ServerProvider.Server.ReadEntities()).FirstOrDefault(e => e.EntityType == entity.EntityType && e.Id == entity.Id);
        }
    }

    public class PermissionCache
    {
        /// <summary>The owner of a task has every right on it, other users may read it.</summary>
        public bool IsAuthorized(NewEventArgs<ServerCluster.Task.Task>[] items, AccessRight right)
        {
            return right == AccessRight.Read || items.All(i => i.Item.OwnerId == Global.Global.LoginUserId);
        }
    }
}

namespace PELDEBEX.Client.Access.Proxy
{
    public static class Administration
    {
        /// <summary>Whether the signed-in user holds the permission on the server.</summary>
        public static bool IsAllowed(Permission permission) => Cache.Shared.UserDB.UserFromUserId(Global.Global.LoginUserId)?.Permissions.Contains(permission) == true;
    }
}
