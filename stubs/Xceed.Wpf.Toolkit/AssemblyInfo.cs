// Stand-in for the Extended WPF Toolkit (Xceed.Wpf.Toolkit, not served by any package registry
// here): the XAML namespace the views use for its controls.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]
