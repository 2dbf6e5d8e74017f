// Stands in for Prism's property observer behind ObservesProperty (Prism.Core), which no registry serves.
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reflection;

namespace Prism.Commands
{
    /// <summary>
    /// Watches a chain like () => IsBusy or () => Model.Name: subscribes to PropertyChanged of each
    /// object along it (re-subscribing below a link that changes) and calls back when any link changes.
    /// </summary>
    internal sealed class PropertyObserver
    {
        private readonly string[] _names;
        private readonly object[] _owners;
        private readonly PropertyChangedEventHandler[] _handlers;
        private readonly Action _onChanged;

        private PropertyObserver(string[] names, Action onChanged)
        {
            _names = names;
            _owners = new object[names.Length];
            _handlers = new PropertyChangedEventHandler[names.Length];
            _onChanged = onChanged;
        }

        public static void Observe(LambdaExpression expression, Action onChanged)
        {
            var body = expression.Body;
            while (body is UnaryExpression unary && (unary.NodeType == ExpressionType.Convert || unary.NodeType == ExpressionType.ConvertChecked))
            {
                body = unary.Operand;
            }
            var names = new System.Collections.Generic.List<string>();
            while (body is MemberExpression member)
            {
                names.Insert(0, member.Member.Name);
                body = member.Expression;
            }
            if (names.Count == 0 || !(body is ConstantExpression root))
            {
                throw new NotSupportedException("Only a chain of properties on this or on a captured object can be observed: " + expression + ".");
            }
            new PropertyObserver(names.ToArray(), onChanged).Attach(0, root.Value);
        }

        private void Attach(int level, object owner)
        {
            for (var i = level; i < _names.Length; i++)
            {
                if (_owners[i] is INotifyPropertyChanged old && _handlers[i] != null)
                {
                    old.PropertyChanged -= _handlers[i];
                }
                _owners[i] = null;
                _handlers[i] = null;
            }
            for (var i = level; i < _names.Length && owner != null; i++)
            {
                _owners[i] = owner;
                if (owner is INotifyPropertyChanged notifying)
                {
                    var index = i;
                    _handlers[i] = (sender, e) => OnPropertyChanged(index, e.PropertyName);
                    notifying.PropertyChanged += _handlers[i];
                }
                owner = i + 1 < _names.Length ? GetValue(owner, _names[i]) : null;
            }
        }

        private void OnPropertyChanged(int level, string name)
        {
            if (!string.IsNullOrEmpty(name) && name != _names[level])
            {
                return;
            }
            if (level + 1 < _names.Length)
            {
                Attach(level + 1, GetValue(_owners[level], _names[level]));
            }
            _onChanged();
        }

        private static object GetValue(object owner, string name)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            for (var type = owner.GetType(); type != null; type = type.BaseType)
            {
                var property = type.GetProperty(name, flags | BindingFlags.DeclaredOnly);
                if (property != null)
                {
                    return property.GetValue(owner);
                }
                var field = type.GetField(name, flags | BindingFlags.DeclaredOnly);
                if (field != null)
                {
                    return field.GetValue(owner);
                }
            }
            return null;
        }
    }
}
