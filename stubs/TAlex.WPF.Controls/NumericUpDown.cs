// Stand-in for the NumericUpDown spinner of the TAlex.WPF.Controls library, written from the
// callers in this tree: a transparent text box (so the caller's Border colour shows through)
// with up/down buttons. Buttons and the arrow keys step Value by Increment within
// Minimum..Maximum; text that parses as a number becomes Value while typing; ContentText is the
// text as typed; the text is shown with DecimalPlaces decimals when Value is set from outside,
// after a step and when the box loses focus.
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace TAlex.WPF.Controls
{
    public class NumericUpDown : UserControl
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(decimal),
            typeof(NumericUpDown), new FrameworkPropertyMetadata(0m, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                OnValueChanged, CoerceValue));
        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register("Minimum", typeof(decimal),
            typeof(NumericUpDown), new PropertyMetadata(decimal.MinValue, (d, e) => d.CoerceValue(ValueProperty)));
        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register("Maximum", typeof(decimal),
            typeof(NumericUpDown), new PropertyMetadata(decimal.MaxValue, (d, e) => d.CoerceValue(ValueProperty)));
        public static readonly DependencyProperty IncrementProperty = DependencyProperty.Register("Increment", typeof(decimal),
            typeof(NumericUpDown), new PropertyMetadata(1m));
        public static readonly DependencyProperty DecimalPlacesProperty = DependencyProperty.Register("DecimalPlaces", typeof(int),
            typeof(NumericUpDown), new PropertyMetadata(0, (d, e) => ((NumericUpDown)d).ShowValue()));
        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent("ValueChanged",
            RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<decimal>), typeof(NumericUpDown));

        private readonly TextBox box;
        private bool typing;

        public NumericUpDown()
        {
            box = new TextBox
            {
                Background = Brushes.Transparent, Foreground = Brushes.White, CaretBrush = Brushes.White,
                BorderThickness = new Thickness(0), VerticalContentAlignment = VerticalAlignment.Center
            };
            box.TextChanged += (s, e) =>
            {
                decimal v;
                if (!typing && decimal.TryParse(box.Text, NumberStyles.Number, CultureInfo.CurrentCulture, out v))
                {
                    typing = true;
                    Value = v;
                    typing = false;
                }
            };
            box.LostKeyboardFocus += (s, e) => ShowValue();
            box.PreviewKeyDown += (s, e) =>
            {
                if (e.Key == Key.Up || e.Key == Key.Down)
                {
                    Step(e.Key == Key.Up);
                    e.Handled = true;
                }
                else if (e.Key == Key.Enter)
                {
                    ShowValue();
                }
            };
            Grid buttons = new Grid { Width = 16 };
            buttons.RowDefinitions.Add(new RowDefinition());
            buttons.RowDefinitions.Add(new RowDefinition());
            buttons.Children.Add(MakeButton("▲", 0, true));
            buttons.Children.Add(MakeButton("▼", 1, false));
            DockPanel.SetDock(buttons, Dock.Right);
            DockPanel panel = new DockPanel();
            panel.Children.Add(buttons);
            panel.Children.Add(box);
            Content = panel;
            ShowValue();
        }

        public decimal Value
        {
            get { return (decimal)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public decimal Minimum
        {
            get { return (decimal)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public decimal Maximum
        {
            get { return (decimal)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        public decimal Increment
        {
            get { return (decimal)GetValue(IncrementProperty); }
            set { SetValue(IncrementProperty, value); }
        }

        public int DecimalPlaces
        {
            get { return (int)GetValue(DecimalPlacesProperty); }
            set { SetValue(DecimalPlacesProperty, value); }
        }

        public string ContentText
        {
            get { return box.Text; }
        }

        public event RoutedPropertyChangedEventHandler<decimal> ValueChanged
        {
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }

        private RepeatButton MakeButton(string glyph, int row, bool up)
        {
            RepeatButton button = new RepeatButton
            {
                Content = glyph, FontSize = 7, Padding = new Thickness(0), Focusable = false,
                Foreground = Brushes.White, Background = Brushes.Transparent, BorderThickness = new Thickness(0)
            };
            Grid.SetRow(button, row);
            button.Click += (s, e) => Step(up);
            return button;
        }

        private void Step(bool up)
        {
            decimal v = Value;
            if (up)
            {
                v = v > Maximum - Increment ? Maximum : v + Increment;
            }
            else
            {
                v = v < Minimum + Increment ? Minimum : v - Increment;
            }
            Value = v;
            ShowValue();
        }

        private void ShowValue()
        {
            typing = true;
            box.Text = Value.ToString("F" + DecimalPlaces, CultureInfo.CurrentCulture);
            typing = false;
        }

        private static object CoerceValue(DependencyObject d, object value)
        {
            NumericUpDown n = (NumericUpDown)d;
            decimal v = (decimal)value;
            return v < n.Minimum ? n.Minimum : v > n.Maximum ? n.Maximum : v;
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            NumericUpDown n = (NumericUpDown)d;
            if (!n.typing)
            {
                n.ShowValue();
            }
            n.RaiseEvent(new RoutedPropertyChangedEventArgs<decimal>((decimal)e.OldValue, (decimal)e.NewValue, ValueChangedEvent));
        }
    }
}
