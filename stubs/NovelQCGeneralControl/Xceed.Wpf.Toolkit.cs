// Stand-in for Extended.Wpf.Toolkit's DecimalUpDown: a number box with up and down buttons.
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    public class DecimalUpDown : UserControl
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            nameof(Value), typeof(decimal?), typeof(DecimalUpDown), new PropertyMetadata(null, OnValueChanged));

        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent(
            nameof(ValueChanged), RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<object>), typeof(DecimalUpDown));

        private readonly TextBox m_textBox = new TextBox { VerticalContentAlignment = VerticalAlignment.Center };

        public DecimalUpDown()
        {
            RepeatButton upButton = new RepeatButton { Content = "▲", FontSize = 7 };
            RepeatButton downButton = new RepeatButton { Content = "▼", FontSize = 7 };
            // The step is fixed at 1 and Value is never clamped, whereas the toolkit's
            // DecimalUpDown steps by its Increment property and keeps Value between Minimum and
            // Maximum.
            upButton.Click += (s, e) => Value = (Value ?? 0) + 1;
            downButton.Click += (s, e) => Value = (Value ?? 0) - 1;
            m_textBox.TextChanged += (s, e) =>
            {
                if (decimal.TryParse(m_textBox.Text, NumberStyles.Number, CultureInfo.CurrentCulture, out decimal dValue))
                    Value = dValue;
            };
            StackPanel buttons = new StackPanel();
            buttons.Children.Add(upButton);
            buttons.Children.Add(downButton);
            DockPanel.SetDock(buttons, Dock.Right);
            DockPanel panel = new DockPanel();
            panel.Children.Add(buttons);
            panel.Children.Add(m_textBox);
            Content = panel;
        }

        public decimal? Value
        {
            get { return (decimal?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public event RoutedPropertyChangedEventHandler<object> ValueChanged
        {
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DecimalUpDown upDown = (DecimalUpDown)d;
            decimal? dNew = (decimal?)e.NewValue;
            decimal.TryParse(upDown.m_textBox.Text, NumberStyles.Number, CultureInfo.CurrentCulture, out decimal dShown);
            if (dNew != dShown)
                upDown.m_textBox.Text = dNew?.ToString(CultureInfo.CurrentCulture) ?? "";
            upDown.RaiseEvent(new RoutedPropertyChangedEventArgs<object>(e.OldValue, e.NewValue, ValueChangedEvent));
        }
    }
}
