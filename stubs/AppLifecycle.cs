// Stand-in for Windows App SDK's restart (Microsoft.Windows.AppLifecycle), which Uno has only as a member
// that throws "not implemented": Restart starts this same program again with the given arguments
// (the new process inherits the environment), then ends this one.
using System;
using System.Diagnostics;

namespace Microsoft.Windows.AppLifecycle
{
    public static class AppInstance
    {
        public static void Restart(string arguments)
        {
            Process.Start(new ProcessStartInfo(Environment.ProcessPath!, arguments) { UseShellExecute = false });
            Environment.Exit(0);
        }
    }
}
