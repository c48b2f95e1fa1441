/*
 * Shows the product title in a notice window with a close button.
 */
using System.Windows;
using Ralbevel.ApplicationUtils;

namespace Ralbevel.ApplicationAssembly
{
    /// <summary>
    /// Tells that new profiles are available.
    /// </summary>
    public partial class EMProfilesDialog : Window
    {
        public EMProfilesDialog(Window owner, int demodays, int trialdays)
        {
            this.InitializeComponent();
            this.Owner = owner;
            // The title comes from the entry assembly's AssemblyTitle attribute.
            this.txtHeaderProduct.Text = AppHelper.Instance.ProductTitle;
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
