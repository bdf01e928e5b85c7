using System.Windows.Controls;

namespace Jalvorix.IxroNor.Agent.View.Controls;

/// <summary>
/// The login form: the password box is handed to the view-model's Login command as its parameter.
/// </summary>
public partial class LoginUserControl : UserControl
{
    public LoginUserControl()
    {
        InitializeComponent();
    }

    public void ClearPassword()
    {
        Dispatcher.Invoke(() => PasswordBox.Clear());
    }
}
