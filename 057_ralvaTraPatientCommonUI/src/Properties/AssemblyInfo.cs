using System.Windows;

// Themes/Generic.xaml in this assembly holds the resources behind the Images, Brushes and Controls keys.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
