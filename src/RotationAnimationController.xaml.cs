/*
 * Plays a short rotation effect on one monitor when its orientation changes. The constructor
 * captures the monitor's screen into an image, sizes the window and image to that monitor, and
 * animates the image's rotation angle over half a second. Orientation codes 0 to 3 pick the start
 * and end angles. A DispatcherTimer with the same half-second interval then hides the window and
 * releases the capture bitmap, graphics and streams. Creating the window is enough to start all of
 * this.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Threading;
using System.Windows.Media.Imaging;
using System.Collections.Generic;
using System.IO;

namespace Jalverel.Client_v1._0
{
    public partial class RotationAnimationController : Window
    {
        #region Variable Declaration
        private GeneralSettings settings = MainWindow.settings;
        public DispatcherTimer closeTimer;

        private static int monitor;
        private List<Screen> monitors = new List<Screen>(Screen.AllScreens);
        /// <summary>
        /// Set from the monitor's bounds and swapped when the old orientation is portrait, so its
        /// width and height can be either way round.
        /// </summary>
        private (int width, int height) currentResolution = (0, 0);

        private int oldOrientation;
        private int newOrientation;

        /// <summary>
        /// Set only for the 0 to 1 and 0 to 3 changes; when true the capture is turned 180 degrees
        /// before display.
        /// </summary>
        private bool rotateImage;
        Bitmap captureBitmap;
        BitmapImage image;
        Graphics captureGraphics;

        //memory leak garbage collection
        MemoryStream bufferPasser;
        MemoryStream ms;

        #endregion
        public RotationAnimationController(int Monitor, int OldOrientation, int NewOrientation)
        {
            InitializeComponent();

            // Monitor must be a valid index into Screen.AllScreens, since it is used here
            // directly.
            currentResolution = (System.Windows.Forms.Screen.AllScreens[Monitor].Bounds.Width, System.Windows.Forms.Screen.AllScreens[Monitor].Bounds.Height);

            //initialize variables
            monitor = Monitor;
            oldOrientation = OldOrientation;
            newOrientation = NewOrientation;

            //set close timer
            closeTimer = new DispatcherTimer();
            closeTimer.Tick += new EventHandler(closeTimer_Tick); 
            // Matches the storyboard's half-second duration, so the window hides as the animation
            // ends.
            closeTimer.Interval = new System.TimeSpan(0, 0, 0, 0, 500);

            //animation values
            int fromValue = 0;
            int toValue = 0;

            //setup animation values
            if (oldOrientation == 0 && newOrientation == 1) {
                this.rotateImage = true;
                fromValue = 0;
                toValue = 90;
            }
            else if (oldOrientation == 1 && newOrientation == 0) 
            {
                fromValue = 90;
                toValue = 0;
            }
            else if (oldOrientation == 2 && newOrientation == 3) 
            {
                fromValue = 180;
                toValue = 270;
            }
            else if (oldOrientation == 3 && newOrientation == 2) 
            {
                fromValue = 270;
                toValue = 180;
            }
            else if (oldOrientation == 1 && newOrientation == 2)
            {
                fromValue = 90;
                toValue = 180;
            }
            else if (oldOrientation == 2 && newOrientation == 1)
            {
                fromValue = 180;
                toValue = 90;
            }
            else if (oldOrientation == 0 && newOrientation == 3)
            {
                rotateImage = true;
                fromValue = 0;
                toValue = -90;
            }
            else if (oldOrientation == 3 && newOrientation == 0)
            {
                fromValue = -90;
                toValue = 0;
            }
            else {
                System.Console.WriteLine("Animation Error");
            }


            Console.WriteLine("old: " + oldOrientation.ToString());
            Console.WriteLine("new: " + newOrientation.ToString());
            // For a landscape start the bounds are used as they are for the window, image and
            // grid.
            if (oldOrientation == 0 || oldOrientation == 2)
            {
                //entering landscape mode so we original width height reference. 
                this.Height = currentResolution.height;
                this.Width = currentResolution.width;
                this.rotationImage.Height = currentResolution.height;
                this.rotationImage.Width = currentResolution.width;
                gridRotate.Height = currentResolution.height;
                gridRotate.Width = currentResolution.width;
                image = captureScreen(false, rotateImage);
            }
            else if (oldOrientation == 1 || oldOrientation == 3)
            {
                //entering portrait mode so we flip width and height value for proper display
                int swap = currentResolution.width;
                currentResolution.width = currentResolution.height;
                currentResolution.height = swap;

                this.Height = currentResolution.width;
                this.Width = currentResolution.height;
                this.rotationImage.Height = currentResolution.width;
                this.rotationImage.Width = currentResolution.height;
                gridRotate.Height = currentResolution.width;
                gridRotate.Width = currentResolution.height;
                image = captureScreen(true, rotateImage);
            }

            // After a portrait swap this compares the bounds' height, so the 1080 by 1920 example
            // gives 1920, not above 1920, and uses Fill.
            if (currentResolution.width > 1920)
            {
                rotationImage.Stretch = Stretch.None;
            }
            else 
            {
                rotationImage.Stretch = Stretch.Fill;
            }

            

            rotationImage.Source = image;

            rotationImage.RenderTransform = new RotateTransform();
            // Centering the origin makes the image turn about its middle instead of its top-left
            // corner.
            rotationImage.RenderTransformOrigin = new System.Windows.Point(0.5, 0.5);

            //animation rotation
            Storyboard rotateStoryboard = new Storyboard();
            rotateStoryboard.Duration = new Duration(TimeSpan.FromSeconds(0.5));
            DoubleAnimation rotateAnimation = new DoubleAnimation
            {
                From = fromValue,
                To = toValue,
                Duration = rotateStoryboard.Duration
            };
            Storyboard.SetTarget(rotateAnimation, rotationImage);
            // The path targets the Angle of the RotateTransform assigned just above, so that
            // transform must be in place first.
            Storyboard.SetTargetProperty(rotateAnimation, new PropertyPath("(UIElement.RenderTransform).(RotateTransform.Angle)"));

            rotateStoryboard.Children.Add(rotateAnimation);
            this.Resources.Add("rotateAnimation", rotateStoryboard);
            rotateStoryboard.Begin();

            // The timer starts together with the storyboard, so its first tick comes when the
            // rotation finishes.
            closeTimer.Start();

        }

        /// <summary>
        /// Copies the monitor's bounds into a bitmap, optionally turns it 180 degrees, encodes it
        /// as PNG in memory and wraps the bytes in a second stream as the BitmapImage source. With
        /// isPortrait the swapped resolution is swapped back, so the bitmap always matches the
        /// bounds.
        /// </summary>
        private BitmapImage captureScreen(bool isPortrait, bool rotateImage)
        {

            if (!isPortrait)
            {
                captureBitmap = new Bitmap(currentResolution.width, currentResolution.height);
            }
            else
            {
                captureBitmap = new Bitmap(currentResolution.height, currentResolution.width);
            }

            System.Drawing.Rectangle captureRectangle = new System.Drawing.Rectangle();

            // With an index out of range the rectangle stays empty with size zero, so the copy
            // below takes nothing and the bitmap stays blank.
            if (monitor < System.Windows.Forms.Screen.AllScreens.Length)
            {
                captureRectangle = System.Windows.Forms.Screen.AllScreens[monitor].Bounds;
            }
            else
            {
                Console.WriteLine("Error capturing screen");
            }
            captureGraphics = Graphics.FromImage(captureBitmap);
            captureGraphics.CopyFromScreen(captureRectangle.Left, captureRectangle.Top, 0, 0, captureRectangle.Size);
            if (rotateImage)
            {
                captureBitmap.RotateFlip(System.Drawing.RotateFlipType.Rotate180FlipNone);
            }
            ms = new System.IO.MemoryStream();
            captureBitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
            byte[] buffer = ms.GetBuffer();
            // Both streams and the bitmap are kept in fields so disposeClass can release them
            // after display.
            bufferPasser = new MemoryStream(buffer);

            var bi = new BitmapImage();
            bi.BeginInit();

            bi.StreamSource = bufferPasser;
            bi.EndInit();
            return bi;
        }

        private void disposeClass() {
            //dispose variables in class

            captureBitmap?.Dispose();
            captureGraphics?.Dispose();
            bufferPasser?.Dispose();
            ms?.Dispose();

            Console.WriteLine("Animation Window Disposed");
        }

        /// <summary>
        /// Stopping the timer makes this run once; the window is hidden, not closed, and its
        /// capture resources are released before a forced collection.
        /// </summary>
        private void closeTimer_Tick(object sender, EventArgs e)
        {
            this.Hide();
            closeTimer.Stop();
            disposeClass();
            GC.Collect();
        }
    }
}
