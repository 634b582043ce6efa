/*
 * Holds one metadata error as a code, severity and data array, all get-only; Distinction is set
 * only by the second constructor and is otherwise null.
 */
using FendeVio.Models;

namespace FendeVio.Core.Metadata
{
  public class MetadataError
  {
    public MetadataError(string code, ErrorSeverity severity, object[] data)
    {
      Code = code;
      Severity = severity;
      Data = data;
    }
    /// <summary>
    /// Chains to the three-argument constructor first, then adds the distinction.
    /// </summary>
    public MetadataError(string code, ErrorSeverity severity, string distinction, object[] data) : this(code, severity, data)
    {
      Distinction = distinction;
    }
    public string Code { get; }
    public ErrorSeverity Severity { get; }
    public object[] Data { get; }
    public string Distinction { get; }
  };
}
