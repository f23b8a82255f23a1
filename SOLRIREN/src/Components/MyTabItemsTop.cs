using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace SOLRIREN.Components
{
    /// <summary>
    /// A tab of the result panel, built by CTabConverter for one CTabControl (its DataContext): the
    /// header shows Title and, for a tab that can be deleted, a close button running Remove; a
    /// click on the header runs Select. The tab shows while the CTabControl is visible and is
    /// selected with it.
    /// </summary>
    public class MyTabItemsTop : TabItem
    {
        private readonly TextBlock _title = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
        private readonly Button _remove = new Button { Content = "x", Margin = new Thickness(6, 0, 0, 0), Padding = new Thickness(3, 0, 3, 0), Visibility = Visibility.Collapsed };

        public MyTabItemsTop()
        {
            StackPanel header = new StackPanel { Orientation = Orientation.Horizontal };
            header.Children.Add(_title);
            header.Children.Add(_remove);
            Header = header;

            SetBinding(VisibilityProperty, new Binding("IsVisible") { Converter = new BooleanToVisibilityConverter() });
            SetBinding(IsSelectedProperty, new Binding("IsSelected") { Mode = BindingMode.TwoWay });
        }

        public string Title
        {
            get { return _title.Text; }
            set { _title.Text = value; }
        }

        /// <summary>
        /// Null for a tab that cannot be deleted: the close button stays hidden.
        /// </summary>
        public ICommand Remove
        {
            get { return _remove.Command; }
            set
            {
                _remove.Command = value;
                _remove.Visibility = value == null ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        public object RemoveParameter
        {
            get { return _remove.CommandParameter; }
            set { _remove.CommandParameter = value; }
        }

        public ICommand Select { get; set; }

        public object SelectParameter { get; set; }

        /// <summary>
        /// A click on the header asks the tabs controller to select this tab (it also sets the
        /// contacts filter of the tab).
        /// </summary>
        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            if (Select != null && !_remove.IsMouseOver && Select.CanExecute(SelectParameter))
            {
                Select.Execute(SelectParameter);
            }
            base.OnPreviewMouseLeftButtonDown(e);
        }
    }
}
