using System.Windows;

namespace WPFMetronom
{
    public partial class App : Application
    {
    }
}
