using System.Collections.Generic;

namespace FendeVio.Core.Extensions;

/// <summary>Catalog of extension contracts: which are declared and which instances exist.</summary>
public interface IExtensionContractCatalog
{
    /// <summary>Every declaration of the named contract across the loaded extensions.</summary>
    IReadOnlyList<DeclaredContract> GetDeclared(string contractTypeName);

    /// <summary>Every instance constructed for this contract type.</summary>
    IReadOnlyList<T> GetInstances<T>() where T : class;
}
