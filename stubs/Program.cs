// Stand-in for the installed autoupdater, which can't be had here. It only keeps running, with
// no window, until it is ended, so that MainWindow.IsRunning and Restart find, end and start it.
using System.Threading;

namespace Autoupdater
{
    internal static class Program
    {
        private static void Main()
        {
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
