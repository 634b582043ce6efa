/*
 * WPF window whose code-behind only builds its XAML-defined components in the constructor.
 */
using System.CodeDom;
using System.Windows;
using devDept.Eyeshot;
using FendeVio.UI.Main.Services;

namespace FendeVio.UI.Main
{
    public partial class DrawingBitmapGeneratorView : Window
    {
        private readonly GlassProductDrawingService _drawingService;

        public DrawingBitmapGeneratorView()
        {
            InitializeComponent();
        }
    }
}
