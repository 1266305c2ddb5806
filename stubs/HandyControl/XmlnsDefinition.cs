// Stand-in for the HandyControl WPF library, which no registry here serves: maps its XAML
// namespace to the controls written here.
using System.Windows.Markup;

[assembly: XmlnsDefinition("https://handyorg.github.io/handycontrol", "HandyControl.Controls")]
