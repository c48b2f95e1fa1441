using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Interop;
using Ralbevel.ApplicationUtils;

namespace Ralbevel.ApplicationAssembly
{
    /// <summary>
    /// Tells that a newer version of the video sites is available and opens its update URL on
    /// request.
    /// </summary>
    public partial class EMVideoSitesDialog : Window
    {
        private WindowInteropHelper helper;

        public EMVideoSitesDialog(IntPtr owner, int demodays, int trialdays)
            : this((Window)null, demodays, trialdays)
        {
            this.helper = new WindowInteropHelper(this);
            this.helper.Owner = owner;
        }

        public EMVideoSitesDialog(Window owner, int demodays, int trialdays)
        {
            this.InitializeComponent();
            this.Owner = owner;
            this.txtHeaderProduct.Text = AppHelper.Instance.ProductTitle;
        }

        private void btnUpdateVideoSites_Click(object sender, RoutedEventArgs e)
        {
            // The check reads the update URL from the server's list again.
            VideoSitesVersion videoSitesVersion = new VideoSitesVersion();
            videoSitesVersion.VersionCheck();
            if (videoSitesVersion.sUpdateUrl.IsValidUrl())
            {
                Process.Start(videoSitesVersion.sUpdateUrl);
            }
            this.Close();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
