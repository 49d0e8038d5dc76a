// Stand-in for the PELDEBEX server (PELDEBEX.ServerCluster.*), which is not part of this project: an
// in-memory server that loads its data from an XML file, hands out copies of what it holds, and sends
// its own task messages to one listener. Only the members the client calls are here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml.Serialization;
using PELDEBEX.ServerCluster.Client;
using PELDEBEX.ServerCluster.Common;
using PELDEBEX.ServerCluster.Entity;
using PELDEBEX.ServerCluster.Task;
using PELDEBEX.ServerCluster.Usr;

namespace PELDEBEX.ServerCluster.Common
{
    public enum ItemType { Task }
    public enum EntityType { User, Client, Task }
    public enum ItemDirection { None }
    public enum Permission { AllowDeleteItems }

    public static class Constants
    {
        public static readonly DateTime SqlMinimumDateTime = new DateTime(1753, 1, 1);
    }

    [Serializable]
    public class EntityBase
    {
        public EntityBase() { }
        public EntityBase(EntityType entityType, Guid id) { EntityType = entityType; Id = id; }
        public EntityType EntityType { get; set; }
        public Guid Id { get; set; }
    }

    /// <summary>A link from an entity (left) to an item (right), made by one user.</summary>
    [Serializable]
    public class ItemRelation
    {
        public Guid UserId { get; set; }
        public EntityType LeftType { get; set; }
        public Guid LeftId { get; set; }
        public ItemType RightType { get; set; }
        public Guid RightId { get; set; }
    }

    public class ItemNew
    {
        public ItemNew(Guid userId, ItemType itemType, Guid itemId, ItemDirection direction, bool isNew, bool isRead)
        {
            UserId = userId; ItemType = itemType; ItemId = itemId; Direction = direction; IsNew = isNew; IsRead = isRead;
        }
        public Guid UserId { get; }
        public ItemType ItemType { get; }
        public Guid ItemId { get; }
        public ItemDirection Direction { get; }
        public bool IsNew { get; }
        public bool IsRead { get; }
        public bool IsRemoved { get; set; }
    }

    public interface IItemDB<T>
    {
        T Read(Guid id);
    }
}

namespace PELDEBEX.ServerCluster.Entity
{
    [Serializable]
    public class EntityItem : EntityBase
    {
        public string Name { get; set; }
    }
}

namespace PELDEBEX.ServerCluster.Usr
{
    [Serializable]
    public class User : EntityItem
    {
        public User() { EntityType = EntityType.User; }
        public List<Permission> Permissions { get; set; } = new List<Permission>();
    }
}

namespace PELDEBEX.ServerCluster.Task
{
    public enum TaskPropertyType { Status, Priority, Type }

    public enum TaskMessageType
    {
        NewTask, Reassigned, Completed, SubtasksChanged, Update,
        Create = NewTask, AssignTask = Reassigned, MarkComplete = Completed
    }

    [Serializable]
    public class TaskProperty
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public TaskPropertyType PropertyType { get; set; }
        public bool IsCompleted { get; set; }
        public int IconIndex { get; set; }
    }

    [Serializable]
    public class Task : EntityBase
    {
        public Task() { EntityType = EntityType.Task; }
        public Guid OwnerId { get; set; }
        public string Subject { get; set; }
        /// <summary>UTC.</summary>
        public DateTime StartDate { get; set; }
        /// <summary>UTC.</summary>
        public DateTime EndDate { get; set; }
        public float PercentComplete { get; set; }
        /// <summary>PercentComplete is only stored by Update when this is set.</summary>
        public bool DidPercentCompleteChange { get; set; }
        public Guid StatusId { get; set; }
        public Guid PriorityId { get; set; }
        public Guid TypeId { get; set; }
        [XmlIgnore] public TaskProperty Status { get; set; }
        [XmlIgnore] public TaskProperty Priority { get; set; }
        [XmlIgnore] public TaskProperty Type { get; set; }
        public List<Guid> AssignedTo { get; set; } = new List<Guid>();
        [XmlIgnore] public List<EntityBase> LinkedTo { get; set; } = new List<EntityBase>();
    }

    [Serializable]
    public class TaskHistory
    {
        public Guid TaskId { get; set; }
        public Guid UserId { get; set; }
        public DateTime Date { get; set; }
        public Guid StatusId { get; set; }
        public float PercentComplete { get; set; }
    }

    public class TaskDB : IItemDB<Task>
    {
        private readonly Client.Server m_server;
        private readonly HashSet<Guid> m_removed = new HashSet<Guid>();

        public TaskDB(Client.Server server) { m_server = server; }

        private ServerData Data => m_server.Data;
        private Task Stored(Guid id) => Data.Tasks.FirstOrDefault(t => t.Id == id);

        /// <summary>A copy of the stored task with its properties and links filled, or null.</summary>
        public Task Read(Guid id)
        {
            var task = Client.Server.Copy(Stored(id));
            if (task == null)
                return null;
            task.Status = Property(task.StatusId);
            task.Priority = Property(task.PriorityId);
            task.Type = Property(task.TypeId);
            task.LinkedTo = m_server.ItemRelationDB.ListAll(ItemType.Task, id).Select(r => new EntityBase(r.LeftType, r.LeftId)).ToList();
            return task;
        }

        private TaskProperty Property(Guid id) => Data.Properties.FirstOrDefault(p => p.Id == id);

        /// <summary>The tasks the user owns, is assigned to, or that are shared (no assignee); removed ones left out.</summary>
        public List<Task> ListByUser(Guid userId)
        {
            return Data.Tasks.Where(t => !m_removed.Contains(t.Id) && (t.OwnerId == userId || t.AssignedTo.Count == 0 || t.AssignedTo.Contains(userId)))
                .Select(t => Read(t.Id)).ToList();
        }

        /// <summary>Stores the task (adding it when new) and returns what is stored.</summary>
        public Task Update(Task task)
        {
            var old = Stored(task.Id);
            var copy = Client.Server.Copy(task);
            copy.StatusId = task.Status?.Id ?? task.StatusId;
            if (old != null && !task.DidPercentCompleteChange)
                copy.PercentComplete = old.PercentComplete;
            copy.DidPercentCompleteChange = false;
            Data.Tasks.Remove(old);
            Data.Tasks.Add(copy);
            if (old == null)
                m_server.Send(TaskMessageType.NewTask, copy.Id);
            else if (Property(copy.StatusId)?.IsCompleted == true && Property(old.StatusId)?.IsCompleted != true)
                m_server.Send(TaskMessageType.Completed, copy.Id);
            return Read(copy.Id);
        }

        public void Delete(Task task) => Data.Tasks.Remove(Stored(task.Id));

        public void MarkAsRemoved(Guid id) => m_removed.Add(id);

        public List<Guid> GetTaskAssignees(Guid id) => new List<Guid>(Stored(id).AssignedTo);

        public void UpdateTaskAssigneees(Guid id, List<Guid> assignees)
        {
            Stored(id).AssignedTo = new List<Guid>(assignees);
            m_server.Send(TaskMessageType.Reassigned, id);
        }

        public void RecordTaskHistory(Task task, Guid userId)
        {
            Data.History.Add(new TaskHistory { TaskId = task.Id, UserId = userId, Date = DateTime.UtcNow, StatusId = task.Status?.Id ?? task.StatusId, PercentComplete = task.PercentComplete });
        }

        public List<TaskHistory> ReadHistory(Guid id) => Client.Server.Copy(Data.History.Where(h => h.TaskId == id).ToList());

        public bool HasAttachments(Guid id) => Data.Attachments.Contains(id);
    }

    public class TaskPropertyDB
    {
        private readonly ServerData m_data;
        public TaskPropertyDB(ServerData data) { m_data = data; }
        public List<TaskProperty> ReadAll() => Client.Server.Copy(m_data.Properties);
    }
}

namespace PELDEBEX.ServerCluster.Client
{
    public class ItemRelationDB
    {
        private readonly ServerData m_data;
        public ItemRelationDB(ServerData data) { m_data = data; }

        /// <summary>The links the user made to the item.</summary>
        public List<ItemRelation> ListAll(Guid userId, ItemType type, Guid id) => ListAll(type, id).Where(r => r.UserId == userId).ToList();

        /// <summary>The links other users made to the item.</summary>
        public List<ItemRelation> ListAllShared(Guid userId, ItemType type, Guid id) => ListAll(type, id).Where(r => r.UserId != userId).ToList();

        public List<ItemRelation> ListAll(ItemType type, Guid id) => Server.Copy(m_data.Relations.Where(r => r.RightType == type && r.RightId == id).ToList());
    }

    public class ItemNewDB
    {
        public List<ItemNew> Items { get; } = new List<ItemNew>();
        public void Insert(ItemNew item) => Items.Add(item);
    }

    /// <summary>What the data file holds.</summary>
    [XmlRoot("Server")]
    public class ServerData
    {
        public List<User> Users { get; set; } = new List<User>();
        public List<EntityItem> Entities { get; set; } = new List<EntityItem>();
        public List<TaskProperty> Properties { get; set; } = new List<TaskProperty>();
        public List<Task.Task> Tasks { get; set; } = new List<Task.Task>();
        public List<ItemRelation> Relations { get; set; } = new List<ItemRelation>();
        public List<Guid> Attachments { get; set; } = new List<Guid>();
        public List<TaskHistory> History { get; set; } = new List<TaskHistory>();
    }

    public class Server
    {
        public Server(string dataFile)
        {
            using (var stream = File.OpenRead(dataFile))
                Data = (ServerData)new XmlSerializer(typeof(ServerData)).Deserialize(stream);
            TaskDB = new TaskDB(this);
            TaskPropertyDB = new TaskPropertyDB(Data);
            ItemRelationDB = new ItemRelationDB(Data);
        }

        internal ServerData Data { get; }
        public TaskDB TaskDB { get; }
        public TaskPropertyDB TaskPropertyDB { get; }
        public ItemRelationDB ItemRelationDB { get; }
        public ItemNewDB ItemNewDB { get; } = new ItemNewDB();

        /// <summary>The one listener that gets the server's task messages.</summary>
        public Action<TaskMessageType, Task.Task> Listener { get; set; }

        public List<User> ReadUsers() => Copy(Data.Users);
        public List<EntityItem> ReadEntities() => Copy(Data.Entities);

        internal void Send(TaskMessageType message, Guid taskId) => Listener?.Invoke(message, TaskDB.Read(taskId));

        internal static T Copy<T>(T value)
        {
            if (value == null)
                return value;
            var formatter = new BinaryFormatter();
            using (var stream = new MemoryStream())
            {
                formatter.Serialize(stream, value);
                stream.Position = 0;
                return (T)formatter.Deserialize(stream);
            }
        }
    }

    public static class ServerProvider
    {
        public static Server Server { get; private set; }

        /// <summary>Connects the client to a server holding the data in the file.</summary>
        public static void Connect(string dataFile) => Server = new Server(dataFile);
    }
}
