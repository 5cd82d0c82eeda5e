using System.Windows;

// Default styles of the custom controls (EQfft.DrawerControl) are in Themes/Generic.xaml.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
