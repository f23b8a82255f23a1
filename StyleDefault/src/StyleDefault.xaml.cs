using System.Windows;

namespace StyleDefault
{
    /// <summary>
    /// The default style. Its namespace is the assembly name, which TWS_Style.CustomStyles uses as
    /// the assembly part of the image pack URIs.
    /// </summary>
    public partial class StyleDefault : ResourceDictionary
    {
        public StyleDefault()
        {
            InitializeComponent();
        }
    }
}
