// Stand-in for Xamarin.Essentials' Connectivity and DeviceDisplay (the served package throws here): the
// device stand-in is online and has a phone-sized screen.
namespace Xamarin.Essentials
{
    public enum NetworkAccess { Unknown, Internet }

    public static class Connectivity
    {
        /// <summary>The device stand-in is always online; whether the server answers is found out by the requests themselves.</summary>
        public static NetworkAccess NetworkAccess => NetworkAccess.Internet;
    }

    public readonly struct DisplayInfo
    {
        public DisplayInfo(double width) => Width = width;
        /// <summary>In pixels.</summary>
        public double Width { get; }
    }

    public static class DeviceDisplay
    {
        /// <summary>The device stand-in's screen: a phone 1080 pixels wide.</summary>
        public static DisplayInfo MainDisplayInfo { get; } = new DisplayInfo(1080);
    }
}
