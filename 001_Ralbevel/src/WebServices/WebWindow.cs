using System;
using System.Windows;
using System.Windows.Controls;

namespace Ralbevel.WebServices
{
    /// <summary>
    /// Shows the page of a service, upgrade or plugin notifier.
    /// </summary>
    class WebWindow : Window
    {
        public bool? ShowDialog(string url)
        {
            WebBrowser browser = new WebBrowser();
            this.Width = 800;
            this.Height = 600;
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            this.Content = browser;
            browser.Navigate(new Uri(url));
            return this.ShowDialog();
        }
    }
}
