using System.Runtime.InteropServices;

namespace FendeVio.Controls.FramingSystems
{
    /// <summary>
    /// The COM default interface of FramingSystemConfiguratorViewModel (ClassInterfaceType.None gives the
    /// class none of its own): what a COM client reads back after the configurator closes.
    /// </summary>
    [ComVisible(true)]
    [Guid("5C0A3E51-7D2B-4F0E-9B7A-2E61C8D4F190")]
    public interface IFramingSystemConfiguratorViewModel
    {
        FramingSystemConfiguratorResult Result { get; }
    }
}
