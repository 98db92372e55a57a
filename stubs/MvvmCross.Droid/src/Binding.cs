// Stand-in for MvvmCross binding (MvvmCross.Binding.BindingContext / .Bindings): a binding context holding the data
// context, delayed binds, and fluent binding sets whose bindings copy a source path one way onto a target property
// (again on each PropertyChanged of the source, unless OneTime), or hook a target event to a bound command.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reflection;
using System.Windows.Input;
using MvvmCross.Binding.Bindings;

namespace MvvmCross.Binding.Bindings
{
    public interface IMvxBinding : IDisposable { }
}

namespace MvvmCross.Binding.BindingContext
{
    public interface IMvxBindingContext
    {
        object DataContext { get; set; }
        event EventHandler DataContextChanged;
        void DelayBind(Action action);
    }

    public interface IMvxBindingContextOwner
    {
        IMvxBindingContext BindingContext { get; set; }
    }

    public class MvxBindingContext : IMvxBindingContext
    {
        readonly List<Action> _delayedActions = new List<Action>();
        readonly List<MvxPropertyBinding> _bindings = new List<MvxPropertyBinding>();
        object _dataContext;

        public MvxBindingContext(object dataContext = null) => _dataContext = dataContext;

        public event EventHandler DataContextChanged;

        public object DataContext
        {
            get => _dataContext;
            set
            {
                _dataContext = value;
                foreach (var binding in _bindings.ToArray()) binding.SetDataContext(value);
                var delayed = _delayedActions.ToArray();
                _delayedActions.Clear();
                foreach (var action in delayed) action();
                DataContextChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        // Runs when the data context is next set, as list items get theirs after their holder is made.
        public void DelayBind(Action action) => _delayedActions.Add(action);

        internal void Register(MvxPropertyBinding binding) => _bindings.Add(binding);
    }

    public class MvxFluentBindingDescriptionSet<TOwningTarget, TSource> where TOwningTarget : class, IMvxBindingContextOwner
    {
        readonly IMvxBindingContextOwner _owner;
        readonly List<IMvxBindingDescription> _descriptions = new List<IMvxBindingDescription>();

        public MvxFluentBindingDescriptionSet(IMvxBindingContextOwner bindingContextOwner) => _owner = bindingContextOwner;

        public MvxFluentBindingDescription<TChildTarget, TSource> Bind<TChildTarget>(TChildTarget childTarget) where TChildTarget : class
        {
            var description = new MvxFluentBindingDescription<TChildTarget, TSource>(childTarget);
            _descriptions.Add(description);
            return description;
        }

        public void Apply()
        {
            var context = _owner.BindingContext;
            foreach (var description in _descriptions)
            {
                var binding = description.CreateBinding();
                if (binding == null) continue;
                (context as MvxBindingContext)?.Register(binding);
                binding.SetDataContext(context?.DataContext);
            }
        }
    }

    interface IMvxBindingDescription { MvxPropertyBinding CreateBinding(); }

    public class MvxFluentBindingDescription<TTarget, TSource> : IMvxBindingDescription where TTarget : class
    {
        readonly TTarget _target;
        Expression<Func<TTarget, object>> _targetPath;
        Expression<Func<TSource, object>> _sourcePath;
        bool _oneTime;

        internal MvxFluentBindingDescription(TTarget target) => _target = target;

        public MvxFluentBindingDescription<TTarget, TSource> For(Expression<Func<TTarget, object>> targetPropertyPath) { _targetPath = targetPropertyPath; return this; }
        public MvxFluentBindingDescription<TTarget, TSource> To(Expression<Func<TSource, object>> sourcePropertyPath) { _sourcePath = sourcePropertyPath; return this; }
        public MvxFluentBindingDescription<TTarget, TSource> OneTime() { _oneTime = true; return this; }

        MvxPropertyBinding IMvxBindingDescription.CreateBinding()
        {
            if (_target == null || _targetPath == null || _sourcePath == null) return null;
            var body = Unwrap(_targetPath.Body);
            // A member names the target property; a call such as v.BindClick() returns the target event's name.
            var member = (body as MemberExpression)?.Member;
            var name = member?.Name ?? _targetPath.Compile()(_target) as string;
            var source = _sourcePath.Compile();
            return new MvxPropertyBinding(_target, member as PropertyInfo, name, dc => dc is TSource s ? source(s) : null, RootName(_sourcePath), _oneTime);
        }

        static Expression Unwrap(Expression e) => e is UnaryExpression u && u.NodeType == ExpressionType.Convert ? Unwrap(u.Operand) : e;

        // The source member read straight off the data context: its PropertyChanged refreshes the binding.
        static string RootName(LambdaExpression path)
        {
            var e = Unwrap(path.Body);
            string name = null;
            while (e is MemberExpression m) { name = m.Member.Name; e = Unwrap(m.Expression); }
            return e == path.Parameters[0] ? name : null;
        }
    }

    sealed class MvxPropertyBinding : IMvxBinding
    {
        readonly object _target;
        readonly PropertyInfo _property;
        readonly string _targetName;
        readonly Func<object, object> _source;
        readonly string _sourceRoot;
        readonly bool _oneTime;
        object _dataContext;
        INotifyPropertyChanged _watched;
        EventInfo _event;
        EventHandler _handler;
        ICommand _command;

        internal MvxPropertyBinding(object target, PropertyInfo property, string targetName, Func<object, object> source, string sourceRoot, bool oneTime)
        {
            _target = target; _property = property; _targetName = targetName; _source = source; _sourceRoot = sourceRoot; _oneTime = oneTime;
        }

        internal void SetDataContext(object dataContext)
        {
            Unwatch();
            _dataContext = dataContext;
            if (dataContext == null) return;
            if (!_oneTime && dataContext is INotifyPropertyChanged npc) { _watched = npc; npc.PropertyChanged += OnSourceChanged; }
            Update();
        }

        void OnSourceChanged(object sender, PropertyChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == _sourceRoot) Update();
        }

        void Update()
        {
            object value;
            try { value = _source(_dataContext); }
            catch (NullReferenceException) { return; }

            var property = _property ?? _target.GetType().GetProperty(_targetName ?? string.Empty);
            if (property != null)
            {
                if (property.CanWrite && (value == null || property.PropertyType.IsInstanceOfType(value))) property.SetValue(_target, value);
                return;
            }
            _command = value as ICommand;
            if (_handler != null || (_event = _target.GetType().GetEvent(_targetName ?? string.Empty)) == null) return;
            _handler = (s, e) => { if (_command?.CanExecute(null) == true) _command.Execute(null); };
            _event.AddEventHandler(_target, _handler);
        }

        void Unwatch()
        {
            if (_watched != null) _watched.PropertyChanged -= OnSourceChanged;
            _watched = null;
        }

        public void Dispose()
        {
            Unwatch();
            if (_handler != null) _event.RemoveEventHandler(_target, _handler);
            _handler = null;
        }
    }

    public static class MvxBindingContextOwnerExtensions
    {
        public static MvxFluentBindingDescriptionSet<TTarget, TSource> CreateBindingSet<TTarget, TSource>(this TTarget target)
            where TTarget : class, IMvxBindingContextOwner => new MvxFluentBindingDescriptionSet<TTarget, TSource>(target);

        public static void DelayBind(this IMvxBindingContextOwner owner, Action action) => owner.BindingContext.DelayBind(action);
    }
}
