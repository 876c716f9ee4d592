namespace Burst.Backend
{
    /// <summary>
    /// The platform that a shared library is linked for.
    /// </summary>
    public enum TargetPlatform
    {
        Windows,

        MacOS,

        Linux,

        UWP,

        XboxOne,

        PS4,

        Android,

        IOS,
    }
}
