// Stand-in for the DevExpress WPF bars library (DevExpress.Xpf.Bars), not served: the bar manager
// element the toolbar XAML places (it hosts no bars here) and the item-click event arguments.
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/bars", "DevExpress.Xpf.Bars")]

namespace DevExpress.Xpf.Bars
{
    public class BarManager : FrameworkElement
    {
    }

    public class ItemClickEventArgs : RoutedEventArgs
    {
        public ItemClickEventArgs(object item)
        {
            Item = item;
        }

        public object Item { get; }
    }
}
