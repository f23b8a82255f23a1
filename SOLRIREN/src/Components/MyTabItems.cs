using System.Windows.Controls;

namespace SOLRIREN.Components
{
    /// <summary>
    /// A tab of the preferences window that WindowPreference hides when the user may not use it.
    /// </summary>
    public class MyTabItems : TabItem
    {
    }
}
