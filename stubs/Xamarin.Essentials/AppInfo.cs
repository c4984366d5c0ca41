// Stand-in for Xamarin.Essentials (the served package throws NotImplementedInReferenceAssembly
// on this platform): AppInfo.VersionString is the running program's entry assembly version,
// where an Android head's manifest would hold it.
using System.Reflection;

namespace Xamarin.Essentials
{
    public static class AppInfo
    {
        public static string VersionString => Assembly.GetEntryAssembly()?.GetName().Version?.ToString(3) ?? "";
    }
}
