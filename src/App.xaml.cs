using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using static System.Windows.Forms.Screen;
using System.Windows.Forms;
using Screen = System.Windows.Forms.Screen;
using Application = System.Windows.Application;

namespace Jalverel.Client_v1._0
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        static List<Screen> screen = new List<Screen>(AllScreens);

        static int monitor = 0;
        public static void launchAnimation(int oldOrientation, int newOrientation, string displayName)
        {
            // The screen whose DeviceName is displayName, such as \\.\DISPLAY2. A name that no
            // screen has gives -1, which the range check below rejects.
            monitor = screen.FindIndex(s => s.DeviceName == displayName);

            // Device pixels over WPF units gives the primary screen's scale. For example, 1920 px
            // / 1280 = 1.5 at 150%.
            double widthScale = Screen.PrimaryScreen.WorkingArea.Width / SystemParameters.PrimaryScreenWidth;
            double heightScale = Screen.PrimaryScreen.WorkingArea.Height / SystemParameters.PrimaryScreenHeight;

            // Taking the larger ratio keeps a side shortened by the taskbar from lowering the
            // scale.
            double scale = Math.Max(widthScale, heightScale);

            Console.WriteLine(scale.ToString() + " ratio-----------");

            if (monitor >= 0 && monitor < screen.Count)
            {
                // The window indexes the screens as it is made, so it is made only for a screen
                // that exists.
                RotationAnimationController animationWindow = new RotationAnimationController(monitor, oldOrientation, newOrientation);
                for (int i = 0; i < screen.Count; i++)
                {
                    if (screen[i].Primary)
                    {
                        Current.MainWindow = animationWindow;
                    }
                }

                // Screen bounds are in device pixels, and dividing by the scale turns them into
                // WPF units.
                animationWindow.Left = screen[monitor].WorkingArea.Left / scale;
                animationWindow.Top = screen[monitor].WorkingArea.Top / scale;
                animationWindow.Width = screen[monitor].WorkingArea.Width / scale;
                animationWindow.Height = screen[monitor].WorkingArea.Height / scale;
                animationWindow.Show();
                animationWindow.WindowState = WindowState.Maximized;
            }
            else
            {
                Console.WriteLine("Error creating animation window");
            }


            // The animation window is the main window, so closing it ends the app.
            Application.Current.ShutdownMode = ShutdownMode.OnMainWindowClose;

        }
    }
}
