using System;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.Loader;

namespace Estimating.Tests.V15Data
{
    /// <summary>
    /// The data services are net48 and some of their methods hold a WPF MessageBox (asking the user
    /// before going on). Those methods cannot even be compiled here, where WPF does not exist. Tests
    /// that run such a method call <see cref="Install"/> first: PresentationFramework then resolves to
    /// an assembly whose MessageBox refuses to show (throws), so a test passes only if the code never
    /// needed to ask. It also holds the FrameworkElement and Window types that generic constraints name.
    /// </summary>
    internal static class NoWpfOnThisMachine
    {
        static Assembly presentationFramework;

        public static void Install()
        {
            lock (typeof(NoWpfOnThisMachine))
            {
                if (presentationFramework != null) return;
                presentationFramework = Build();
                AssemblyLoadContext.Default.Resolving += (context, name) =>
                    name.Name == "PresentationFramework" ? presentationFramework : null;
            }
        }

        static Assembly Build()
        {
            var assembly = new PersistedAssemblyBuilder(
                new AssemblyName("PresentationFramework") { Version = new Version(4, 0, 0, 0) }, typeof(object).Assembly);
            var module = assembly.DefineDynamicModule("PresentationFramework");

            var button = module.DefineEnum("System.Windows.MessageBoxButton", TypeAttributes.Public, typeof(int));
            button.DefineLiteral("OK", 0);
            button.DefineLiteral("OKCancel", 1);
            button.DefineLiteral("YesNoCancel", 3);
            button.DefineLiteral("YesNo", 4);
            var buttonType = button.CreateType();

            var result = module.DefineEnum("System.Windows.MessageBoxResult", TypeAttributes.Public, typeof(int));
            result.DefineLiteral("None", 0);
            result.DefineLiteral("OK", 1);
            result.DefineLiteral("Cancel", 2);
            result.DefineLiteral("Yes", 6);
            result.DefineLiteral("No", 7);
            var resultType = result.CreateType();

            var messageBox = module.DefineType("System.Windows.MessageBox", TypeAttributes.Public | TypeAttributes.Abstract | TypeAttributes.Sealed);
            foreach (var parameters in new[] { new[] { typeof(string) }, new[] { typeof(string), typeof(string) }, new[] { typeof(string), typeof(string), buttonType } })
            {
                var show = messageBox.DefineMethod("Show", MethodAttributes.Public | MethodAttributes.Static, resultType, parameters);
                var il = show.GetILGenerator();
                il.Emit(OpCodes.Ldarg_0);
                il.Emit(OpCodes.Newobj, typeof(NotSupportedException).GetConstructor(new[] { typeof(string) }));
                il.Emit(OpCodes.Throw);
            }
            messageBox.CreateType();

            // The types the dialog framework's generic constraints name (IFormNavigationService), so view
            // models that take it can be loaded; nothing here creates one.
            var frameworkElement = module.DefineType("System.Windows.FrameworkElement", TypeAttributes.Public);
            frameworkElement.CreateType();
            module.DefineType("System.Windows.Window", TypeAttributes.Public, frameworkElement).CreateType();

            var image = new System.IO.MemoryStream();
            assembly.Save(image);
            image.Position = 0;
            return AssemblyLoadContext.Default.LoadFromStream(image);
        }
    }
}
