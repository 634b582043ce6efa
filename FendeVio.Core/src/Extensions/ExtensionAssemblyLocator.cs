/*
 * Finds the assembly that holds an extension's types. The reference recorded at load time wins.
 * Otherwise the manifest's file name, minus its extension, is matched against the simple names of
 * assemblies already in the app domain. Nothing is loaded here, and the result is null when
 * neither source applies.
 */
using System.Reflection;

namespace FendeVio.Core.Extensions;

/// <summary>
/// Resolves the loaded assembly for an extension: <see cref="ExtensionInfo.LoadedAssembly"/>
/// when set, otherwise a non-dynamic loaded assembly whose simple name matches the
/// manifest's assembly file name. Type identity matters for <c>as</c> casts, so
/// callers must resolve types from the returned assembly.
/// </summary>
public static class ExtensionAssemblyLocator
{
    public static Assembly? Find(ExtensionInfo extensionInfo)
    {
        if (extensionInfo.LoadedAssembly != null)
        {
            return extensionInfo.LoadedAssembly;
        }

        var assemblyFileName = extensionInfo.Manifest.AssemblyFileName;
        if (string.IsNullOrWhiteSpace(assemblyFileName))
        {
            return null;
        }

        // The match is case-insensitive and skips dynamic assemblies; when two loaded assemblies
        // share a simple name, the first in domain order wins.
        var simpleName = Path.GetFileNameWithoutExtension(assemblyFileName);
        return AppDomain.CurrentDomain.GetAssemblies()
            .FirstOrDefault(assembly => !assembly.IsDynamic
                && string.Equals(assembly.GetName().Name, simpleName, StringComparison.OrdinalIgnoreCase));
    }
}
