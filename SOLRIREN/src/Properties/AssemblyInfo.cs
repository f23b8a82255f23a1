using System.Windows;

// The default style of Microsoft.Controls.Internal.HyperlinkButton is in Themes/Generic.xaml of
// this assembly.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
