using System.Windows;

// Themes/Generic.xaml in this assembly holds the default styles of its templated controls.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
