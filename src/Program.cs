/*
 * Entry point that hosts App on Uno's X11 desktop backend and runs it.
 */
using Uno.UI.Hosting;

namespace VelneLix
{
    public static class Program
    {
        [System.STAThread]
        public static void Main(string[] args)
        {
            UnoPlatformHostBuilder.Create().App(() => new App()).UseX11().Build().Run();
        }
    }
}
