/*
 * User control that gives its view model a reference to itself whenever its DataContext changes to
 * a TibaActionViewModel, so the view model can reach the control directly.
 */
using System.Windows;
using System.Windows.Controls;
using Jalvorix.IxroNor.Agent.ViewModel.RevenueControl.Vendors.Tiba;

namespace Jalvorix.IxroNor.Agent.View.RevenueControl.Redesign
{
    /// <summary>
    /// Interaction logic for TibaActionUserControl.xaml
    /// </summary>
    public partial class TibaActionUserControl : UserControl
    {
        public TibaActionUserControl()
        {
            InitializeComponent();
            this.DataContextChanged += OnDataContextChanged;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Any other DataContext, including null, is ignored, and a previous view model keeps
            // its UserControl reference.
            if (this.DataContext is TibaActionViewModel)
                (this.DataContext as TibaActionViewModel).UserControl = this;
        }
    }
}
