using System.Windows;
using Velopack;
using FendeVio.UI.Common.Utils;

namespace FendeVio.App;

public static class Program
{
    [STAThread]
    public static void Main(string[] args)
    {
        // Velopack must run ASAP at startup, before WPF initialization
        VelopackApp.Build().Run();

        SoftwareRenderingMode.Apply();
        var app = new App();
        app.InitializeComponent();
        app.Run();
    }
}
