// Stand-in for Windows' notification centre (Windows App SDK's AppNotifications), which the Uno build lacks:
// Show writes the notification's text to standard output, one line each ("Notification: ...").
using System;
using System.Collections.Generic;

namespace Microsoft.Windows.AppNotifications
{
    public class AppNotification
    {
        internal AppNotification(string text) { Text = text; }

        public string Text { get; }
    }

    public class AppNotificationManager
    {
        public static AppNotificationManager Default { get; } = new();

        public void Show(AppNotification notification) => Console.WriteLine("Notification: " + notification.Text);
    }
}

namespace Microsoft.Windows.AppNotifications.Builder
{
    public class AppNotificationBuilder
    {
        private readonly List<string> texts = new();

        public AppNotificationBuilder AddText(string text)
        {
            texts.Add(text);
            return this;
        }

        public AppNotification BuildNotification() => new(string.Join(" ", texts));
    }
}
