// Stand-in for Fluent.Ribbon's RibbonWindow: a plain WPF window.
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("urn:fluent-ribbon", "Fluent")]

namespace Fluent
{
    public class RibbonWindow : Window
    {
    }
}
