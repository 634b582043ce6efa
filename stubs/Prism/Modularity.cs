// Stand-in for Prism.Core (Prism.Modularity): only the members this tree calls. A working catalog and
using System.Collections.ObjectModel;
// manager: a module is made through the container, registers its types, then is initialised; its type
// is looked up by name, or loaded from the assembly its Ref ("file://...") names.
using System.Reflection;
using Prism.Ioc;

namespace Prism.Modularity
{
    public interface IModule
    {
        void RegisterTypes(IContainerRegistry containerRegistry);
        void OnInitialized(IContainerProvider containerProvider);
    }

    public enum InitializationMode
    {
        WhenAvailable,
        OnDemand
    }

    public enum ModuleState
    {
        NotStarted,
        LoadingTypes,
        ReadyForInitialization,
        Initializing,
        Initialized
    }

    public interface IModuleInfo
    {
        Collection<string> DependsOn { get; set; }
        InitializationMode InitializationMode { get; set; }
        string ModuleName { get; set; }
        string ModuleType { get; set; }
        string Ref { get; set; }
        ModuleState State { get; set; }
    }

    public class ModuleInfo : IModuleInfo
    {
        public ModuleInfo() { }

        public ModuleInfo(string name, string type, params string[] dependsOn)
        {
            ModuleName = name;
            ModuleType = type;
            foreach (var d in dependsOn ?? Array.Empty<string>()) DependsOn.Add(d);
        }

        public ModuleInfo(Type moduleType) : this(moduleType.Name, moduleType.AssemblyQualifiedName) { }

        public Collection<string> DependsOn { get; set; } = new();
        public InitializationMode InitializationMode { get; set; }
        public string ModuleName { get; set; }
        public string ModuleType { get; set; }
        public string Ref { get; set; }
        public ModuleState State { get; set; }
    }

    public interface IModuleCatalog
    {
        IEnumerable<IModuleInfo> Modules { get; }
        IModuleCatalog AddModule(IModuleInfo moduleInfo);
        void Initialize();
    }

    public class ModuleCatalog : IModuleCatalog
    {
        private readonly List<IModuleInfo> _modules = new();

        public ModuleCatalog() { }
        public ModuleCatalog(IEnumerable<IModuleInfo> modules) => _modules.AddRange(modules);

        public IEnumerable<IModuleInfo> Modules => _modules.ToArray();

        public virtual IModuleCatalog AddModule(IModuleInfo moduleInfo)
        {
            // This stub throws InvalidOperationException as soon as a second module with the same
            // name is added; Prism's catalog accepts it here and throws a DuplicateModuleException
            // when the catalog is initialised.
            if (_modules.Any(m => m.ModuleName == moduleInfo.ModuleName))
                throw new InvalidOperationException($"A module with the name {moduleInfo.ModuleName} is already in the catalog.");
            _modules.Add(moduleInfo);
            return this;
        }

        /// <summary>
        /// This stub's Initialize does nothing, so it checks no dependencies; Prism's catalog
        /// validates here, throwing for duplicate names, dependencies that are not in the catalog,
        /// and cyclic dependencies.
        /// </summary>
        public virtual void Initialize() { }

        public ModuleCatalog AddModule(Type moduleType, InitializationMode mode = InitializationMode.WhenAvailable)
        {
            AddModule(new ModuleInfo(moduleType) { InitializationMode = mode });
            return this;
        }
    }

    public static class ModuleCatalogExtensions
    {
        public static IModuleCatalog AddModule<T>(this IModuleCatalog catalog, InitializationMode mode = InitializationMode.WhenAvailable) where T : IModule
            => catalog.AddModule(new ModuleInfo(typeof(T)) { InitializationMode = mode });
    }

    public class LoadModuleCompletedEventArgs : EventArgs
    {
        public LoadModuleCompletedEventArgs(IModuleInfo moduleInfo, Exception error)
        {
            ModuleInfo = moduleInfo;
            Error = error;
        }
        public IModuleInfo ModuleInfo { get; }
        public Exception Error { get; }
        public bool IsErrorHandled { get; set; }
    }

    public class ModuleNotFoundException : Exception
    {
        public ModuleNotFoundException(string moduleName, string message) : base(message) => ModuleName = moduleName;
        public string ModuleName { get; }
    }

    public interface IModuleManager
    {
        IEnumerable<IModuleInfo> Modules { get; }
        void Run();
        void LoadModule(string moduleName);
        event EventHandler<LoadModuleCompletedEventArgs> LoadModuleCompleted;
    }

    public class ModuleManager : IModuleManager
    {
        private readonly IModuleCatalog _catalog;
        private readonly IContainerExtension _container;

        public ModuleManager(IModuleCatalog moduleCatalog, IContainerExtension container)
        {
            _catalog = moduleCatalog;
            _container = container;
        }

        public IEnumerable<IModuleInfo> Modules => _catalog.Modules;

        public event EventHandler<LoadModuleCompletedEventArgs> LoadModuleCompleted;

        public void Run()
        {
            _catalog.Initialize();
            foreach (var module in _catalog.Modules.Where(m => m.InitializationMode == InitializationMode.WhenAvailable).ToList())
                Load(module);
        }

        public void LoadModule(string moduleName)
        {
            var module = _catalog.Modules.FirstOrDefault(m => m.ModuleName == moduleName)
                ?? throw new ModuleNotFoundException(moduleName, $"Module {moduleName} was not found in the catalog.");
            Load(module);
        }

        private void Load(IModuleInfo moduleInfo)
        {
            if (moduleInfo.State == ModuleState.Initialized) return;
            foreach (var dependency in moduleInfo.DependsOn ?? new Collection<string>())
                LoadModule(dependency);
            Exception error = null;
            try
            {
                moduleInfo.State = ModuleState.LoadingTypes;
                var type = Type.GetType(moduleInfo.ModuleType);
                if (type == null && !string.IsNullOrEmpty(moduleInfo.Ref))
                {
                    var path = moduleInfo.Ref.StartsWith("file://", StringComparison.OrdinalIgnoreCase)
                        ? moduleInfo.Ref.Substring("file://".Length)
                        : moduleInfo.Ref;
                    var assembly = Assembly.LoadFrom(path);
                    var typeName = moduleInfo.ModuleType.Split(',')[0].Trim();
                    type = assembly.GetType(typeName, true);
                }
                if (type == null) throw new ModuleNotFoundException(moduleInfo.ModuleName, $"Type {moduleInfo.ModuleType} of module {moduleInfo.ModuleName} was not found.");
                moduleInfo.State = ModuleState.Initializing;
                var module = (IModule)_container.Resolve(type);
                module.RegisterTypes(_container);
                module.OnInitialized(_container);
                moduleInfo.State = ModuleState.Initialized;
            }
            catch (Exception e)
            {
                error = e;
            }
            var args = new LoadModuleCompletedEventArgs(moduleInfo, error);
            LoadModuleCompleted?.Invoke(this, args);
            if (error != null && !args.IsErrorHandled) throw error;
        }
    }
}
