using System.Windows;
using Jalvorix.IxroNor.Agent.ViewModel.Dialogs;

namespace Jalvorix.IxroNor.Agent.View.Dialogs
{
    /// <summary>
    /// Asks for the IxroNor service URL; its view-model reports the entered URL (or none) through Close.
    /// </summary>
    public partial class SetupIxroNorUrlDialog : Window
    {
        public SetupIxroNorUrlDialog()
        {
            InitializeComponent();
            DataContext = new SetupIxroNorUrlViewModel();
        }
    }
}
