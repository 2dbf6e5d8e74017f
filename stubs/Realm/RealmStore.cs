// Stands in for Realm's storage engine: objects per type in memory, one store per database path, each write committed to that file as JSON.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using StandIns.Shared;

namespace Realms
{
    /// <summary>
    /// File format: one JSON object with a section per type ("Full.TypeName, Assembly"), each a list
    /// of objects holding every public read/write property by its C# name (the models' Json
    /// attributes are ignored). A property that links to another RealmObject holds that object's
    /// primary key (or its index, for types without one) and is linked again on load.
    /// </summary>
    internal sealed class RealmStore
    {
        /// <summary>
        /// One store per path serves every thread, guarded by _gate, whereas in Realm each instance
        /// is confined to the thread that opened it and throws when used from another.
        /// </summary>
        private static readonly Dictionary<string, RealmStore> Stores = new Dictionary<string, RealmStore>();
        private static readonly object NullKey = new object();
        private static readonly JsonSerializer Json = JsonSerializer.Create(new JsonSerializerSettings
        {
            DateParseHandling = DateParseHandling.None,
            DateTimeZoneHandling = DateTimeZoneHandling.RoundtripKind
        });

        private readonly object _gate = new object();
        private readonly string _path;
        private readonly Dictionary<Type, Table> _tables = new Dictionary<Type, Table>();
        private JObject _unknownSections = new JObject();
        private JObject _committed = new JObject();
        private int _writeDepth;

        private RealmStore(string path)
        {
            _path = path;
        }

        public static RealmStore Open(string path)
        {
            lock (Stores)
            {
                if (!Stores.TryGetValue(path, out var store))
                {
                    store = new RealmStore(path);
                    if (File.Exists(path))
                    {
                        // The file is read as one JSON document, unlike Realm's own binary file
                        // format, so a database file written by Realm itself fails to load here.
                        using (var reader = new JsonTextReader(new StreamReader(path)) { DateParseHandling = DateParseHandling.None })
                        {
                            store._committed = JObject.Load(reader);
                            store.Load(store._committed);
                        }
                    }
                    Stores[path] = store;
                }
                return store;
            }
        }

        public List<RealmObject> Snapshot(Type type)
        {
            lock (_gate)
            {
                return new List<RealmObject>(TableOf(type).Items);
            }
        }

        public RealmObject Find(Type type, object primaryKey)
        {
            lock (_gate)
            {
                var table = TableOf(type);
                if (table.Model.Key == null)
                {
                    throw new InvalidOperationException($"{type.Name} does not have a primary key.");
                }
                return table.ByKey.TryGetValue(KeyOf(primaryKey), out var found) ? found : null;
            }
        }

        public void Write(Action action)
        {
            lock (_gate)
            {
                // A write begun inside another runs as part of it and commits with it, whereas
                // Realm throws when a write transaction is begun while one is already open.
                if (_writeDepth > 0)
                {
                    action();
                    return;
                }
                _writeDepth++;
                try
                {
                    action();
                    AddLinkedObjects();
                    var state = Serialize();
                    Save(state);
                    _committed = state;
                }
                catch
                {
                    // Back to the last commit, as a failed Realm transaction is.
                    Load(_committed);
                    throw;
                }
                finally
                {
                    _writeDepth--;
                }
            }
        }

        public RealmObject Add(RealmObject obj, bool update)
        {
            lock (_gate)
            {
                EnsureInWrite();
                return AddCore(obj, update);
            }
        }

        public void RemoveAll(Type type)
        {
            lock (_gate)
            {
                EnsureInWrite();
                var table = TableOf(type);
                var removed = new HashSet<RealmObject>(table.Items);
                table.Items.Clear();
                table.ByKey.Clear();
                // As in Realm, links to removed objects become null.
                foreach (var other in _tables.Values)
                {
                    foreach (var link in other.Model.Links.Where(p => p.PropertyType == type))
                    {
                        foreach (var item in other.Items.Where(i => link.GetValue(i) is RealmObject target && removed.Contains(target)))
                        {
                            link.SetValue(item, null);
                        }
                    }
                }
            }
        }

        private void EnsureInWrite()
        {
            // Callers hold the lock, so another thread's write has ended by now: only this thread's counts.
            if (_writeDepth == 0)
            {
                // This stub throws InvalidOperationException where Realm throws its
                // RealmInvalidTransactionException, so a handler catching either type behaves
                // differently.
                throw new InvalidOperationException("Cannot modify managed objects outside of a write transaction.");
            }
        }

        private RealmObject AddCore(RealmObject obj, bool update)
        {
            var table = TableOf(obj.GetType());
            if (IsStored(table, obj))
            {
                return obj;
            }
            if (table.Model.Key != null)
            {
                var key = KeyOf(table.Model.Key.GetValue(obj));
                if (table.ByKey.TryGetValue(key, out var existing))
                {
                    if (!update)
                    {
                        // Realm throws RealmDuplicatePrimaryKeyValueException here, not
                        // InvalidOperationException.
                        throw new InvalidOperationException(
                            $"Attempted to create an object of type '{table.Model.Type.Name}' with an existing primary key value '{table.Model.Key.GetValue(obj)}'.");
                    }
                    foreach (var property in table.Model.Values)
                    {
                        property.SetValue(existing, property.GetValue(obj));
                    }
                    foreach (var link in table.Model.Links)
                    {
                        link.SetValue(existing, link.GetValue(obj) is RealmObject target ? AddCore(target, update) : null);
                    }
                    return existing;
                }
                table.ByKey[key] = obj;
            }
            table.Items.Add(obj);
            foreach (var link in table.Model.Links)
            {
                if (link.GetValue(obj) is RealmObject target)
                {
                    link.SetValue(obj, AddCore(target, update));
                }
            }
            return obj;
        }

        /// <summary>Objects a stored object was linked to during the write are added with it, as Realm does.</summary>
        private void AddLinkedObjects()
        {
            foreach (var table in _tables.Values.ToList())
            {
                foreach (var item in table.Items.ToList())
                {
                    foreach (var link in table.Model.Links)
                    {
                        if (link.GetValue(item) is RealmObject target && !IsStored(TableOf(target.GetType()), target))
                        {
                            link.SetValue(item, AddCore(target, false));
                        }
                    }
                }
            }
        }

        private static bool IsStored(Table table, RealmObject obj)
        {
            if (table.Model.Key != null)
            {
                return table.ByKey.TryGetValue(KeyOf(table.Model.Key.GetValue(obj)), out var stored) && ReferenceEquals(stored, obj);
            }
            return table.Items.Any(i => ReferenceEquals(i, obj));
        }

        private Table TableOf(Type type)
        {
            if (!_tables.TryGetValue(type, out var table))
            {
                table = new Table(Model.Of(type));
                _tables[type] = table;
            }
            return table;
        }

        private static object KeyOf(object value)
        {
            switch (value)
            {
                case null:
                    return NullKey;
                case int _:
                case long _:
                case short _:
                case byte _:
                    return Convert.ToInt64(value);
                default:
                    return value;
            }
        }

        private JObject Serialize()
        {
            var root = new JObject();
            foreach (var table in _tables.Values)
            {
                var section = new JArray();
                foreach (var item in table.Items)
                {
                    var json = new JObject();
                    foreach (var property in table.Model.Values)
                    {
                        json[property.Name] = ToToken(property.GetValue(item));
                    }
                    foreach (var link in table.Model.Links)
                    {
                        json[link.Name] = ReferenceTo(link.GetValue(item) as RealmObject);
                    }
                    section.Add(json);
                }
                root[table.Model.Name] = section;
            }
            foreach (var unknown in _unknownSections.Properties())
            {
                root[unknown.Name] = unknown.Value.DeepClone();
            }
            return root;
        }

        private static JToken ToToken(object value)
        {
            switch (value)
            {
                case null:
                    return JValue.CreateNull();
                case string _:
                case bool _:
                case int _:
                case long _:
                case double _:
                case float _:
                case decimal _:
                case DateTimeOffset _:
                case Guid _:
                    return new JValue(value);
                default:
                    return JToken.FromObject(value, Json);
            }
        }

        private JToken ReferenceTo(RealmObject target)
        {
            if (target == null)
            {
                return JValue.CreateNull();
            }
            var table = TableOf(target.GetType());
            return table.Model.Key != null
                ? ToToken(table.Model.Key.GetValue(target))
                : new JValue(table.Items.FindIndex(i => ReferenceEquals(i, target)));
        }

        /// <summary>
        /// Makes the store hold what root describes. Objects whose primary key is already stored keep
        /// their instance (so a rolled-back write restores the objects the app holds).
        /// </summary>
        private void Load(JObject root)
        {
            var loaded = new List<(Table Table, RealmObject Item, JObject Json)>();
            var sections = new HashSet<Type>();
            _unknownSections = new JObject();
            foreach (var section in root.Properties())
            {
                var type = Type.GetType(section.Name, false);
                if (type == null || !typeof(RealmObject).IsAssignableFrom(type))
                {
                    _unknownSections[section.Name] = section.Value.DeepClone();
                    continue;
                }
                var table = TableOf(type);
                var items = new List<RealmObject>();
                var byKey = new Dictionary<object, RealmObject>();
                foreach (var json in section.Value.Children<JObject>())
                {
                    RealmObject item = null;
                    object key = null;
                    if (table.Model.Key != null)
                    {
                        key = KeyOf(json[table.Model.Key.Name]?.ToObject(table.Model.Key.PropertyType, Json));
                        table.ByKey.TryGetValue(key, out item);
                    }
                    item = item ?? (RealmObject)Activator.CreateInstance(type, true);
                    foreach (var property in table.Model.Values)
                    {
                        if (json.TryGetValue(property.Name, out var token))
                        {
                            property.SetValue(item, token.ToObject(property.PropertyType, Json));
                        }
                    }
                    items.Add(item);
                    if (key != null)
                    {
                        byKey[key] = item;
                    }
                    loaded.Add((table, item, json));
                }
                table.Items = items;
                table.ByKey = byKey;
                sections.Add(type);
            }
            foreach (var table in _tables.Values.Where(t => !sections.Contains(t.Model.Type)))
            {
                table.Items = new List<RealmObject>();
                table.ByKey = new Dictionary<object, RealmObject>();
            }
            foreach (var (table, item, json) in loaded)
            {
                foreach (var link in table.Model.Links)
                {
                    link.SetValue(item, Resolve(link.PropertyType, json[link.Name]));
                }
            }
        }

        private RealmObject Resolve(Type type, JToken reference)
        {
            if (reference == null || reference.Type == JTokenType.Null)
            {
                return null;
            }
            var table = TableOf(type);
            if (table.Model.Key != null)
            {
                return table.ByKey.TryGetValue(KeyOf(reference.ToObject(table.Model.Key.PropertyType, Json)), out var found) ? found : null;
            }
            var index = reference.Value<int>();
            return index >= 0 && index < table.Items.Count ? table.Items[index] : null;
        }

        private void Save(JObject root)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            DeviceFolder.SaveAtomically(_path, root.ToString(Formatting.Indented));
        }

        private sealed class Table
        {
            public Table(Model model)
            {
                Model = model;
            }

            public Model Model { get; }
            public List<RealmObject> Items { get; set; } = new List<RealmObject>();
            public Dictionary<object, RealmObject> ByKey { get; set; } = new Dictionary<object, RealmObject>();
        }

        /// <summary>What is stored of a type: its public read/write properties, split into values and links.</summary>
        private sealed class Model
        {
            private static readonly ConcurrentDictionary<Type, Model> Models = new ConcurrentDictionary<Type, Model>();

            private Model(Type type)
            {
                Type = type;
                Name = $"{type.FullName}, {type.Assembly.GetName().Name}";
                // Every public read/write property is stored, including ones marked with Realm's
                // Ignored attribute, which Realm leaves out.
                var properties = type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                    .Where(p => p.GetGetMethod() != null && p.GetSetMethod() != null && p.GetIndexParameters().Length == 0)
                    .ToList();
                Key = properties.FirstOrDefault(p => p.IsDefined(typeof(PrimaryKeyAttribute), true));
                Links = properties.Where(p => typeof(RealmObject).IsAssignableFrom(p.PropertyType)).ToList();
                Values = properties.Except(Links).ToList();
            }

            public Type Type { get; }
            public string Name { get; }
            public PropertyInfo Key { get; }
            public List<PropertyInfo> Values { get; }
            public List<PropertyInfo> Links { get; }

            public static Model Of(Type type) => Models.GetOrAdd(type, t => new Model(t));
        }
    }
}
