// Stands in for Syncfusion's data source (Syncfusion.DataSource.Portable): groups items by a descriptor's property, one stable group object per key.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;
using Syncfusion.DataSource.Extensions;

namespace Syncfusion.DataSource
{
    public class DataSource
    {
        private List<GroupResult> _groups = new List<GroupResult>();

        public DataSource()
        {
            GroupDescriptors.CollectionChanged += (s, e) => Changed?.Invoke(this, EventArgs.Empty);
        }

        public ObservableCollection<GroupDescriptor> GroupDescriptors { get; } = new ObservableCollection<GroupDescriptor>();

        public IEnumerable<GroupResult> Groups => _groups;

        // Raised when the descriptors change, so the owner can regroup.
        internal event EventHandler Changed;

        // Groups the source by the first descriptor, in order of first appearance; a group keeps its
        // object (and so its expanded state) while its key stays in the source.
        internal IReadOnlyList<GroupResult> Refresh(IEnumerable source)
        {
            // Only the first descriptor is used. Syncfusion's data source nests one more group
            // level for each further descriptor.
            var descriptor = GroupDescriptors.FirstOrDefault();
            if (descriptor == null || source == null)
            {
                _groups = new List<GroupResult>();
                return _groups;
            }
            var old = _groups;
            var groups = new List<GroupResult>();
            foreach (var item in source)
            {
                var key = descriptor.GetKey(item);
                var group = groups.FirstOrDefault(g => Equals(g.Key, key));
                if (group == null)
                {
                    group = old.FirstOrDefault(g => Equals(g.Key, key)) ?? new GroupResult(key);
                    group.ItemList.Clear();
                    groups.Add(group);
                }
                group.ItemList.Add(item);
            }
            _groups = groups;
            return _groups;
        }
    }

    public class GroupDescriptor
    {
        public string PropertyName { get; set; }

        internal object GetKey(object item)
        {
            object value = item;
            foreach (var part in (PropertyName ?? "").Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (value == null)
                {
                    break;
                }
                value = value.GetType().GetRuntimeProperty(part)?.GetValue(value);
            }
            return value;
        }
    }
}

namespace Syncfusion.DataSource.Extensions
{
    public class GroupResult
    {
        internal GroupResult(object key)
        {
            Key = key;
        }

        public object Key { get; }

        public int Count => ItemList.Count;

        public IEnumerable Items => ItemList;

        internal List<object> ItemList { get; } = new List<object>();

        internal bool IsExpanded { get; set; } = true;
    }

    public static class DataSourceExtensions
    {
        public static ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> source)
        {
            return new ObservableCollection<T>(source);
        }

        public static List<T> ToList<T>(this IEnumerable source)
        {
            return source.Cast<T>().ToList();
        }
    }
}
