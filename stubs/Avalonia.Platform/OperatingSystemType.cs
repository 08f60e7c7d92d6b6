// Stand-in for Avalonia's former Avalonia.Platform.OperatingSystemType, which newer Avalonia
// versions no longer ship; the program still names it in its OS checks.
namespace Avalonia.Platform
{
    public enum OperatingSystemType
    {
        Unknown,
        WinNT,
        Linux,
        OSX,
        Android,
        iOS,
        Browser
    }
}
