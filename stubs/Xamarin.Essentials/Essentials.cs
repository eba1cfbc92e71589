// Stand-in for Xamarin.Essentials (the device): Launcher and Browser print the address they
// would open and complete; DeviceDisplay reports the host's one fixed portrait screen.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Launcher
    {
        public static Task OpenAsync(string uri) => OpenAsync(new Uri(uri));

        public static Task OpenAsync(Uri uri)
        {
            Console.WriteLine("Launcher: " + uri.OriginalString);
            return Task.CompletedTask;
        }

        public static Task<bool> CanOpenAsync(Uri uri) => Task.FromResult(true);
    }

    public enum BrowserLaunchMode
    {
        SystemPreferred,
        External
    }

    public static class Browser
    {
        public static Task OpenAsync(string uri, BrowserLaunchMode launchMode)
        {
            Console.WriteLine("Browser: " + uri);
            return Task.CompletedTask;
        }
    }

    public struct DisplayInfo
    {
        public DisplayInfo(double width, double height, double density)
        {
            Width = width;
            Height = height;
            Density = density;
        }

        public double Width { get; }
        public double Height { get; }
        public double Density { get; }
    }

    public static class DeviceDisplay
    {
        // 1080 x 2160 pixels at density 3: a 360 x 720 portrait phone screen.
        public static DisplayInfo MainDisplayInfo { get; } = new DisplayInfo(1080, 2160, 3);
    }
}
