namespace FendeVio.Core.Util
{
    public static class AssemblyExtensions
    {
    }
}
