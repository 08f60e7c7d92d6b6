/*
 * Keeps device details as static properties shared app-wide; text fields start as placeholders and
 * frequency limits and sweep points at zero, while the span limits default to 5 and 150.
 */
namespace RFCoordinator.Models
{
    public class Device
    {
        public static string SerialNumber { get; set; } = "S/N";

        public static string RadioModule { get; set; } = "UNKNOWN";

        public static double MinFrequencyMHz { get; set; } = 0;

        public static double MaxFrequencyMHz { get; set; } = 0;

        public static double SweepPoints { get; set; } = 0;

        public static string Mode { get; set; } = "UNKNOWN";

        public static double MinSpanMHz { get; set; }= 5;

        public static double MaxSpanMHz { get; set; }= 150;
    }
}
