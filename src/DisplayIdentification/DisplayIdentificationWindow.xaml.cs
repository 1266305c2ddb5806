using System.Windows;
using System.Windows.Forms;
using System.Windows.Media;

namespace Jalverel.Client_v1._0.DisplayIdentification
{
    /// <summary>
    /// Shows a display's name in large type in the top-left corner of that display.
    /// </summary>
    public partial class DisplayIdentificationWindow : Window
    {
        public DisplayIdentificationWindow(string name, Screen screen)
        {
            InitializeComponent();
            lblDisplayName.Text = name;

            // Screen bounds are in device pixels, and dividing by the main window's scale turns
            // them into WPF units.
            double scale = VisualTreeHelper.GetDpi(System.Windows.Application.Current.MainWindow).DpiScaleX;
            Left = screen.Bounds.Left / scale;
            Top = screen.Bounds.Top / scale;
        }
    }
}
