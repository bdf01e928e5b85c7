using System.Windows;

namespace Jalvorix.IxroNor.Agent.View.Dialogs
{
    /// <summary>
    /// Asks the agent to confirm an update: ShowDialog returns true when confirmed.
    /// </summary>
    public partial class UpdateDialog : Window
    {
        public UpdateDialog()
        {
            InitializeComponent();
        }

        private void OnUpdateClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
