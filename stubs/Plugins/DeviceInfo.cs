// Stand-in for the Xam.Plugin.DeviceInfo plugin, which the package registry does not serve: the app's
// version is the version of the running program's entry assembly.
using System.Reflection;

namespace Plugin.DeviceInfo
{
    public class CrossDeviceInfo
    {
        public static CrossDeviceInfo Current { get; } = new CrossDeviceInfo();
        public string AppVersion => Assembly.GetEntryAssembly().GetName().Version.ToString();
    }
}
