using System.Collections.Generic;
using LiveChartsCore.Geo;

namespace RFCoordinator.Models
{
    /// <summary>
    /// Trace storage shared by the whole app. The frequency and amplitude lists are paired by
    /// index.
    /// </summary>
    public class Chart
    {
        //List of frequencies in megahertz received so far
        public static List<double> TraceFrequenciesMHz = new();

        //List of amplitudes in dBm received so far
        public static List<double> TraceAmplitudesDBM = new();

        //List of averaged frequencies so far
        public static List<double> AveragedFrequenciesMHz = new();

        //List of averaged values so far
        public static List<double> AveragedTraceAmplitudesDBM = new();

        /// <summary>
        /// NTraceIterations is the intended number of past traces in PrevTraces_AmplitudesDBM that
        /// feed the averaged trace.
        /// </summary>
        public static int NTraceIterations=16;
        public static List<double[]> PrevTraces_AmplitudesDBM = new();

    }
}
