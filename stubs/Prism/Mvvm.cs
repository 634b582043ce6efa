// Stand-in for Prism.Core (Prism.Mvvm): only the members this tree calls.
using System.ComponentModel;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Prism.Mvvm
{
    /// <summary>Base of objects that notify property changes.</summary>
    public abstract class BindableBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value)) return false;
            storage = value;
            RaisePropertyChanged(propertyName);
            return true;
        }

        protected virtual bool SetProperty<T>(ref T storage, T value, Action onChanged, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value)) return false;
            storage = value;
            onChanged?.Invoke();
            RaisePropertyChanged(propertyName);
            return true;
        }

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
            => OnPropertyChanged(new PropertyChangedEventArgs(propertyName));

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs args)
            => PropertyChanged?.Invoke(this, args);
    }

    /// <summary>Finds the view model of a view by naming convention, or by what was registered.</summary>
    public static class ViewModelLocationProvider
    {
        private static readonly Dictionary<string, Type> _typeFactories = new();
        private static readonly Dictionary<string, Func<object>> _factories = new();
        private static Func<Type, Type> _defaultViewTypeToViewModelTypeResolver = DefaultResolver;
        private static Func<object, Type, object> _defaultViewModelFactoryWithViewParameter;
        private static Func<Type, object> _defaultViewModelFactory = Activator.CreateInstance;

        public static void SetDefaultViewTypeToViewModelTypeResolver(Func<Type, Type> viewTypeToViewModelTypeResolver)
            => _defaultViewTypeToViewModelTypeResolver = viewTypeToViewModelTypeResolver;

        public static void SetDefaultViewModelFactory(Func<Type, object> viewModelFactory)
            => _defaultViewModelFactory = viewModelFactory;

        public static void SetDefaultViewModelFactory(Func<object, Type, object> viewModelFactory)
            => _defaultViewModelFactoryWithViewParameter = viewModelFactory;

        public static void Register<T, VM>() => _typeFactories[typeof(T).ToString()] = typeof(VM);
        public static void Register(string viewTypeName, Type viewModelType) => _typeFactories[viewTypeName] = viewModelType;
        public static void Register<T>(Func<object> factory) => _factories[typeof(T).ToString()] = factory;
        public static void Register(string viewTypeName, Func<object> factory) => _factories[viewTypeName] = factory;

        /// <summary>Creates the view model of <paramref name="view"/> and hands it to <paramref name="setDataContextCallback"/>.</summary>
        public static void AutoWireViewModelChanged(object view, Action<object, object> setDataContextCallback)
        {
            var viewType = view.GetType();
            if (_factories.TryGetValue(viewType.ToString(), out var factory))
            {
                setDataContextCallback(view, factory());
                return;
            }
            if (!_typeFactories.TryGetValue(viewType.ToString(), out var viewModelType))
                viewModelType = _defaultViewTypeToViewModelTypeResolver(viewType);
            if (viewModelType == null) return;
            var viewModel = _defaultViewModelFactoryWithViewParameter != null
                ? _defaultViewModelFactoryWithViewParameter(view, viewModelType)
                : _defaultViewModelFactory(viewModelType);
            setDataContextCallback(view, viewModel);
        }

        // "A.Views.FooView" -> "A.ViewModels.FooViewModel", in the view's assembly.
        private static Type DefaultResolver(Type viewType)
        {
            var viewName = viewType.FullName.Replace(".Views.", ".ViewModels.");
            var suffix = viewName.EndsWith("View") ? "Model" : "ViewModel";
            var assemblyName = viewType.GetTypeInfo().Assembly.FullName;
            return Type.GetType($"{viewName}{suffix}, {assemblyName}");
        }
    }
}
