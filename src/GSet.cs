/*
 * Static fields created when the class is first used and reachable from anywhere in the program;
 * autoConnectedIP starts as an empty string.
 */
namespace AirScreenPCClient
{
    /// <summary>
    /// Global set containing static info
    /// </summary>

    class GSet
    {
        public static string autoConnectedIP = "";
        public static AirScreenPerformanceProfile aPP = new AirScreenPerformanceProfile();
        public static AirScreenDebugCenter aDC = new AirScreenDebugCenter();
        public static FrameLatencyCalc fLC = new FrameLatencyCalc();
    }
}
