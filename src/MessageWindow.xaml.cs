using System.Windows;

namespace Talrerex
{
    /// <summary>
    /// Asks for the sender's name, the recipient's address and a message for an email.
    /// </summary>
    public partial class MessageWindow : Window
    {
        public MessageWindow()
        {
            InitializeComponent();
        }

        private void btnSend_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }
    }
}
