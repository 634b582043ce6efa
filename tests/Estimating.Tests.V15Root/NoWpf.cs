using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;

namespace Estimating.Tests.V15Root
{
    /// <summary>
    /// Mono has no WPF. The code under test names WPF types (views, dialogs, the resource load at the end
    /// of the root's start), so they must resolve, but no WPF may run: the WPF assemblies are loaded from
    /// Microsoft's net48 reference assemblies (nowpf/), whose methods have no bodies. Mono refuses an
    /// assembly marked as a reference assembly, so the mark is renamed to another attribute in the copy
    /// loaded. Any WPF member actually called throws InvalidProgramException ("method body is empty").
    /// </summary>
    internal static class NoWpf
    {
        private static readonly Dictionary<string, Assembly> Loaded = new Dictionary<string, Assembly>(StringComparer.OrdinalIgnoreCase);

        public static void Install()
        {
            var folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "nowpf");
            AppDomain.CurrentDomain.AssemblyResolve += (sender, args) =>
            {
                var name = new AssemblyName(args.Name).Name;
                lock (Loaded)
                {
                    Assembly assembly;
                    if (Loaded.TryGetValue(name, out assembly))
                        return assembly;
                    var path = Path.Combine(folder, name + ".dll");
                    if (!File.Exists(path))
                        return null;
                    assembly = Assembly.Load(Unmark(File.ReadAllBytes(path)));
                    Loaded[name] = assembly;
                    return assembly;
                }
            };
        }

        /// <summary>ReferenceAssemblyAttribute becomes CompilerGeneratedAttribute (same length, same namespace).</summary>
        private static byte[] Unmark(byte[] image)
        {
            var from = Encoding.ASCII.GetBytes("ReferenceAssemblyAttribute\0");
            var to = Encoding.ASCII.GetBytes("CompilerGeneratedAttribute\0");
            for (var i = 0; i <= image.Length - from.Length; i++)
            {
                var match = true;
                for (var j = 0; j < from.Length && match; j++)
                    match = image[i + j] == from[j];
                if (match)
                    Array.Copy(to, 0, image, i, to.Length);
            }
            return image;
        }
    }
}
