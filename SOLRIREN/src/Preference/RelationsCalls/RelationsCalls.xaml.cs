using System.Windows.Controls;
using TWS_ContextPO;

namespace SOLRIREN.Preference.RelationsCalls
{
    /// <summary>
    /// Relation-calls tab of the preferences window.
    /// </summary>
    public partial class RelationsCalls : UserControl
    {
        public RelationsCalls()
        {
            DataContext = CContextPO.Controllers.PreferenceController;
            InitializeComponent();
        }
    }
}
