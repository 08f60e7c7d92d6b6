using System;
using System.Collections.Generic;
using System.Linq;

namespace RFCoordinator.Models
{
    /// <summary>
    /// One chunk of a sweep, holding at most MAX_SUBSCAN_SIZE points. The static members are shared
    /// across all subscans.
    /// </summary>
    public class Subscan
    {
        //Maximum number of points in the entire SCAN
        public static int MAX_SCAN_SIZE = 15000;


        //Maximum number of points in a SUBSCAN, according to protocol
        public static int MAX_SUBSCAN_SIZE = 112;

        //UI AddDelay in milliseconds
        public static int UI_DELAY_MSEC = 1;

        //List containing the accumulated peak values
        public static double[] AccumulatorX = new double[MAX_SCAN_SIZE];
        /// <summary>
        /// AccumulatorX and AccumulatorY are sized to MAX_SCAN_SIZE when the class loads. Raising
        /// MAX_SCAN_SIZE later does not grow them, so Count_Accumulator must stay below their
        /// length.
        /// </summary>
        public static double[] AccumulatorY = new double[MAX_SCAN_SIZE];
        public static Int32 Count_Accumulator = 0;


        //Values for autoscaling the plot display
        public static double Autoscale_MaxY = -60;
        /// <summary>
        /// Autoscale_MinY must stay below Autoscale_MaxY for the plot range to be valid.
        /// </summary>
        public static double Autoscale_MinY = -100;
        public static bool ApplyAutoscaling = true;


        //When ApplyAutoscaling == false, we impose our own defaults which will
        //be automatically updates as we go with more readings from devices
        //Then if we switch to ApplyAutoscaling=true, we already have our latest autoscaling values
        //solving the need for having to calculate them once we swtich as a waiting period before we had no values
        public static double Defaultscale_MaxY = -50;
        /// <summary>
        /// The defaults are 10 dB wider than the autoscale start values on each side.
        /// </summary>
        public static double Defaultscale_MinY = -110;


        //List of frequencies in megahertz received so far
        public List<double> FrequenciesMHz = new();

        //List of amplitudes in dBm received so far
        public List<double> AmplitudesDBM = new();


        //Start frequency in Hz
        public ulong ulStartFreqHz=0;
                
        // Stop frequency in Hz
        public ulong ulStopFreqHz=0;

        //Where in the scan list this subscan begins, which is ulStartFreqHz
        public int idxStart=0;
        
        //Where in the scan list this subscan ends, which is ulStopFreqHz
        public int idxStop=0;

    }
}
