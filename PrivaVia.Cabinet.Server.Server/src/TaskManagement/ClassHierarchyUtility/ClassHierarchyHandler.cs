using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using PrivaVia.Database.Generic;
using System.Data.Common;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.ClassHierarchyUtility
{
    /// <summary>
    /// This class allows performing CRUD operation on a class hierarchy consisting of three tables; one base, one derived, and a join table.
    /// The base table consists of an Id and some enum describing the type of the derived.
    /// The derived describes everything specific, as well as a reference to the base row.
    /// The join table has two foreign keys, one to the base and one to the derived.
    /// 
    /// Example:
    /// 
    ///     class Person
    ///     {
    ///         long Id {get; set;}
    ///         PersonType PersonType {get; set;}
    ///     }
    /// 
    ///     Class Employee
    ///     {
    ///         string Name {get; set;}
    ///         int YearOfEmployment {get; set;}
    ///         long PersonId {get; set}
    ///     }
    /// 
    ///     class Person_Employee
    ///     {
    ///         long PersonId {get; set;}
    ///         long EmployeeId {get; set;}
    ///     }
    /// 
    ///     class Manager
    ///     {
    ///         string Name {get; set;}
    ///         int YearOfEmployment {get; set;}
    ///         string OfficeNumber {get; set;}
    ///         long PersonId {get; set}
    ///     }
    /// 
    ///     class Person_Manager
    ///     {
    ///         long PersonId {get; set;}
    ///         long ManagerId {get; set;}
    ///     }
    /// 
    /// This class can now extend this hierarchy to a single PersonEmployee and PersonManager class (besides PersonEmployee and PersonManager is classes in themselves):
    /// 
    ///     class PersonEmployee : Person, Employee
    ///     {[...]}
    ///     
    ///     class PersonManager : Person, Manager
    ///     {[...]}
    ///     
    /// In this case, a derived ClassHierarchyHandler will be instantiated with:
    /// 
    ///     ClassHierarchyHandler<Person>(new List<Type> {typeof(PersonEmployee), typeof(PersonManager)}, primaryKey, foreignKey);
    /// </summary>
    /// <typeparam name="B">The type of the base class in the hierarchy.</typeparam>
    public abstract class ClassHierarchyHandler<B> where B : class, IClassHierarchyBase, new()
    {

        /// <summary>
        /// Holds one entry per registered concrete type, each with its own GenericHandler. A type
        /// listed twice keeps only one entry. Save, Update and Delete throw KeyNotFoundException
        /// for an object whose runtime type is not registered, even if one of its base types is.
        /// </summary>
        protected Dictionary<Type, ClassHierarchyTypeInfo> Types { get; set; }
        protected string PrimaryKey { get; set; }
        protected string ForeignKey { get; set; }
        protected GenericHandler<B> Handler { get; set; }

        /// <summary>
        /// Get filters on the primaryKey column. The GetObjectsInHierarchy overloads filter on the
        /// foreignKey column.
        /// </summary>
        public ClassHierarchyHandler(IEnumerable<Type> types, string primaryKey, string foreignKey)
        {
            Types = new Dictionary<Type, ClassHierarchyTypeInfo>();
            foreach (var type in types)         Types[type] = new ClassHierarchyTypeInfo(type);
            PrimaryKey = primaryKey;
            ForeignKey = foreignKey;
            Handler = new GenericHandler<B>();
        }

        /// <summary>
        /// The row is written through the GenericHandler of the runtime type before CompleteSave
        /// runs. The Create result is unboxed to long, so it must return a boxed long; any other
        /// type throws InvalidCastException.
        /// </summary>
        public long Save(B derived, object completeSaveArgs = null)
        {
            long id = (long)InvokeMethod<object>(Types[derived.GetType()], "Create", new[] { derived }, new[] {derived.GetType()});
            derived.CompleteSave(completeSaveArgs);
            return id;
        }

        public void Update(B derived, object completeSaveArgs = null)
        {
            InvokeMethod<object>(Types[derived.GetType()], "Update", new[] { derived }, new[] { derived.GetType() });
            derived.CompleteSave(completeSaveArgs);
        }

        public void Delete(B derived)
        {
            InvokeMethod<object>(Types[derived.GetType()], "Delete", new[] { derived }, new[] { derived.GetType() });
            derived.CompleteDelete();
        }

        protected List<B> GetObjectsInHierarchy(long foreignKey, object completeLoadArgs, Type type = null)
        {
            return GetObjectsInHierarchy(foreignKey, null, null, completeLoadArgs, type);
        }

        protected List<B> GetObjectsInHierarchyMultiple(string extraWhere, Dictionary<string, object> extraParams, object completeLoadArgs, Type type = null)
        {
            var resultList = GetObjectsInHierarchyHelperMultiple(ForeignKey, extraWhere, extraParams, type);
            return CompleteLoadOfDerivedObjects(resultList, completeLoadArgs);
        }

        protected List<B> GetObjectsInHierarchy(
            long foreignKey,
            string extraWhere,
            Dictionary<string, object> extraParams,
            object completeLoadArgs = null,
            Type type = null)
        {
            var resultList = GetObjectsInHierarchyHelper(ForeignKey, foreignKey, extraWhere, extraParams, type);
            return CompleteLoadOfDerivedObjects(resultList, completeLoadArgs);
        }

        protected List<B> CompleteLoadOfDerivedObjects(List<B> derivedObjects, object completeLoadArgs)
        {
            // Objects are sorted by Id before CompleteLoad runs. List.Sort is unstable, so objects
            // with an equal Id may come in any order.
            derivedObjects.Sort(Compare);
            derivedObjects.ForEach(b => b.CompleteLoad(completeLoadArgs));

            return derivedObjects;
        }

        /// <summary>
        /// Returns null both when nothing matches and when more than one object matches.
        /// </summary>
        protected B GetObjectInHierarchy(
            long foreignKey,
            string extraWhere,
            Dictionary<string, object> extraParams,
            object completeLoadArgs = null,
            Type type = null)
        {
            var resultList = GetObjectsInHierarchyHelper(ForeignKey, foreignKey, extraWhere, extraParams, type);
            if (resultList.Count() == 1)
            {
                var derivedObject = resultList[0];
                derivedObject.CompleteLoad(completeLoadArgs);
                return derivedObject;
            }
            else
            {
                return null;
            }
        }
        
        public B GetBase(long id)
        {
            return Handler.Get(id);
        }

        public B GetBaseNullable(long id)
        {
            return Handler.GetNullable(id);
        }

        /// <summary>
        /// Looks up by the primary key column. Like GetObjectInHierarchy, it yields null unless
        /// exactly one object matches.
        /// </summary>
        public B Get(long id, object completeLoadArgs = null, Type type = null)
        {
            var resultList = GetObjectsInHierarchyHelper(PrimaryKey, id, null, null, type);
            if (resultList.Count() == 1)
            {
                var derivedObject = resultList[0];
                derivedObject.CompleteLoad(completeLoadArgs);
                return derivedObject;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Three-way comparison by Id, in ascending order.
        /// </summary>
        private int Compare(B b1, B b2)
        {
            return b1.Id < b2.Id ? -1 : b1.Id == b2.Id ? 0 : 1;
        }

        /// <summary>
        /// GetMethod needs an exact match on parameter types. If none exists, methodInfo is null
        /// and Invoke throws NullReferenceException. Exceptions from the invoked method arrive
        /// wrapped in TargetInvocationException. A result that is not a T becomes null.
        /// </summary>
        private T InvokeMethod<T>(ClassHierarchyTypeInfo typeInfo, string methodName, object[] parameters, Type[] parameterTypes) where T : class
        {
            var methodInfo = typeInfo.GenericHandlerType.GetMethod(methodName, parameterTypes);
            var result = methodInfo.Invoke(typeInfo.GenericHandler, parameters);
            return result as T;
        }

        private List<B> GetObjectsInHierarchyHelper(
            string hierarchyKeyName,
            long hierarchyKey,
            string extraWhere,
            Dictionary<string, object> extraParams,
            Type type)
        {
            var resultList = new List<B>();
            foreach (var kvp in Types)
            {
                // A null type reads every registered type. Otherwise only the exactly matching key
                // is read, not its subtypes.
                if (type != null && kvp.Key != type) continue;
                var typeInfo = kvp.Value;
                // The condition is "<key> = @hierarchyKey AND <extraWhere>", with 1=1 when
                // extraWhere is null. extraWhere is inserted as SQL text, so its values must go in
                // extraParams. A parameter named hierarchyKey in extraParams makes ToDictionary
                // throw ArgumentException.
                var result = InvokeMethod<System.Collections.IEnumerable>(
                    typeInfo,
                    "Read",
                    new object[]
                    {
                        hierarchyKeyName + " = @hierarchyKey AND " + (extraWhere ?? "1=1"),
                        new[] { new KeyValuePair<string, object>("hierarchyKey", hierarchyKey) }.Concat(extraParams ?? Enumerable.Empty<KeyValuePair<string, object>>()).ToDictionary(kvp2 => kvp2.Key, kvp2 => kvp2.Value),
                        -1,
                        null,
                        null,
                        null,
                        false
                    },
                    new[]
                    {
                        typeof(string),
                        typeof(Dictionary<string, object>),
                        typeof(int),
                        typeof(string),
                        typeof(string),
                        typeof(string),
                        typeof(bool)
                    });
                foreach (var item in result) resultList.Add((B)item);
            }
            resultList = FilterObjectsByInheritance(resultList);
            return resultList;
        }

        private List<B> GetObjectsInHierarchyHelperMultiple(
            string hierarchyKeyName,
            string extraWhere,
            Dictionary<string, object> extraParams,
            Type type)
        {
            var resultList = new List<B>();
            foreach (var kvp in Types)
            {
                if (type != null && kvp.Key != type) continue;
                var typeInfo = kvp.Value;
                // Same read as above but without the key condition, so extraWhere alone selects
                // the rows.
                var result = InvokeMethod<System.Collections.IEnumerable>(
                    typeInfo,
                    "Read",
                    new object[]
                    {
                        (extraWhere ?? "1=1"),
                        (extraParams ?? Enumerable.Empty<KeyValuePair<string, object>>()).ToDictionary(kvp2 => kvp2.Key, kvp2 => kvp2.Value),
                        -1,
                        null,
                        null,
                        null,
                        false
                    },
                    new[]
                    {
                        typeof(string),
                        typeof(Dictionary<string, object>),
                        typeof(int),
                        typeof(string),
                        typeof(string),
                        typeof(string),
                        typeof(bool)
                    });
                foreach (var item in result) resultList.Add((B)item);
            }
            resultList = FilterObjectsByInheritance(resultList);
            return resultList;
        }

        /// <summary>
        /// Keeps, per Id, only the most derived object read for it, since a row can be read through
        /// both a base type and a subtype. Example: for [Employee#5, Manager#5] with Manager
        /// derived from Employee, at i=0 Manager is assignable to Employee, so Employee is dropped.
        /// For [Manager#5, Employee#5], Employee is removed at j. Either way only Manager#5
        /// remains. Objects with the same Id but unrelated types are all kept.
        /// </summary>
        private List<B> FilterObjectsByInheritance(List<B> objects)
        {
            var resultList = new List<B>();
            for (int i = 0; i < objects.Count; i++)
            {
                var objectI = objects[i];
                var typeI = objectI.GetType();
                bool discard = false;
                for (int j = i + 1; j < objects.Count; )
                {
                    var objectJ = objects[j];
                    var typeJ = objectJ.GetType();

                    //Example:
                    //     person: Id 0, EmployeeTitle         <- 0 corresponds to id of the join table, EmployeeTitle corresponds to the column data
                    //     person: Id 0, EmployeeTitle, Boss   <- repetition of rows, but the second object has the most data, and should therefore be used instead
                    if (objectI.Id == objectJ.Id && typeI.IsAssignableFrom(typeJ))
                    {
                        // A later object of the same or a more derived type wins. Of two objects
                        // of the same type, the later one is kept.
                        discard = true;
                        break;
                    }
                    else if (objectI.Id == objectJ.Id && typeJ.IsAssignableFrom(typeI)) {
                        // j is not advanced after RemoveAt, because the next object has moved into
                        // position j. This also shortens the list passed in.
                        objects.RemoveAt(j);
                    }
                    else
                    {
                        j++;
                    }
                }
                if (!discard) resultList.Add(objectI);
            }
            return resultList;
        }

        /// <summary>
        /// Builds GenericHandler&lt;T&gt; for the type via reflection once, at construction, and
        /// reuses the instance for every call. Activator.CreateInstance needs a public
        /// parameterless constructor.
        /// </summary>
        protected class ClassHierarchyTypeInfo
        {
            public Type GenericHandlerType { get; set; }
            public object GenericHandler { get; set; }
            public ClassHierarchyTypeInfo(Type type)
            {
                var handlerType = typeof(GenericHandler<>);
                var typeArguments = new Type[] { type };
                GenericHandlerType = handlerType.MakeGenericType(typeArguments);
                GenericHandler = Activator.CreateInstance(GenericHandlerType);
            }
        }
    }
}
