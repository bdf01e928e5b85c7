// Stand-in for Telerik UI for WPF (Telerik.Windows.Controls): a number box, a WPF TextBox beside up/down
// RepeatButtons. The text shows Value (with NumberDecimalDigits decimals when set); typing a number and leaving
// the box or pressing Enter sets Value, an empty box sets it to null, anything else is put back.
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Telerik.Windows.Controls;

public class RadNumericUpDown : RadRangeBase
{
    private TextBox? _textBox;

    public RadNumericUpDown()
    {
        Template = CreateTemplate();
        Focusable = false;
    }

    public ValueFormat ValueFormat { get; set; } = ValueFormat.Numeric;

    public int NumberDecimalDigits { get; set; } = -1;

    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();

        if (_textBox != null)
        {
            _textBox.LostFocus -= OnTextBoxLostFocus;
            _textBox.KeyDown -= OnTextBoxKeyDown;
        }

        _textBox = GetTemplateChild("PART_TextBox") as TextBox;
        if (_textBox != null)
        {
            _textBox.LostFocus += OnTextBoxLostFocus;
            _textBox.KeyDown += OnTextBoxKeyDown;
            _textBox.IsTabStop = IsTabStop;
            _textBox.TabIndex = TabIndex;
        }

        if (GetTemplateChild("PART_IncreaseButton") is ButtonBase increase)
        {
            increase.Click += (_, _) => Value = (Value ?? 0) + SmallChange;
        }

        if (GetTemplateChild("PART_DecreaseButton") is ButtonBase decrease)
        {
            decrease.Click += (_, _) => Value = (Value ?? 0) - SmallChange;
        }

        ShowValue();
    }

    protected override void OnValueChanged(double? oldValue, double? newValue)
    {
        ShowValue();
    }

    private void ShowValue()
    {
        if (_textBox == null)
        {
            return;
        }

        _textBox.Text = Value is { } value
            ? NumberDecimalDigits >= 0 ? value.ToString("F" + NumberDecimalDigits, CultureInfo.CurrentCulture) : value.ToString(CultureInfo.CurrentCulture)
            : string.Empty;
    }

    private void CommitText()
    {
        var text = _textBox?.Text.Trim() ?? string.Empty;
        if (text.Length == 0)
        {
            Value = null;
        }
        else if (double.TryParse(text, NumberStyles.Number, CultureInfo.CurrentCulture, out var parsed))
        {
            Value = NumberDecimalDigits >= 0 ? Math.Round(parsed, NumberDecimalDigits) : parsed;
        }

        ShowValue();
    }

    private void OnTextBoxLostFocus(object sender, RoutedEventArgs e)
    {
        CommitText();
    }

    private void OnTextBoxKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Enter)
        {
            CommitText();
        }
    }

    private static ControlTemplate CreateTemplate()
    {
        var buttons = new FrameworkElementFactory(typeof(StackPanel));
        buttons.SetValue(DockPanel.DockProperty, Dock.Right);
        var increase = new FrameworkElementFactory(typeof(RepeatButton), "PART_IncreaseButton");
        increase.SetValue(ContentControl.ContentProperty, "+");
        increase.SetValue(FrameworkElement.MinWidthProperty, 18.0);
        increase.SetValue(UIElement.FocusableProperty, false);
        var decrease = new FrameworkElementFactory(typeof(RepeatButton), "PART_DecreaseButton");
        decrease.SetValue(ContentControl.ContentProperty, "-");
        decrease.SetValue(FrameworkElement.MinWidthProperty, 18.0);
        decrease.SetValue(UIElement.FocusableProperty, false);
        buttons.AppendChild(increase);
        buttons.AppendChild(decrease);

        var textBox = new FrameworkElementFactory(typeof(TextBox), "PART_TextBox");
        textBox.SetValue(Control.VerticalContentAlignmentProperty, VerticalAlignment.Center);

        var root = new FrameworkElementFactory(typeof(DockPanel));
        root.AppendChild(buttons);
        root.AppendChild(textBox);

        return new ControlTemplate(typeof(RadNumericUpDown)) { VisualTree = root };
    }
}
