/*
 * A window whose OK button only closes it; DialogResult is never set here.
 */
using System.Windows;

namespace Talrerex
{
    /// <summary>
    /// Interaction logic for DialogWindow.xaml
    /// </summary>
    public partial class DialogWindow : Window
    {
        public DialogWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Closing without setting DialogResult makes ShowDialog return false.
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
