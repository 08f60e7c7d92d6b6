using System;
using System.Linq;

namespace RFCoordinator.Models
{
    /// <summary>
    /// A sample trace for the Test Scan button: 112 points from 470 to 600 MHz, with a noise floor
    /// near -100 dBm and carriers at 498, 527 and 571 MHz.
    /// </summary>
    public class DemoData_470x600
    {
        public static double[] dataX = Enumerable.Range(0, 112).Select(n => 470.0 + n * 130.0 / 111.0).ToArray();

        public static double[] dataY = dataX.Select(f => -100.0 + 3.0 * Math.Sin(f * 7.3) * Math.Cos(f * 2.9)
            + 38.0 * Math.Exp(-Math.Pow(f - 498.0, 2) / 4.0)
            + 25.0 * Math.Exp(-Math.Pow(f - 527.0, 2) / 2.0)
            + 45.0 * Math.Exp(-Math.Pow(f - 571.0, 2) / 6.0)).ToArray();
    }
}
