// Stand-in for Microsoft.AppCenter.Analytics: an event is printed instead of sent.
using System;

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        public static void TrackEvent(string name)
        {
            Console.WriteLine("Analytics: " + name);
        }
    }
}
