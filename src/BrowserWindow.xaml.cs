using System;
using System.Windows;
using System.Windows.Navigation;

namespace Talrerex
{
    /// <summary>
    /// Shows a site's sign-in pages. It closes with DialogResult true once a navigation ends on the
    /// photo-share service's page for that site, at an address other than URL.
    /// </summary>
    public partial class BrowserWindow : Window
    {
        /// <summary>
        /// 1 = Facebook, 2 = Twitter, 3 = Flickr, as MainWindow.PostWebsite.
        /// </summary>
        public int Website;
        public string URL;

        public BrowserWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.wbBrowser.Navigate(this.URL);
        }

        private void wbBrowser_LoadCompleted(object sender, NavigationEventArgs e)
        {
            this.lblConnecting.Visibility = Visibility.Collapsed;

            string[] ServicePages = { "http://photoshare.example/fb.aspx", "http://photoshare.example/Twitter.aspx", "http://photoshare.example/Flickr.aspx" };
            if (e.Uri != null && e.Uri.ToString() != this.URL
                && string.Equals(e.Uri.GetLeftPart(UriPartial.Path), ServicePages[this.Website - 1], StringComparison.OrdinalIgnoreCase))
                this.DialogResult = true;
        }
    }
}
