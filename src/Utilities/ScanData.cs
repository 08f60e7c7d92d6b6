/*
 * Saves and restores one averaged spectrum scan as a text file, and reads a key=value settings
 * file into AppData. Write produces the layout that Read expects: the start frequency, the stop
 * frequency, then one frequency:amplitude line per bucket, all in invariant culture. Read refills
 * the shared Chart trace lists, clearing them first, so a missing file leaves them empty and a bad
 * line leaves them partly filled. ReadSettings returns how many recognised settings it stored. In
 * all three methods errors go to Support.MyException instead of being thrown.
 */
using Avalonia.Controls.Shapes;
using RFCoordinator.Models;
using ReactiveUI;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Timers;

namespace RFCoordinator.Utilities
{
    public class ScanData
    {
        /// <summary>
        /// Writes iNBuckets points, taken by index from both lists, so each list needs at least
        /// that many entries. A shorter list throws, which is caught and returns false. The old
        /// file is deleted before the text is built, so that failure leaves no data file. Returns
        /// true once the text is written.
        /// </summary>
        public static async Task<bool> Write(double dStartFreqMHz, double dStopFreqMHz, List<double> AveragedFrequenciesMHz, List<double> AveragedTraceAmplitudesDBM, int iNBuckets)
        {
            try
            {
                //Optimization -- delete file only if it exists...
                if (File.Exists(AppData.Filename_DATA))
                {
                    File.Delete(AppData.Filename_DATA);
                }

                var sb = new StringBuilder();
                // Invariant culture keeps the decimal separator a dot in every locale, which
                // matches how Read parses the same lines.
                sb.AppendLine(dStartFreqMHz.ToString(CultureInfo.InvariantCulture));
                sb.AppendLine(dStopFreqMHz.ToString(CultureInfo.InvariantCulture));

                string strDataToAppend = "";

                //Contruct a list of strings...
                for (int i = 0; i < iNBuckets; i++)
                {
                    strDataToAppend = String.Format(CultureInfo.InvariantCulture, "{0:F4}:{1}", AveragedFrequenciesMHz[i], AveragedTraceAmplitudesDBM[i]);
                    sb.AppendLine(strDataToAppend);
                }
                //Write the points out to the file...
                File.WriteAllText(AppData.Filename_DATA, sb.ToString());
            }
            catch (Exception e)
            {
                Support.MyException(Support.__FILE__(), Support.__LINE__(), e.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// The first two lines must parse as numbers. A non-numeric header throws, and the read
        /// ends with the lists empty.
        /// </summary>
        public static async Task Read(string strFilename_DATA)
        {
            try
            {
                // The lists are cleared before the existence check, so a missing file leaves empty
                // traces rather than the previous scan.
                Chart.TraceFrequenciesMHz.Clear();
                Chart.TraceAmplitudesDBM.Clear();

                if (File.Exists(strFilename_DATA))
                {
                    using (StreamReader reader = new StreamReader(strFilename_DATA))
                    {
                        int iCounter_LineId = 0;

                        while ((await reader.ReadLineAsync()) is string chunk)
                        {
                            switch (iCounter_LineId)
                            {
                                case 0:
                                    double dStartFreq = Double.Parse(chunk, CultureInfo.InvariantCulture);
                                    iCounter_LineId += 1;
                                    break;
                                case 1:
                                    double dStopFreq = Double.Parse(chunk, CultureInfo.InvariantCulture);
                                    iCounter_LineId += 1;
                                    break;
                                default:
                                    string[] values = chunk.Split(':');
                                    // A line without exactly one colon is skipped but still
                                    // counted. A line whose two parts do not parse throws and ends
                                    // the read, keeping the points already added.
                                    if (2 == values.Count())
                                    {
                                        Chart.TraceFrequenciesMHz.Add(Double.Parse(values[0], CultureInfo.InvariantCulture));
                                        Chart.TraceAmplitudesDBM.Add(Double.Parse(values[1], CultureInfo.InvariantCulture));
                                    }

                                    iCounter_LineId += 1;
                                    break;
                            }

                        }
                    }
                }
            }
            catch (Exception e)
            {
                Support.MyException(Support.__FILE__(), Support.__LINE__(), e.Message);
            }

        }

        /// <summary>
        /// Returns the number of recognised settings stored, or 0 on any exception, even if some
        /// values were already set. Keys are matched with Contains on the whole line, so a key can
        /// appear anywhere, and the first matching branch wins. For example, 'Hostname3 = box3'
        /// splits into two parts and stores 'box3' in slot 3.
        /// </summary>
        public static async Task<int> ReadSettings(string strFilename_SETTINGS)
        {
            int iCount_Settings = 0;
            try
            {
                if (File.Exists(strFilename_SETTINGS))
                {
                    using (StreamReader reader = new StreamReader(strFilename_SETTINGS))
                    {
                        int iCounter_LineId = 0;

                        while ((await reader.ReadLineAsync()) is string chunk)
                        {
                            // A line with more than one '=' splits into three or more parts and is
                            // ignored. Int32.Parse accepts surrounding whitespace, so
                            // 'MaxCountPerDay = 5' stores 5; a non-numeric value throws and the
                            // method returns 0.
                            if (chunk.Contains("MaxCountPerDay"))
                            {
                                string[] values = chunk.Split('=');
                                if (values.Length == 2)
                                {
                                    AppData.MaxCountPerDay_Uploads = Int32.Parse(values[1]);
                                    iCount_Settings += 1;
                                }
                            }
                            else if (chunk.Contains("Hostname0"))
                            {
                                string[] values = chunk.Split('=');
                                if (values.Length == 2)
                                {
                                    string hostname = values[1];
                                    // Slots 0 to 9 are written by index, so AppData.Hostnames must
                                    // hold at least ten entries, or the write throws and the
                                    // method returns 0. A repeated key line overwrites the earlier
                                    // value and is counted again.
                                    AppData.Hostnames[0] = hostname.Trim();
                                    iCount_Settings += 1;
                                }
                            }
                            else if (chunk.Contains("Hostname1"))
                            {
                                // A key such as Hostname10 contains Hostname1 but not Hostname0,
                                // so it lands in slot 1.
                                string[] values = chunk.Split('=');
                                if (values.Length == 2)
                                {
                                    string hostname = values[1];
                                    AppData.Hostnames[1] = hostname.Trim();
                                    iCount_Settings += 1;
                                }
                            }
                            else if (chunk.Contains("Hostname2"))
                            {
                                string[] values = chunk.Split('=');
                                if (values.Length == 2)
                                {
                                    string hostname = values[1];
                                    AppData.Hostnames[2] = hostname.Trim();
                                    iCount_Settings += 1;
                                }
                            }
                            else if (chunk.Contains("Hostname3"))
                            {
                                string[] values = chunk.Split('=');
                                if (values.Length == 2)
                                {
                                    string hostname = values[1];
                                    AppData.Hostnames[3] = hostname.Trim();
                                    iCount_Settings += 1;
                                }
                            }
                            else if (chunk.Contains("Hostname4"))
                            {
                                string[] values = chunk.Split('=');
                                if (values.Length == 2)
                                {
                                    string hostname = values[1];
                                    AppData.Hostnames[4] = hostname.Trim();
                                    iCount_Settings += 1;
                                }
                            }
                            else if (chunk.Contains("Hostname5"))
                            {
                                string[] values = chunk.Split('=');
                                if (values.Length == 2)
                                {
                                    string hostname = values[1];
                                    AppData.Hostnames[5] = hostname.Trim();
                                    iCount_Settings += 1;
                                }
                            }
                            else if (chunk.Contains("Hostname6"))
                            {
                                string[] values = chunk.Split('=');
                                if (values.Length == 2)
                                {
                                    string hostname = values[1];
                                    AppData.Hostnames[6] = hostname.Trim();
                                    iCount_Settings += 1;
                                }
                            }
                            else if (chunk.Contains("Hostname7"))
                            {
                                string[] values = chunk.Split('=');
                                if (values.Length == 2)
                                {
                                    string hostname = values[1];
                                    AppData.Hostnames[7] = hostname.Trim();
                                    iCount_Settings += 1;
                                }
                            }
                            else if (chunk.Contains("Hostname8"))
                            {
                                string[] values = chunk.Split('=');
                                if (values.Length == 2)
                                {
                                    string hostname = values[1];
                                    AppData.Hostnames[8] = hostname.Trim();
                                    iCount_Settings += 1;
                                }
                            }
                            else if (chunk.Contains("Hostname9"))
                            {
                                string[] values = chunk.Split('=');
                                if (values.Length == 2)
                                {
                                    string hostname = values[1];
                                    AppData.Hostnames[9] = hostname.Trim();
                                    iCount_Settings += 1;
                                }
                            }

                            iCounter_LineId += 1;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Support.MyException(Support.__FILE__(), Support.__LINE__(), e.Message);
                return 0;
            }
            // A missing file or a file with no recognised lines returns 0, the same value an error
            // returns.
            return iCount_Settings;
        }
    }
}
