/*
 * Window that shows a MessageViewModel. DataContext is set after InitializeComponent, and the
 * click handler sets DialogResult to true, which closes the window when it was opened with
 * ShowDialog.
 */
using Jalvorix.IxroNor.Agent.ViewModel;
using System.Windows;
using System.Windows.Controls;

namespace Jalvorix.IxroNor.Agent.View.Helpers
{
    /// <summary>
    /// Interaction logic for MessageView.xaml
    /// </summary>
    public partial class MessageView : Window
    {
        public MessageView(MessageViewModel viewModel)
        {
            InitializeComponent();

            DataContext = viewModel;
        }

        private void OnButtonClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

    }
}
