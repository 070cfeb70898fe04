// Stand-in for Xamarin.Forms: bindable objects and properties, bindings (OneWay/TwoWay, dotted paths), commands.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Input;

namespace Xamarin.Forms
{
    public enum BindingMode { Default, TwoWay, OneWay, OneWayToSource, OneTime }

    public sealed class BindableProperty
    {
        public delegate void BindingPropertyChangedDelegate(BindableObject bindable, object oldValue, object newValue);
        public delegate bool ValidateValueDelegate(BindableObject bindable, object value);

        public string PropertyName { get; private set; }
        public Type ReturnType { get; private set; }
        public Type DeclaringType { get; private set; }
        public object DefaultValue { get; private set; }
        public BindingMode DefaultBindingMode { get; private set; }
        internal BindingPropertyChangedDelegate Changed;

        /// <summary>
        /// validateValue is dropped here, so no value is ever rejected. Xamarin.Forms runs it on
        /// each SetValue and throws ArgumentException when it returns false.
        /// </summary>
        public static BindableProperty Create(string propertyName, Type returnType, Type declaringType, object defaultValue = null,
            BindingMode defaultBindingMode = BindingMode.OneWay, ValidateValueDelegate validateValue = null,
            BindingPropertyChangedDelegate propertyChanged = null)
        {
            return new BindableProperty
            {
                PropertyName = propertyName,
                ReturnType = returnType,
                DeclaringType = declaringType,
                DefaultValue = defaultValue ?? (returnType.IsValueType ? Activator.CreateInstance(returnType) : null),
                DefaultBindingMode = defaultBindingMode == BindingMode.Default ? BindingMode.OneWay : defaultBindingMode,
                Changed = propertyChanged
            };
        }

        public static BindableProperty CreateAttached(string propertyName, Type returnType, Type declaringType, object defaultValue = null)
        {
            return Create(propertyName, returnType, declaringType, defaultValue);
        }

        // The static XxxProperty field of a type (or its bases), as XAML and style setters name it.
        public static BindableProperty Find(Type type, string name)
        {
            var field = type.GetField(name + "Property", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy);
            return field?.GetValue(null) as BindableProperty;
        }
    }

    public class BindableObject : INotifyPropertyChanged
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        readonly Dictionary<string, Binding> bindings = new Dictionary<string, Binding>();
        object bindingContext;
        internal bool HasOwnBindingContext;

        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler BindingContextChanged;

        public object BindingContext
        {
            get { return bindingContext; }
            set
            {
                HasOwnBindingContext = value != null;
                SetInheritedBindingContext(value);
            }
        }

        internal void SetInheritedBindingContext(object value)
        {
            if (ReferenceEquals(bindingContext, value))
                return;
            bindingContext = value;
            foreach (var binding in bindings.Values)
                if (binding.Source == null)
                    binding.Attach(value);
            OnBindingContextChanged();
            BindingContextChanged?.Invoke(this, EventArgs.Empty);
            OnPropertyChanged(nameof(BindingContext));
        }

        protected virtual void OnBindingContextChanged()
        {
        }

        public object GetValue(BindableProperty property)
        {
            return values.TryGetValue(property.PropertyName, out var value) ? value : property.DefaultValue;
        }

        public void SetValue(BindableProperty property, object value)
        {
            var old = GetValue(property);
            values[property.PropertyName] = value;
            if (Equals(old, value))
                return;
            property.Changed?.Invoke(this, old, value);
            OnPropertyChanged(property.PropertyName);
        }

        // Property storage for the stand-ins' own controls: keyed by the property's name, so that XAML, styles and
        // bindings reach them through the same names as the XxxProperty fields.
        protected T Get<T>(T defaultValue = default(T), [CallerMemberName] string name = null)
        {
            return values.TryGetValue(name, out var value) ? (T)value : defaultValue;
        }

        protected void Set<T>(T value, [CallerMemberName] string name = null)
        {
            if (values.TryGetValue(name, out var old) && Equals(old, value))
                return;
            values[name] = value;
            OnPropertyChanged(name);
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public void SetBinding(BindableProperty targetProperty, string path)
        {
            SetBinding(targetProperty, new Binding(path));
        }

        /// <summary>
        /// A BindingBase that is not a Binding fails this cast with InvalidCastException.
        /// Xamarin.Forms accepts its other binding kinds, such as TemplateBinding.
        /// </summary>
        public void SetBinding(BindableProperty targetProperty, BindingBase binding)
        {
            SetBinding(targetProperty.PropertyName, (Binding)binding, targetProperty);
        }

        internal void SetBinding(string name, Binding binding, BindableProperty property = null)
        {
            if (bindings.TryGetValue(name, out var old))
                old.Detach();
            var mode = binding.Mode != BindingMode.Default ? binding.Mode : property?.DefaultBindingMode ?? BindingMode.OneWay;
            binding.Target = this;
            binding.TargetName = name;
            binding.TargetProperty = property;
            binding.EffectiveMode = mode;
            bindings[name] = binding;
            binding.Attach(binding.Source ?? bindingContext);
        }

        // Writes a value pushed by a binding: through the XxxProperty field when there is one (its callback runs),
        // else through the CLR property of that name.
        internal void SetNamedValue(string name, BindableProperty property, object value)
        {
            if (property != null)
            {
                SetValue(property, Convert(value, property.ReturnType));
                return;
            }
            var info = PropertyOf(GetType(), name);
            info.SetValue(this, Convert(value, info.PropertyType));
        }

        internal object GetNamedValue(string name, BindableProperty property)
        {
            return property != null ? GetValue(property) : PropertyOf(GetType(), name).GetValue(this);
        }

        // The property of that name nearest to the type (a "new" property hides its base's).
        internal static PropertyInfo PropertyOf(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var info = t.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (info != null)
                    return info;
            }
            return null;
        }

        static object Convert(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value))
                return value;
            var target = Nullable.GetUnderlyingType(type) ?? type;
            if (target == typeof(string))
                return value.ToString();
            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(target) && !target.IsEnum)
                return System.Convert.ChangeType(value, target, System.Globalization.CultureInfo.InvariantCulture);
            return value;
        }
    }

    public abstract class BindingBase
    {
        public BindingMode Mode { get; set; }
    }

    // A binding: follows PropertyChanged along a dotted path of its source and writes the value to its target;
    // TwoWay also writes the target's changes back to the last object of the path.
    public sealed class Binding : BindingBase
    {
        public string Path { get; set; }
        public object Source { get; set; }
        internal BindableObject Target;
        internal string TargetName;
        internal BindableProperty TargetProperty;
        internal BindingMode EffectiveMode;
        readonly List<INotifyPropertyChanged> observed = new List<INotifyPropertyChanged>();
        object root;
        bool updating;

        public Binding()
        {
        }

        public Binding(string path, BindingMode mode = BindingMode.Default)
        {
            Path = path;
            Mode = mode;
        }

        internal void Attach(object source)
        {
            Detach();
            root = source;
            if (root == null)
                return;
            if (EffectiveMode == BindingMode.TwoWay || EffectiveMode == BindingMode.OneWayToSource)
                Target.PropertyChanged += OnTargetChanged;
            Update();
        }

        internal void Detach()
        {
            foreach (var item in observed)
                item.PropertyChanged -= OnSourceChanged;
            observed.Clear();
            if (Target != null)
                Target.PropertyChanged -= OnTargetChanged;
        }

        string[] Parts
        {
            get { return string.IsNullOrEmpty(Path) || Path == "." ? new string[0] : Path.Split('.'); }
        }

        void Update()
        {
            foreach (var item in observed)
                item.PropertyChanged -= OnSourceChanged;
            observed.Clear();
            object current = root;
            var parts = Parts;
            for (int i = 0; i < parts.Length && current != null; i++)
            {
                if (current is INotifyPropertyChanged notifying)
                {
                    notifying.PropertyChanged += OnSourceChanged;
                    observed.Add(notifying);
                }
                var info = BindableObject.PropertyOf(current.GetType(), parts[i]);
                current = info?.GetValue(current);
            }
            if (EffectiveMode == BindingMode.OneWayToSource || current == null && parts.Length > 0 && !PathComplete())
                return;
            updating = true;
            try { Target.SetNamedValue(TargetName, TargetProperty, current); }
            finally { updating = false; }
        }

        bool PathComplete()
        {
            object current = root;
            var parts = Parts;
            for (int i = 0; i < parts.Length - 1; i++)
            {
                current = (current == null ? null : BindableObject.PropertyOf(current.GetType(), parts[i])?.GetValue(current));
                if (current == null)
                    return false;
            }
            return true;
        }

        void OnSourceChanged(object sender, PropertyChangedEventArgs e)
        {
            if (EffectiveMode == BindingMode.OneTime || !string.IsNullOrEmpty(e.PropertyName) && Array.IndexOf(Parts, e.PropertyName) < 0)
                return;
            Update();
        }

        void OnTargetChanged(object sender, PropertyChangedEventArgs e)
        {
            if (updating || e.PropertyName != TargetName)
                return;
            var parts = Parts;
            if (parts.Length == 0)
                return;
            object current = root;
            for (int i = 0; i < parts.Length - 1 && current != null; i++)
                current = BindableObject.PropertyOf(current.GetType(), parts[i])?.GetValue(current);
            var info = (current == null ? null : BindableObject.PropertyOf(current.GetType(), parts[parts.Length - 1]));
            if (info == null || !info.CanWrite)
                return;
            info.SetValue(current, Target.GetNamedValue(TargetName, TargetProperty));
        }
    }

    public sealed class Command : ICommand
    {
        readonly Action<object> execute;
        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// Neither constructor checks execute for null, so a null fails only when Execute runs.
        /// Xamarin.Forms throws ArgumentNullException in the constructor.
        /// </summary>
        public Command(Action execute)
        {
            this.execute = o => execute();
        }

        public Command(Action<object> execute)
        {
            this.execute = execute;
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            execute(parameter);
        }

        public void ChangeCanExecute()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
