/*
 * Static current settings; start and stop frequencies are nullable yet default to 470 and 600, the
 * threshold to -80.
 */
namespace RFCoordinator.Models
{
    public class Settings
    {
        public static double? CurrentStartFreqMHz { get; set; } = 470;
        public static double? CurrentStopFreqMHz { get; set; } = 600;
        public static double CurrentThresholdDBM { get; set; } = -80;
        public static string CurrentRadioModule { get; set; } = "WSUB1G+";
    }
}
