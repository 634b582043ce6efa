using System.Windows.Controls;

namespace FendeVio.Controls
{
    /// <summary>
    /// The content host DoorsView is laid out in (its filter grid and list). It shows its content as it is;
    /// the view opens no drawer.
    /// </summary>
    public class DrawerHost : ContentControl
    {
    }
}
