using System.Windows;

namespace SwitchAutoupdater {
    public partial class App : Application {
    }
}
