using System.Windows;

namespace RTC4ethConfig
{
    public partial class App : Application
    {
    }
}
