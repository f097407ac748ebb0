using System;
using System.Collections.Generic;
using System.Reflection;
using PrivaVia.Cabinet.Server.Log;
using PrivaVia.Database.Generic;
using CuttingEdge.Conditions;
using log4net;

namespace PrivaVia.Cabinet.Server.Server.EventLog
{
    /// <summary>
    ///     Description of a modification to a single <see cref="IDatabaseEntity" />.
    /// </summary>
    internal class EventLogPropertyChangeDescription
    {
        /// <summary>
        /// Null from and to values are stored as empty strings, so a null and an empty value
        /// compare and log the same. Only the property name is required.
        /// </summary>
        public EventLogPropertyChangeDescription(string propertyName, string fromValue, string toValue)
        {
            Condition.Requires(propertyName).IsNotNull();
            PropertyName = propertyName;
            FromValue = fromValue ?? string.Empty;
            ToValue = toValue ?? string.Empty;
        }

        public string PropertyName { get; }
        public string FromValue { get; }
        public string ToValue { get; }
    }

    internal class EventLogPropertyChangeHandler
    {
        #region Private or protected dependencies
        #region Static or constants
        private static readonly ILog logger = LogManager.GetLogger(typeof (EventLogPropertyChangeHandler));

        private readonly GenericHandler<EventLogPropertyChange> handler;
        #endregion
        #endregion
        #region Constructors
        public EventLogPropertyChangeHandler()
        {
            handler = new GenericHandler<EventLogPropertyChange>();
        }
        #endregion
        #region Public methods
        public void CreateLogEntry(long eventLogId, EventLogPropertyChangeDescription change)
        {
            handler.Create(new EventLogPropertyChange
                           {
                               EventLogId = eventLogId,
                               PropertyName = change.PropertyName,
                               FromValue = change.FromValue,
                               ToValue = change.ToValue
                           });
        }

        public void CreateLogEntries(long eventLogId, IEnumerable<EventLogPropertyChangeDescription> changes)
        {
            foreach(var change in changes)
            {
                CreateLogEntry(eventLogId, change);
            }
        }

        /// <summary>
        ///     Returns the differences between two a list of property infos for which updates should be logged.
        /// </summary>
        /// <typeparam name="T">Type of object be compared. Must be an <see cref="IDatabaseEntity" />.</typeparam>
        /// <param name="properties">
        ///     <see cref="LogPropertyInfo" /> objects describing the properties to log. Create these using
        ///     <see cref="GetLogPropertyInfo{T}" />.
        /// </param>
        /// <param name="from">First object to compare</param>
        /// <param name="to">Second object to compare</param>
        public static IEnumerable<EventLogPropertyChangeDescription> GetUpdatedProperties<T>(List<LogPropertyInfo> properties, T from, T to)
        {
            foreach (var propertyInfo in properties)
            {
                // Values are compared by their string description, so two values with the same
                // description count as unchanged.
                string fromValue = LogDB.GetStringDescription(propertyInfo.Property.GetValue(from, null));
                string toValue = LogDB.GetStringDescription(propertyInfo.Property.GetValue(to, null));
                if (fromValue == toValue)
                {
                    // return nothing if they are the same
                    continue;
                }
                yield return new EventLogPropertyChangeDescription(propertyInfo.NameInLog, fromValue, toValue);
            }
        }

        /// <summary>
        ///     Retrieves log property information about a list of <see cref="LogPropertySpec" /> item representing objects for
        ///     which
        ///     changes should be logged.
        /// </summary>
        /// <typeparam name="T">Type of object to log</typeparam>
        /// <param name="properties">Settings</param>
        /// <returns>List of objects about the properties to log. Pass these into <see cref="GetUpdatedProperties{T}" />.</returns>
        public static List<LogPropertyInfo> GetLogPropertyInfo<T>(IEnumerable<LogPropertySpec> properties)
        {
            var list = new List<LogPropertyInfo>();
            foreach (var property in properties)
            {
                // Names not found on T are logged and skipped rather than thrown. The result can
                // therefore be shorter than the input.
                var propertyInfo = typeof (T).GetProperty(property.Name);
                if (propertyInfo == null)
                {
                    logger.Error("Unknown property: " + property.Name);
                    continue;
                }
                list.Add(new LogPropertyInfo(property.Name, property.NameInLog, propertyInfo));
            }
            return list;
        }
        #endregion
        public class LogPropertySpec
        {
            public LogPropertySpec(string name, string nameInLog = null)
            {
                Name = name;
                // NameInLog defaults to the property name.
                NameInLog = nameInLog ?? name;
            }

            public string Name { get; }
            public string NameInLog { get; }
        }

        public class LogPropertyInfo
        {
            public LogPropertyInfo(string name, string nameInLog, PropertyInfo property)
            {
                Name = name;
                NameInLog = nameInLog;
                Property = property;
            }

            public string Name { get; }
            public string NameInLog { get; }
            public PropertyInfo Property { get; }
        }
    }
}
