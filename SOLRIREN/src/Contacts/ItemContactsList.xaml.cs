/*
 * Code-behind for a WPF user control whose constructor only loads the content defined in its XAML.
 */
#region usings

using System.Windows.Controls;

#endregion usings

namespace SOLRIREN.Contacts
{
    /// <summary>
    /// Interaction logic for ItemContactsList.xaml
    /// </summary>
    public partial class ItemContactsList : UserControl
    {
        public ItemContactsList()
        {
            InitializeComponent();
        }
    }
}
