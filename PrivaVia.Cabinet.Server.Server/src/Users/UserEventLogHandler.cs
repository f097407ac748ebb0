/*
 * Writes user lifecycle events to the event log. Created, deactivated and reactivated each write a
 * single UserEventLog row. An update first builds a list of changed properties from two Employee
 * objects, two User objects or two hashtables. A UserUpdated row is written only when that list is
 * non-empty, and the changes are then stored under that row's id. The Employee and User property
 * lists are built lazily, once per process, and shared by all instances.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Reflection;
using PrivaVia.Cabinet.Server.Log;
using PrivaVia.Cabinet.Server.Server.EventLog;
using PrivaVia.Database;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.EventLog;
using PrivaVia.StringUtility;

namespace PrivaVia.Cabinet.Server.Server.Users
{
    public class UserEventLogHandler : EventLogBaseHandler
    {
        private readonly GenericHandler<UserEventLog> handler;
        private readonly EventLogPropertyChangeHandler propertiesHandler;

        public UserEventLogHandler()
        {
            handler = new GenericHandler<UserEventLog>(this);
            propertiesHandler = new EventLogPropertyChangeHandler();
        }

        #region User log methods

        public void LogUserCreated(int staffId)
        {
            handler.Create(new UserEventLog(EventLogDTO.EventLogTypes.UserCreated, staffId));
        }

        private void CreateUserUpdatedEvent(int staffId, IEnumerable<EventLogPropertyChangeDescription> changes)
        {
            // For the hashtable overload the sequence is an iterator. Any starts it here, and
            // CreateLogEntries walks it again from the beginning.
            if (changes.Any())
            {
                // The event row must be created first because the id Create returns becomes the
                // parent id of the property change rows.
                var logId = (long)handler.Create(new UserEventLog(EventLogDTO.EventLogTypes.UserUpdated, staffId));
                propertiesHandler.CreateLogEntries(logId, changes);
            }
        }

        public void LogUserUpdated(Employee original, Employee updated)
        {
            CreateUserUpdatedEvent(
                original.Staffid,
                EventLogPropertyChangeHandler.GetUpdatedProperties(EmployeeLogProperties.Value, original, updated));
        }

        public void LogUserUpdated(User original, User updated)
        {
            CreateUserUpdatedEvent(
                original.StaffId,
                EventLogPropertyChangeHandler.GetUpdatedProperties(UserLogProperties.Value, original, updated));
        }

        public void LogUserUpdated(int staffId, Hashtable original, Hashtable updated)
        {
            CreateUserUpdatedEvent(staffId, GetUpdatedUserProperties(original, updated));
        }

        public void LogUserDeactivated(int staffId)
        {
            handler.Create(new UserEventLog(EventLogDTO.EventLogTypes.UserDeactivated, staffId));
        }

        public void LogUserReactivated(int staffId)
        {
            handler.Create(new UserEventLog(EventLogDTO.EventLogTypes.UserReactivated, staffId));
        }

        /// <summary>
        /// Iterates only the keys of updated, so a key present only in original is never reported.
        /// A key missing from original is compared against the description of null. Example:
        /// original {"docTitle": "A"} and updated {"docTitle": "B"} give the name "Title", from "A"
        /// to "B".
        /// </summary>
        private IEnumerable<EventLogPropertyChangeDescription> GetUpdatedUserProperties(Hashtable original, Hashtable updated)
        {
            // Each key is cast to string, so a hashtable with a non-string key throws
            // InvalidCastException.
            foreach (string property in updated.Keys)
            {
                var toValue = LogDB.GetStringDescription(updated[property]);
                var fromValue = LogDB.GetStringDescription(
                    original.ContainsKey(property)
                        ? original[property]
                        : null);
                if (fromValue != toValue)
                {
                    // Strips "doc" and then "user" from the start, so a key with both prefixes
                    // loses both. The first letter is then upper-cased to match the names used for
                    // User properties.
                    var propertyName = StringUtility.Utility.TrimStringStart(StringUtility.Utility.TrimStringStart(property, "doc"), "user");
                    propertyName = StringUtility.Utility.ToUpperFirst(propertyName);
                    yield return new EventLogPropertyChangeDescription(propertyName, fromValue, toValue);
                }
            }
        }

        /// <summary>
        /// Only these four Employee properties are compared. Lazy runs the builder once, on first
        /// use, and later callers reuse the same list.
        /// </summary>
        private static readonly Lazy<List<EventLogPropertyChangeHandler.LogPropertyInfo>> EmployeeLogProperties =
            new Lazy<List<EventLogPropertyChangeHandler.LogPropertyInfo>>(() =>
            {
                var propertySpecs = new List<EventLogPropertyChangeHandler.LogPropertySpec>
                {
                    new EventLogPropertyChangeHandler.LogPropertySpec(nameof(Employee.Name)),
                    new EventLogPropertyChangeHandler.LogPropertySpec(nameof(Employee.Login)),
                    new EventLogPropertyChangeHandler.LogPropertySpec(nameof(Employee.ADObjectGUID)),
                    new EventLogPropertyChangeHandler.LogPropertySpec(nameof(Employee.LimitedUserAccess))
                };
                return EventLogPropertyChangeHandler.GetLogPropertyInfo<Employee>(propertySpecs);
            });

        /// <summary>
        /// Takes every public property of User, including those inherited from Doc, except the ones
        /// filtered by their Mapping attribute. Each name is trimmed of "Doc" and then "User", so
        /// UserCity becomes "City" and DocTitle becomes "Title".
        /// </summary>
        private static readonly Lazy<List<EventLogPropertyChangeHandler.LogPropertyInfo>> UserLogProperties = 
            new Lazy<List<EventLogPropertyChangeHandler.LogPropertyInfo>>(() =>
            {
                var properties = new List<EventLogPropertyChangeHandler.LogPropertyInfo>();
                var type = typeof(User);
                foreach (var p in type.GetProperties())
                {
                    // Passes true so that attributes declared on inherited members are also found.
                    var mappingAttributes = p.GetCustomAttributes(typeof(MappingAttribute), true);
                    if (mappingAttributes.Length > 0)
                    {
                        var mapping = (MappingAttribute)mappingAttributes[0];
                        // Properties with no Mapping attribute, or with the enum's default Field,
                        // are kept.
                        if (mapping.Field != default(Field))
                            continue;
                    }
                    
                    var logPropertyName = StringUtility.Utility.TrimStringStart(StringUtility.Utility.TrimStringStart(p.Name, "Doc"), "User");
                    properties.Add(new EventLogPropertyChangeHandler.LogPropertyInfo(logPropertyName, logPropertyName, p));
                }
                return properties;
            });

        #endregion
    }
}
