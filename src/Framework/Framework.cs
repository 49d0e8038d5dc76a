/*
 * Finds the client's modules and carries its events. ModuleInfoCollection scans its own assembly
 * once, on the first InstanceOf call, for concrete IModule types, and maps each [Module] name to a
 * ModuleInfo that creates module instances and keeps the primary one. DefaultModule holds one list
 * of handlers per string key: AddSupportedEvent fills these lists and RaiseEvent calls them. A
 * server message reaches the same lists through a key built from the item type and the message's
 * numeric value. NewEventArgs wraps one entity with a user id and a UID string, which the lists
 * use to find it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.XtraBars;
using PELDEBEX.Client.Framework.Attributes;
using PELDEBEX.Client.Framework.Default.EventArgs;
using PELDEBEX.Client.Framework.Generic;
using PELDEBEX.ServerCluster.Common;

namespace PELDEBEX.Client.Framework
{
    /// <summary>A module of the client, found by the name in its [Module] attribute.</summary>
    public interface IModule
    {
        /// <summary>
        /// key names the action, for example TaskKeys.Open; the log panels pass one selected item
        /// in args for each call.
        /// </summary>
        void PerformAction<T, TKeys>(TKeys key, object sender, NewEventArgs<T> args) where T : EntityBase;
    }

    public static class ModuleName
    {
        /// <summary>
        /// Must equal the Name of a [Module] attribute in this assembly, because
        /// ModuleInfoCollection's indexer looks modules up by that exact string and throws
        /// KeyNotFoundException for an unknown one.
        /// </summary>
        public const string Task = "Task.Module.Viewer";
    }

    public static class EventNames
    {
        /// <summary>
        /// A key for DefaultModule.RaiseEvent; handlers are found by this exact string, so a
        /// registration under any other spelling is never called.
        /// </summary>
        public const string ServerTimeChangedEvent = "Default.EventKeys.ServerTimeChanged";
    }

    public class ModuleInfo
    {
        private readonly Type m_type;

        public ModuleInfo(Type type) { m_type = type; }

        public IModule PrimaryModule { get; private set; }

        /// <summary>
        /// Each call makes a new instance through the type's public parameterless constructor. With
        /// primary set, it also replaces PrimaryModule, so later callers that read PrimaryModule
        /// get this instance.
        /// </summary>
        public IModule CreateModule(bool primary)
        {
            var module = (IModule)Activator.CreateInstance(m_type);
            if (primary)
                PrimaryModule = module;
            return module;
        }
    }

    /// <summary>The modules of this program by name, and the default module that carries its events.</summary>
    public class ModuleInfoCollection
    {
        private static ModuleInfoCollection s_instance;
        private readonly Dictionary<string, ModuleInfo> m_modules;

        private ModuleInfoCollection()
        {
            // Makes one entry per [Module] attribute on each concrete IModule type, so a type with
            // two attributes is listed under two names. Two attributes with the same name make
            // ToDictionary throw ArgumentException, and the first InstanceOf call then fails.
            m_modules = typeof(ModuleInfoCollection).Assembly.GetTypes()
                .Where(t => typeof(IModule).IsAssignableFrom(t) && !t.IsAbstract)
                .SelectMany(t => t.GetCustomAttributes(typeof(ModuleAttribute), false).Cast<ModuleAttribute>().Select(a => new { a.Name, Type = t }))
                .ToDictionary(m => m.Name, m => new ModuleInfo(m.Type));
        }

        public static DefaultModule DefaultModule { get; set; } = new DefaultModule();

        /// <summary>
        /// Built on the first call and reused afterwards, so the assembly scan runs once.
        /// </summary>
        public static ModuleInfoCollection InstanceOf() => s_instance ?? (s_instance = new ModuleInfoCollection());

        /// <summary>
        /// An unknown name throws KeyNotFoundException rather than returning null.
        /// </summary>
        public ModuleInfo this[string name] => m_modules[name];
    }

    /// <summary>Raises the client's events, and the server's messages, to the handlers registered for them.</summary>
    public class DefaultModule
    {
        /// <summary>
        /// Handlers by event key, each list in the order the handlers were added; RaiseEvent calls
        /// them in that order.
        /// </summary>
        private readonly Dictionary<string, List<Func<string, object, EventArgs, EventArgs>>> m_handlers = new Dictionary<string, List<Func<string, object, EventArgs, EventArgs>>>();

        /// <summary>Registers a handler for the event; the same handler is added once unless allowDuplicate is set.</summary>
        public void AddSupportedEvent(string key, Func<string, object, EventArgs, EventArgs> handler, bool allowDuplicate = false)
        {
            // The first handler for a key creates that key's list.
            if (!m_handlers.TryGetValue(key, out var handlers))
                m_handlers[key] = handlers = new List<Func<string, object, EventArgs, EventArgs>>();
            // Contains compares delegates by method and target, so the same method on the same
            // object counts once. A lambda that captures state gets a new closure target each
            // time, so it is a different delegate and is added again.
            if (allowDuplicate || !handlers.Contains(handler))
                handlers.Add(handler);
        }

        /// <summary>Registers a handler for a server message about items of type T.</summary>
        public void AddSupportedEvent<T, TMsg>(TMsg message, Func<string, object, EventArgs, EventArgs> handler, bool allowDuplicate = false)
        {
            // For T = Task and a message whose value is 3, the key is Task's full type name
            // followed by ".3".
            AddSupportedEvent(MessageKey<T, TMsg>(message), handler, allowDuplicate);
        }

        public void RaiseEvent(string key, object sender, EventArgs args)
        {
            // A key with no handlers does nothing. The list is copied first, so a handler that
            // adds or removes handlers for this key doesn't break the loop; such changes take
            // effect on the next raise. Each handler's return value is ignored.
            if (m_handlers.TryGetValue(key, out var handlers))
                foreach (var handler in handlers.ToList())
                    handler(key, sender, args);
        }

        /// <summary>Takes a message from the server to the handlers registered for it.</summary>
        public void ReceiveMessage<T, TMsg>(TMsg message, T item)
        {
            // The sender is this module, and a handler casts args to MessageReceivedArgs<T, TMsg>
            // to read the message and the item.
            RaiseEvent(MessageKey<T, TMsg>(message), this, new MessageReceivedArgs<T, TMsg>(message, item));
        }

        // Keyed by value, so the older message names reach the same handlers.
        private static string MessageKey<T, TMsg>(TMsg message) => typeof(T).FullName + "." + Convert.ToInt64(message);
    }
}

namespace PELDEBEX.Client.Framework.Attributes
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ModuleAttribute : Attribute
    {
        public ModuleAttribute(string name) { Name = name; }
        public string Name { get; }
    }
}

namespace PELDEBEX.Client.Framework.Tasks
{
    public enum TaskKeys { Open, Preview, AllHistory }
}

namespace PELDEBEX.Client.Framework.Business
{
    public enum AccessRight { Read, Write, Remove }

    /// <summary>What a toolbar command shows and runs.</summary>
    public class CommandInfo
    {
        /// <summary>
        /// Right is not set by this constructor; AddCommandButton sets it, and Execute and
        /// CanExecute receive it together with the bar item each time they run.
        /// </summary>
        public CommandInfo(string captionId, string hintId, int icon, bool showCaption, bool beginGroup, Action<BarItem, AccessRight> execute, Action<BarItem, AccessRight> canExecute, bool isChecked = false)
        {
            CaptionId = captionId; HintId = hintId; Icon = icon; ShowCaption = showCaption; BeginGroup = beginGroup;
            Execute = execute; CanExecute = canExecute; Checked = isChecked;
        }

        public string CaptionId { get; }
        public string HintId { get; }
        public int Icon { get; }
        public bool ShowCaption { get; }
        public bool BeginGroup { get; }
        public Action<BarItem, AccessRight> Execute { get; }
        public Action<BarItem, AccessRight> CanExecute { get; }
        public bool Checked { get; }
        public AccessRight Right { get; set; }
    }
}

namespace PELDEBEX.Client.Framework.Generic
{
    [Serializable]
    public class NewEventArgs<T> : EventArgs where T : EntityBase
    {
        /// <summary>
        /// UserId and IsNew are fixed. Item can be replaced, and the log panel replaces it on
        /// update so that the same args object, and with it its row, stays in the list.
        /// </summary>
        public NewEventArgs(T item, Guid userId, bool isNew) { Item = item; UserId = userId; IsNew = isNew; }

        public T Item { get; set; }
        public Guid UserId { get; }
        public bool IsNew { get; }
        /// <summary>
        /// Item.Id as a string; LogTreeList keys its items by this value, so Item must be set
        /// before UID is read.
        /// </summary>
        public string UID => Item.Id.ToString();
        /// <summary>
        /// Empty unless set; the tree list hides any column of this name.
        /// </summary>
        public string ParentID { get; set; } = string.Empty;
        public int ImageIndex { get; set; }
    }
}

namespace PELDEBEX.Client.Framework.Default.EventArgs
{
    public class MessageReceivedArgs<T, TMsg> : System.EventArgs
    {
        public MessageReceivedArgs(TMsg message, T item) { Message = message; Item = item; }
        public TMsg Message { get; }
        public T Item { get; }
    }

    public class ItemUpdatedEventArgs<T> : System.EventArgs
    {
        public ItemUpdatedEventArgs(List<T> args) { Args = args; }
        public List<T> Args { get; }
    }
}
