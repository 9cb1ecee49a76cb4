/*
 * The start: opens the main window, in demo mode with --demo, and with --screenshot FILE PAGE
 * [--scan] saves a picture of one page and closes.
 */
using System;
using System.Linq;
using System.Windows;

namespace Sweepwise
{
    public static class App
    {
        [STAThread]
        public static void Main(string[] args)
        {
            var app = new Application();
            var controller = new MainController();
            bool demo = args.Contains("--demo");
            Window window = controller.Create(demo);
            if (demo) controller.LoadDemo();
            int shot = Array.IndexOf(args, "--screenshot");
            if (shot >= 0 && shot + 2 < args.Length) controller.ScreenshotAndClose(args[shot + 1], args[shot + 2], args.Contains("--scan"));
            app.Run(window);
        }
    }
}
