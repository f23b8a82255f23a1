// Stand-in for the DropDownCustomColorPicker control (not served by any registry): a drop-down of
// the named colours with the members SOLRIREN's xaml and code use, SelectedColorChanged and
// setSelectedColor.
using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace DropDownCustomColorPicker
{
    /// <summary>
    /// Colour picker: a drop-down of the named colours of System.Windows.Media.Colors, each shown as
    /// a swatch with its name.
    /// </summary>
    public class CustomColorPicker : UserControl
    {
        private readonly ComboBox _colors = new ComboBox();
        private bool _isSetting;

        /// <summary>
        /// Raised when the user picks a colour, with that colour.
        /// </summary>
        public event Action<Color> SelectedColorChanged;

        public CustomColorPicker()
        {
            _colors.MinWidth = 120;
            _colors.ItemsSource = typeof(Colors).GetProperties(BindingFlags.Public | BindingFlags.Static)
                                                .Select(p => (Color)p.GetValue(null, null))
                                                .Distinct()
                                                .ToList();
            _colors.ItemTemplate = buildSwatchTemplate();
            _colors.SelectionChanged += colors_SelectionChanged;
            Content = _colors;
        }

        /// <summary>
        /// The colour picked, or the one set by setSelectedColor.
        /// </summary>
        public Color SelectedColor { get; private set; }

        /// <summary>
        /// Shows the given colour as the picked one, without raising SelectedColorChanged. A colour
        /// that is not among the named ones is added to the list.
        /// </summary>
        public void setSelectedColor(Color color)
        {
            _isSetting = true;
            try
            {
                var items = (System.Collections.Generic.List<Color>)_colors.ItemsSource;
                if (!items.Contains(color))
                {
                    items.Insert(0, color);
                    _colors.Items.Refresh();
                }
                _colors.SelectedItem = color;
                SelectedColor = color;
            }
            finally
            {
                _isSetting = false;
            }
        }

        private void colors_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_isSetting || !(_colors.SelectedItem is Color))
                return;
            SelectedColor = (Color)_colors.SelectedItem;
            SelectedColorChanged?.Invoke(SelectedColor);
        }

        private static DataTemplate buildSwatchTemplate()
        {
            var panel = new FrameworkElementFactory(typeof(StackPanel));
            panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);

            var swatch = new FrameworkElementFactory(typeof(Rectangle));
            swatch.SetValue(FrameworkElement.WidthProperty, 16.0);
            swatch.SetValue(FrameworkElement.HeightProperty, 16.0);
            swatch.SetValue(FrameworkElement.MarginProperty, new Thickness(0, 0, 4, 0));
            swatch.SetBinding(Shape.FillProperty, new System.Windows.Data.Binding { Converter = new CColorToBrushConverter() });
            panel.AppendChild(swatch);

            var name = new FrameworkElementFactory(typeof(TextBlock));
            name.SetBinding(TextBlock.TextProperty, new System.Windows.Data.Binding());
            panel.AppendChild(name);

            return new DataTemplate { VisualTree = panel };
        }

        private class CColorToBrushConverter : System.Windows.Data.IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                return value is Color ? new SolidColorBrush((Color)value) : null;
            }

            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                throw new NotSupportedException();
            }
        }
    }
}
