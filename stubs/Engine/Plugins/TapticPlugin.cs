// Stand-in for the iOS Taptic Engine plug-in (TapticPlugin): no haptics here.
namespace TapticPlugin
{
    public enum ImpactFeedback { Light, Medium }

    public static class TapticManager
    {
        public static bool IsSupport() { return false; }
        public static void Impact(ImpactFeedback feedback) { }
    }
}
