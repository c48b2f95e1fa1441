/*
 * Builds a message window whose text, system icon and visible buttons come from the arguments, and
 * whose button handlers close it with true or false. A native owner handle is set through a
 * WindowInteropHelper after the WPF constructor has run with no owner. CloseWith lets the same
 * window serve both modal and modeless use.
 */
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using static Ralbevel.ApplicationAssembly.SyreFenAssembly;

namespace Ralbevel.ApplicationAssembly
{
    /// <summary>
    /// Shows a message with its image and the buttons the flags ask for. Yes, OK and Apply give
    /// the DialogResult true, No and Cancel false.
    /// </summary>
    public partial class EMMessageDialog : Window
    {
        private WindowInteropHelper helper;

        /// <summary>
        /// Chains to the Window constructor with a null owner, then sets the native owner, so the
        /// dialog can belong to a window that is not WPF.
        /// </summary>
        public EMMessageDialog(IntPtr owner, string message, EMMessageDialogButtons buttons, EMMessageBoxImage image)
            : this((Window)null, message, buttons, image)
        {
            this.helper = new WindowInteropHelper(this);
            this.helper.Owner = owner;
        }

        public EMMessageDialog(Window owner, string message, EMMessageDialogButtons buttons, EMMessageBoxImage image)
        {
            this.InitializeComponent();
            this.Owner = owner;

            this.txtMessage.Text = message;
            this.imgMessage.Source = GetImage(image);

            // Each flag is tested on its own, so a combination such as ButtonYes | ButtonNo shows
            // Yes and No while Ok, Cancel and Apply collapse and take no layout space.
            this.btnYes.Visibility = buttons.HasFlag(EMMessageDialogButtons.ButtonYes) ? Visibility.Visible : Visibility.Collapsed;
            this.btnNo.Visibility = buttons.HasFlag(EMMessageDialogButtons.ButtonNo) ? Visibility.Visible : Visibility.Collapsed;
            this.btnOk.Visibility = buttons.HasFlag(EMMessageDialogButtons.ButtonOk) ? Visibility.Visible : Visibility.Collapsed;
            this.btnCancel.Visibility = buttons.HasFlag(EMMessageDialogButtons.ButtonCancel) ? Visibility.Visible : Visibility.Collapsed;
            this.btnApply.Visibility = buttons.HasFlag(EMMessageDialogButtons.ButtonApply) ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Maps the image kind to a system icon turned into a WPF bitmap; any other value gives
        /// null and leaves the image empty.
        /// </summary>
        private static ImageSource GetImage(EMMessageBoxImage image)
        {
            Icon icon;
            switch (image)
            {
                case EMMessageBoxImage.Error:
                    icon = SystemIcons.Error;
                    break;
                case EMMessageBoxImage.Question:
                    icon = SystemIcons.Question;
                    break;
                case EMMessageBoxImage.Warning:
                    icon = SystemIcons.Warning;
                    break;
                case EMMessageBoxImage.Information:
                    icon = SystemIcons.Information;
                    break;
                default:
                    return null;
            }
            // Int32Rect.Empty takes the whole icon.
            return Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
        }

        private void btnPositive_Click(object sender, RoutedEventArgs e)
        {
            this.CloseWith(true);
        }

        private void btnNegative_Click(object sender, RoutedEventArgs e)
        {
            this.CloseWith(false);
        }

        private void CloseWith(bool result)
        {
            try
            {
                // Setting DialogResult ends a dialog shown with ShowDialog. One shown with Show
                // refuses it and is closed instead.
                this.DialogResult = result;
            }
            catch (InvalidOperationException)
            {
                // A modeless window cannot take a DialogResult, so Close ends it without a result.
                this.Close();
            }
        }
    }
}
