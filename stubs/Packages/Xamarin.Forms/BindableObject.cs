// Stand-in for Xamarin.Forms (not served here): bindable properties, bindings and the binding context.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Xamarin.Forms
{
    public sealed class BindableProperty
    {
        internal string PropertyName;
        internal Type ReturnType;
        internal object DefaultValue;
        internal Action<BindableObject, object> Changed;

        internal static BindableProperty Create(string name, Type type, object defaultValue = null, Action<BindableObject, object> changed = null)
        {
            return new BindableProperty
            {
                PropertyName = name,
                ReturnType = type,
                DefaultValue = defaultValue ?? (type.IsValueType ? Activator.CreateInstance(type) : null),
                Changed = changed
            };
        }
    }

    public abstract class BindableObject : INotifyPropertyChanged
    {
        readonly Dictionary<BindableProperty, object> values = new Dictionary<BindableProperty, object>();
        readonly Dictionary<BindableProperty, string> bindings = new Dictionary<BindableProperty, string>();
        object bindingContext;

        public object GetValue(BindableProperty property)
        {
            return values.TryGetValue(property, out var value) ? value : property.DefaultValue;
        }

        public void SetValue(BindableProperty property, object value)
        {
            var old = GetValue(property);
            values[property] = value;
            if (Equals(old, value))
                return;
            property.Changed?.Invoke(this, value);
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property.PropertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public object BindingContext
        {
            get => bindingContext;
            set
            {
                bindingContext = value;
                foreach (var binding in bindings)
                    ApplyBinding(binding.Key, binding.Value);
                // This overwrites every child's context, even one set on the child directly;
                // Xamarin.Forms keeps a child's own BindingContext.
                foreach (var child in LogicalChildren.Where(c => c != null))
                    child.BindingContext = value;
            }
        }

        // {Binding Path}: the property follows Path on the binding context.
        internal void SetBinding(BindableProperty property, string path)
        {
            bindings[property] = path;
            ApplyBinding(property, path);
        }

        /// <summary>
        /// Path is read once, as a single property name; Xamarin.Forms also follows dotted paths
        /// and updates the target when the source raises PropertyChanged.
        /// </summary>
        void ApplyBinding(BindableProperty property, string path)
        {
            var value = bindingContext?.GetType().GetProperty(path)?.GetValue(bindingContext);
            SetValue(property, property.ReturnType == typeof(string) ? value?.ToString() : value);
        }

        internal virtual IEnumerable<BindableObject> LogicalChildren => Enumerable.Empty<BindableObject>();
    }
}
