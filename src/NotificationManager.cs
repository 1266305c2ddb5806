/*
 * Shows a Windows toast with a title and body as soon as it is constructed, unless the shared
 * settings have notifications off, in which case it only writes a console line.
 */
using Microsoft.Toolkit.Uwp.Notifications;
namespace Jalverel.Client_v1._0
{
    public class NotificationManager
    {
        #region Variable Declaration
        string title;
        string notification;
        #endregion
        public NotificationManager(string Title, string Notification) 
        {
            title = Title;
            notification = Notification;
            // Reads MainWindow.settings at construction, so that object must exist before any
            // notification is created.
            if (MainWindow.settings.getNotifications()) 
            {
                displayNotification(title, notification);
            }
            else 
            {
                System.Console.WriteLine("Notifications Disabled");
            }
        }

        private void displayNotification(string title, string description) 
        {
            new ToastContentBuilder()
            .AddText(title)
            .AddText(description).Show();
        }
    }
}
