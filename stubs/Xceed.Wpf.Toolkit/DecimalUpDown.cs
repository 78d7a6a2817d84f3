// Stand-in for the WPF toolkit's DecimalUpDown: a decimal? Value edited in a TextBox named
// PART_TextBox, the template part the program looks up.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// This is only a bare TextBox, with no spin buttons and no Increment, Minimum or Maximum,
    /// which the toolkit's control has, so Value is never clamped or stepped.
    /// </summary>
    public class DecimalUpDown : Control
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(decimal?), typeof(DecimalUpDown),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public decimal? Value
        {
            get { return (decimal?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public DecimalUpDown()
        {
            var textBox = new FrameworkElementFactory(typeof(TextBox), "PART_TextBox");
            textBox.SetBinding(TextBox.TextProperty, new Binding("Value")
            {
                RelativeSource = RelativeSource.TemplatedParent,
                Mode = BindingMode.TwoWay,
                TargetNullValue = string.Empty
            });
            Template = new ControlTemplate(typeof(DecimalUpDown)) { VisualTree = textBox };
        }
    }
}
