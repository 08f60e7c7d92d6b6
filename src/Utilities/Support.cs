/*
 * Connects to the spectrum analyzer through the Rfe library, runs a repeating sweep loop, and
 * turns each sweep into chart data, an averaged trace, a written data file and an upload. The
 * device handle, scan permission flag and trace lists are static state shared with the Models and
 * Charts types. OnLoadRfeModule must run first; OnStartScan then loops until OnStopScan or any
 * failure clears IsPermittedToScan. Helper methods build sample LiveCharts series, show modal
 * error boxes through MsBox, close the app's windows and check for the USB serial driver.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Platform;
using Avalonia.Controls;
using Avalonia.Common;
using Avalonia.Markup.Xaml;
using Avalonia.Styling;
using LiveChartsCore;
using LiveChartsCore.Defaults;
using LiveChartsCore.Kernel.Sketches;
using LiveChartsCore.Measure;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Avalonia;
using LiveChartsCore.SkiaSharpView.Painting;
using LiveChartsCore.SkiaSharpView.Painting.Effects;
using MsBox.Avalonia.Dto;
using MsBox.Avalonia;
using MsBox.Avalonia.Base;
using RFCoordinator.Models;
using Chart = RFCoordinator.Models.Chart;
using RFCoordinator.ViewModels;
using RFCoordinator.Views;
using Rfe;
using Rfe.SpectrumAnalyzer;
using SkiaSharp;
using System.IO.Ports;

namespace RFCoordinator.Utilities
{
    public class Support
    {
        /// <summary>
        /// Counts uploads in this process only; shown in the control panel label after each upload.
        /// </summary>
        private static int CountUploads = 0;
		/// <summary>
		/// Fills the chart with a 50-point random walk; each step moves x by -90..99 and y by
		/// -9000..9999 because the upper bound of Random.Next is exclusive. Only series1 is
		/// assigned to the chart, and the method always returns true.
		/// </summary>
		public static bool ShowSimpleLinesXY(CartesianChart lvChart)
		{
			// A null easing function turns off the chart's animation.
			lvChart.EasingFunction = null;

            ObservablePoint[] arrSeries1 = new ObservablePoint[50];
            Random r = new Random();
            int x = 0;
            int y = 0;
            for (int n = 0; n < 50; n++)
            {
                x += r.Next(-90, 100);
                y += r.Next(-9000, 10000);
                arrSeries1[n] = new ObservablePoint(x, y);
            }

            Point[] arrSeriesAsAvalonia_Points = new Point[50];
            r = new Random();
            x = 0;
            y = 0;
            for (int n = 0; n < 50; n++)
            {
                x += r.Next(-90, 100);
                y += r.Next(-9000, 10000);
                arrSeriesAsAvalonia_Points[n] = new Point(x, y);
            }

            List<Point> series2_as_points = new List<Point>
            {
                new(0, 2.3),
                new(1, 2),
                new(2, 3.1),
                new(3, 1.3),
                new(4, 0.5),
                new(5, 3.8),
                new(6, 7.3),
                new(7, 2.4),
                new(8, 1.2),
                new(9, 0.1)
            };

            LineSeries<ObservablePoint> series1 = new()
            {
                Values = arrSeries1,
            };

            lvChart.Series = new LineSeries<ObservablePoint>[] { series1 };
            return true;
        }
		/// <summary>
		/// Draws a yellow horizontal line at the threshold level from the start to the stop
		/// frequency, plus 8 orange-red dots on that line at random whole-MHz positions.
		/// </summary>
		public static bool ShowThresholdPlusDots(CartesianChart lvChart)
		{
			ObservablePoint[] arrSeries1 = new ObservablePoint[2];
            arrSeries1[0] = new ObservablePoint(RFCoordinator.Models.Settings.CurrentStartFreqMHz, RFCoordinator.Models.Settings.CurrentThresholdDBM);
            arrSeries1[1] = new ObservablePoint(RFCoordinator.Models.Settings.CurrentStopFreqMHz, RFCoordinator.Models.Settings.CurrentThresholdDBM);

            LineSeries<ObservablePoint> series1 = new()
            {
                Values = arrSeries1
            };

            // No fill, markers or smoothing, so the series appears as a plain straight line.
            series1.Fill = null;
            series1.GeometryFill = null;
            series1.GeometryStroke = null;
            series1.GeometrySize = 0;
            series1.LineSmoothness = 0;
            series1.Stroke = new SolidColorPaint(SKColors.Yellow) { StrokeThickness = 1 };

            Random r = new Random();
            ObservableCollection<WeightedPoint> lstDots = new ObservableCollection<WeightedPoint>();
            for (int n = 0; n < 8; n++)
            {
                // Random.Next throws if the start value exceeds the stop value; an X equal to the
                // stop frequency is never produced.
                int x = r.Next((int)RFCoordinator.Models.Settings.CurrentStartFreqMHz.Value, (int)RFCoordinator.Models.Settings.CurrentStopFreqMHz.Value);
                double y = RFCoordinator.Models.Settings.CurrentThresholdDBM;
                int weight = 10;
                lstDots.Add(new WeightedPoint(x, y, weight));
            }

            ScatterSeries<WeightedPoint> series2 = new()
            {
                Values = lstDots,
                GeometrySize = 10,
                MinGeometrySize = 10,
                Fill = new SolidColorPaint(SKColors.OrangeRed)
            };

            lvChart.Series = new ISeries[]
            {
                series1,
                series2
            };

            return true;
        }
		/// <summary>
		/// Overlays random column heights of 0..9 on full-height translucent columns of 10.
		/// IgnoresBarPosition puts both series in the same slot, so each blue bar sits in front of
		/// its grey backdrop.
		/// </summary>
		public static bool ShowVerticalBarsBackground(CartesianChart lvChart)
		{
			int nValues = 50;
			Random r = new Random();
			double[] arrX = new double[nValues];
			double[] arrY = new double[nValues];
			for (int n = 0; n < nValues; n++)
			{
				arrX[n] = 10;
				arrY[n] = r.Next(0, 10);
			}

			ColumnSeries<double> series1 = new()
			{
				IsHoverable = false,
				Values = arrX,
				Stroke = null,
				Fill = new SolidColorPaint(new SKColor(30, 30, 30, 30)),
				IgnoresBarPosition = true
			};

			ColumnSeries<double> series2 = new()
			{
				Values = arrY,
				Stroke = null,
				Fill = new SolidColorPaint(SKColors.CornflowerBlue),
				IgnoresBarPosition = true
			};

			lvChart.Series = new ColumnSeries<double>[]
			{
				series1,
				series2
			};

			// Fixing the Y range at 0..10 makes the backdrop columns fill the full height.
			Axis yAxis = new Axis
			{
				MinLimit = 0,
				MaxLimit = 10
			};

			lvChart.YAxes = new List<Axis> { yAxis };
			return true;
		}
		/// <summary>
		/// Horizontal version of the bar overlay. The Y axis shows only rows 1..5 of the 50, and
		/// zoom and pan on both axes let the user reach the others.
		/// </summary>
		public static bool ShowHorizontalBarsBackground(CartesianChart lvChart)
		{
			int nValues = 50;
			Random r = new Random();
			double[] arrX = new double[nValues];
			double[] arrY = new double[nValues];
			for (int n = 0; n < nValues; n++)
			{
				arrX[n] = 10;
				arrY[n] = r.Next(0, 10);
			}

            RowSeries<double> series1 = new()
			{
				IsHoverable = false,
				Values = arrX,
				Stroke = null,
				Fill = new SolidColorPaint(new SKColor(30, 30, 30, 30)),
				IgnoresBarPosition = true
			};

            RowSeries<double> series2 = new()
			{
				Values = arrY,
				Stroke = null,
				Fill = new SolidColorPaint(SKColors.CornflowerBlue),
				IgnoresBarPosition = true
			};

			lvChart.Series = new RowSeries<double>[]
			{
				series1,
				series2
			};

            lvChart.ZoomMode = ZoomAndPanMode.Both;

            Axis xAxis = new Axis
            {
                MinLimit = 0,
                MaxLimit = 10
            };
            Axis yAxis = new Axis
			{
				MinLimit = 1,
				MaxLimit = 5
			};

			lvChart.XAxes = new List<Axis> {xAxis};
			lvChart.YAxes = new List<Axis> {yAxis};
			return true;
		}

        public static RectangularSection[] Sections { get; set; } = Array.Empty<RectangularSection>();

        /// <summary>
        /// Shared device handle, set by OnLoadRfeModule and read by every device call below; it
        /// stays null until a connection succeeds.
        /// </summary>
        public static RfExplorer? OurRfExplorer { get; set; }

        /// <summary>
        /// Contains no await, so it runs synchronously. On Windows it connects without arguments.
        /// On macOS it first tries the serial drivers that were found, then falls back to a plain
        /// connect. On any other system the handle is left as it was. Returns false when no device
        /// is held.
        /// </summary>
        public static async Task<bool> OnLoadRfeModule()
        {
            if (RFCoordinator.Models.AppData.OurOperatingSystemType == OperatingSystemType.WinNT)
            {
                OurRfExplorer = RfExplorer.Connect();
            }
            else if (RFCoordinator.Models.AppData.OurOperatingSystemType == OperatingSystemType.OSX)
            {
                string strDriversFound = "";
                USBSerialDriver.CheckLoadedSerialDrivers(ref strDriversFound);
                OurRfExplorer = Rfe.SpectrumAnalyzer.RfExplorer.Connect(strDriversFound);
                if (OurRfExplorer == null)
                    OurRfExplorer = Rfe.SpectrumAnalyzer.RfExplorer.Connect();
            }
            if (null == OurRfExplorer)
            {
                return false;
            }

            // Copies the device's identity, frequency limits, sweep point count and mode into the
            // static Device model for the rest of the UI.
            RFCoordinator.Models.Device.RadioModule = OurRfExplorer.ActiveRadioModule.Model.Name();
            RFCoordinator.Models.Device.SerialNumber = OurRfExplorer.SerialNumber;
            RFCoordinator.Models.Device.MinFrequencyMHz = OurRfExplorer.ActiveRadioModule.Model.MinFreq().MHzDouble;
            RFCoordinator.Models.Device.MaxFrequencyMHz = OurRfExplorer.ActiveRadioModule.Model.MaxFreq().MHzDouble;
            Device.SweepPoints = OurRfExplorer.Config.SweepPoints;
            Device.Mode = OurRfExplorer.Config.Mode.ToString();

            // Adjust Frequency settings (if necessary) as allowed by the RF Explorer's Min/Max Capability
            if ((470.0 >= RFCoordinator.Models.Device.MinFrequencyMHz) && (600.0 <= RFCoordinator.Models.Device.MaxFrequencyMHz))
            {
                // The device covers 470..600 MHz, so that band is used. A device covering
                // 2350..2550 MHz would instead get 2350 to 2410 MHz, its minimum plus 60.
                RFCoordinator.Models.Settings.CurrentStartFreqMHz = 470.0;
                RFCoordinator.Models.Settings.CurrentStopFreqMHz = 600.0;
            }
            else
            {
                RFCoordinator.Models.Settings.CurrentStartFreqMHz = RFCoordinator.Models.Device.MinFrequencyMHz;
                RFCoordinator.Models.Settings.CurrentStopFreqMHz = RFCoordinator.Models.Settings.CurrentStartFreqMHz + 60.0;
            }
            return true;
        }

        /// <summary>
        /// An argument of 0 turns the device LCD off; any other value turns it on. Returns false
        /// with no device or when the call throws.
        /// </summary>
        public static async Task<bool> RfExplorer_LcdOnOff(int iOnOff)
		{
			try
			{
				if (OurRfExplorer == null) return false;

				if (iOnOff == 0)
					OurRfExplorer.LcdOff();
				else
					OurRfExplorer.LcdOn();
			}
			catch (Exception ex)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Tunes the device to the requested span and returns, through the ref parameters, the
		/// start, stop and step that the device config reports afterwards. Every failure reports
		/// through MyException and clears IsPermittedToScan, which ends the scan loop.
		/// </summary>
		public static bool RfExplorer_SetSubscanStartStop(double dStartFreqMHz, double dStopFreqMHz, ref double dActualStartMHz, ref double dActualStopMHz, ref double dActualStepMHz)
		{
			try
			{
				if (null == OurRfExplorer) return false;

				if (RFCoordinator.Models.AppData.IsPermittedToScan == false)
					return false;

                // The cast truncates toward zero; for example, 470.5 MHz becomes 470500000 Hz.
                ulong ulStartFreqHz = (ulong)(dStartFreqMHz * 1e6);
				ulong ulStopFreqHz = (ulong)(dStopFreqMHz * 1e6);

				OurRfExplorer.SetStartStop(ulStartFreqHz, ulStopFreqHz);

				// The config is read back after SetStartStop so callers build frequencies from the
				// device's values, not the requested ones.
				Config config = OurRfExplorer.Config;
				dActualStartMHz = config.Start.MHzDouble;
				dActualStopMHz = config.Stop.MHzDouble;
				dActualStepMHz = config.Step.MHzDouble;
			}
			catch (ArgumentException ex)
			{
				MyException(__FILE__(), __LINE__(), ex.Message);
				RFCoordinator.Models.AppData.IsPermittedToScan = false;
				return false;
			}
			catch (NullReferenceException ex)
			{
				MyException(__FILE__(), __LINE__(), ex.Message);
				RFCoordinator.Models.AppData.IsPermittedToScan = false;
				return false;
			}
			catch (IOException ex)
			{
				MyException(__FILE__(), __LINE__(), ex.Message);
				RFCoordinator.Models.AppData.IsPermittedToScan = false;
				return false;
			}
			catch (TimeoutException ex)
			{
				MyException(__FILE__(), __LINE__(), ex.Message);
				RFCoordinator.Models.AppData.IsPermittedToScan = false;
				return false;
			}
			catch (InvalidOperationException ex)
			{
				MyException(__FILE__(), __LINE__(), ex.Message);
				RFCoordinator.Models.AppData.IsPermittedToScan = false;
				return false;
			}
			catch (Exception ex)
			{
				MyException(__FILE__(), __LINE__(), ex.Message);
				RFCoordinator.Models.AppData.IsPermittedToScan = false;
				return false;
			}
			return true;
		}

		/// <summary>
		/// Builds a message with blank lines between the three troubleshooting items, then waits
		/// for the box. Pressing Ok closes the main window.
		/// </summary>
		public static async Task ErrorMessage_RFExplorer_CouldNotConnect()
		{
			string strNewLine = System.Environment.NewLine;
			string strMessage = "The application failed to detect an RF Explorer device -- the most common causes are mentioned below...";
			string strUSB = $"(1) Please check that the Silicon Labs USB driver is properly installed. The latest CP210x VCP Windows and Mac OSX drivers can be downloaded from here:{strNewLine}https://www.silabs.com/developers/usb-to-uart-bridge-vcp-drivers?tab=downloads";
			string strCable = "(2) Please try a different USB cable -- they are not all created equal.  An RF Explorer device requires that a cable support BOTH power and data.  This is the most common problem.";
			string strBaud = "(3) Using the built-in LCD Menu, check that the baud rate is set to 500 Kbps (and not 2.4 Kbps).";
			string strBody = $"{strNewLine}{strMessage}{strNewLine}{strNewLine}{strUSB}{strNewLine}{strNewLine}{strCable}{strNewLine}{strNewLine}{strBaud}{strNewLine}";
			await MyMessageBox_WithExit("CONNECTION FAILED", strBody, 500, 800);
		}

		/// <summary>
		/// Shows the reported sweep step count against the expected 112. Ok closes the main window.
		/// </summary>
		public static async Task ErrorMessage_RFExplorer_InvalidSweepSteps(int iSweepSteps)
		{
			string strNewLine = System.Environment.NewLine;
			string strMessage = $"There should be 112 sweep steps per scan -- however, your device reports {iSweepSteps}.";
			string strCable = "Please check 'Sweep Points' using the RF Explorer for Windows application.";
			string strBody = $"{strNewLine}{strMessage}{strNewLine}{strNewLine}{strCable}{strNewLine}";
			await MyMessageBox_WithExit("INVALID SWEEP STEPS", strBody, 500, 800);
		}

		/// <summary>
		/// Connects, reads several device properties and waits for one sweep. It then registers a
		/// callback that closes every window and exits the process on the next sweep. The endless
		/// loop keeps the method from returning until that happens.
		/// </summary>
		public static void OnTestRFE()
		{
			using (var rfe = RfExplorer.Connect())
			{
				if (rfe == null)
					return;
				var radio = rfe.ActiveRadioModule;
				var model = radio.Model;
				var config = rfe.Config;
				var rbw = config.Rbw;
				var dspMode = rfe.DspMode;
				var inputStage = rfe.InputStage;
				var trackingStatus = rfe.TrackingStatus;

				using (var sweep = rfe.WaitForNextSweep()) { }

				using (var sweep = rfe.GetSweep())
				{
					rfe.SetSweepCallback(sweep =>
					{
						CloseAllWindows();
						System.Environment.Exit(0);
					});

					while (true) { }
				}
			}
		}

		/// <summary>
		/// Replaces the trace with the built-in demo data and draws it. Each dataX index must have
		/// a matching dataY entry.
		/// </summary>
		public static void OnTestDemoScan()
		{
			try
			{
				RFCoordinator.Models.AppData.IsPermittedToScan = true;
				RFCoordinator.Models.Chart.TraceFrequenciesMHz.Clear();
				RFCoordinator.Models.Chart.TraceAmplitudesDBM.Clear();

				int nFreqValues = RFCoordinator.Models.DemoData_470x600.dataX.Length;
				for (int n = 0; n < nFreqValues; n++)
				{
					Models.Chart.TraceFrequenciesMHz.Add(RFCoordinator.Models.DemoData_470x600.dataX[n]);
					Models.Chart.TraceAmplitudesDBM.Add(Models.DemoData_470x600.dataY[n]);
				}

				Charts.ShowSpectrumTrace(MainWindow.OurSpectrumChart);
			}
			catch (Exception ex)
			{
				MyException(__FILE__(), __LINE__(), ex.Message);
				return;
			}
			return;
		}

		/// <summary>
		/// Returns null when scanning is not permitted or a call fails, and clears the permission
		/// on failure. A sweep is copied only if its length equals MAX_SUBSCAN_SIZE; otherwise an
		/// empty subscan is still added to Scan.Subscans and returned.
		/// </summary>
		public static Subscan? GetSubscan_Real(double dStartFreqMHz, double dStopFreqMHz)
		{
			try
			{
				if (RFCoordinator.Models.AppData.IsPermittedToScan == false)
					return null;

				double dActualStartMHz = 0.0;
				double dActualStopMHz = 0.0;
				double dActualStepMHz = 0.0;
				RfExplorer_SetSubscanStartStop(dStartFreqMHz, dStopFreqMHz, ref dActualStartMHz, ref dActualStopMHz, ref dActualStepMHz);

				Subscan subscan = new Subscan();

				using (var sweep = OurRfExplorer.WaitForNextSweep())
				{
					int nSweepSteps = sweep.AmplitudesDbm.Length;

					if (Subscan.MAX_SUBSCAN_SIZE == nSweepSteps)
					{
						for (int n = 0; n < nSweepSteps; n++)
						{
							subscan.ulStartFreqHz = (ulong)(dActualStartMHz * 1000000.0);
							subscan.ulStopFreqHz = (ulong)(dActualStopMHz * 1000000.0);
							// Frequencies are rebuilt from the actual start and step. With a start
							// of 470 and a step of 0.5, point n = 2 is 471.0 MHz.
							subscan.FrequenciesMHz.Add(dActualStartMHz + (n * dActualStepMHz));
							subscan.AmplitudesDBM.Add((double)sweep.AmplitudesDbm[n]);
						}
					}
				}

				Scan.Subscans.Add(subscan);

				return subscan;
			}
			catch (ArgumentException ex)
			{
				MyException(__FILE__(), __LINE__(), ex.Message);
				RFCoordinator.Models.AppData.IsPermittedToScan = false;
				return null;
			}
			catch (NullReferenceException ex)
			{
				MyException(__FILE__(), __LINE__(), ex.Message);
				RFCoordinator.Models.AppData.IsPermittedToScan = false;
				return null;
			}
			catch (IOException ex)
			{
				MyException(__FILE__(), __LINE__(), ex.Message);
				RFCoordinator.Models.AppData.IsPermittedToScan = false;
				return null;
			}
			catch (TimeoutException ex)
			{
				// Timeouts get their own message box instead of the generic one.
				string strMsg = $"File: {__FILE__()} Line: {__LINE__()} Error: {ex.Message}" + "\n\n" + "The USB port may have lost power. Please adjust System Settings to ensure the system does NOT power-off and the display remains ON.";
				MyMessageBox("TIMEOUT ERROR", strMsg, 500, 800);
				RFCoordinator.Models.AppData.IsPermittedToScan = false;
				return null;
			}
			catch (InvalidOperationException ex)
			{
				MyException(__FILE__(), __LINE__(), ex.Message);
				RFCoordinator.Models.AppData.IsPermittedToScan = false;
				return null;
			}
			catch (Exception ex)
			{
				MyException(__FILE__(), __LINE__(), ex.Message);
				RFCoordinator.Models.AppData.IsPermittedToScan = false;
				return null;
			}
		}

        /// <summary>
        /// Runs as fire-and-forget from the UI. It resets all trace state, then repeats full passes
        /// until IsPermittedToScan is false or the licensing check fails. The delays yield to the
        /// UI thread between device calls and redraws.
        /// </summary>
        public static async void OnStartScan()
		{
			RFCoordinator.Models.AppData.IsPermittedToScan = true;
			Scan.Subscans.Clear();
			Chart.TraceFrequenciesMHz.Clear();
			Chart.TraceAmplitudesDBM.Clear();
			Chart.AveragedFrequenciesMHz.Clear();
			Chart.AveragedTraceAmplitudesDBM.Clear();
			Chart.PrevTraces_AmplitudesDBM.Clear();
            RFCoordinator.Models.Subscan.Autoscale_MinY = Subscan.Defaultscale_MinY;
            RFCoordinator.Models.Subscan.Autoscale_MaxY = Subscan.Defaultscale_MaxY;
            Charts.ShowEmptyChart(MainWindow.OurSpectrumChart, true);

            // With one subscan, pass nx = 0 covers exactly the current start-to-stop span, for
            // example 470 to 600 MHz with a step of interest of 130.
            int iNSubscans = 1;

            while (true)
			{
				if (RFCoordinator.Models.AppData.IsPermittedToScan == false)
					break;

				await Task.Delay(Subscan.UI_DELAY_MSEC);

				int idxAccumulator = 0;
				Subscan.Count_Accumulator = 0;
				// GetSubscan_Real appends to Scan.Subscans, so the list is cleared each pass to
				// hold only this pass's subscans.
				Scan.Subscans.Clear();

				for (int nx = 0; nx < iNSubscans; nx++)
				{
					if (RFCoordinator.Models.AppData.IsPermittedToScan == false)
						break;

					await Task.Delay(Subscan.UI_DELAY_MSEC);

                    double nStepMHzOfInterest = (double)(Settings.CurrentStopFreqMHz - Settings.CurrentStartFreqMHz);
					double nStartFreqMHz = (double)(Settings.CurrentStartFreqMHz + (nx * nStepMHzOfInterest));
					double nStopFreqMHz = nStartFreqMHz + nStepMHzOfInterest;

					Subscan subscan = GetSubscan_Real(nStartFreqMHz, nStopFreqMHz);

					// GetSubscan_Real clears the flag whenever it returns null, so this check
					// comes before the subscan is used.
					if (RFCoordinator.Models.AppData.IsPermittedToScan == false)
						break;

					await Task.Delay(Subscan.UI_DELAY_MSEC);

					for (int n = 0; n < subscan.FrequenciesMHz.Count; n++)
					{
						// Subscans are laid end to end in the shared accumulators; the next one
						// starts at idxAccumulator.
						Subscan.AccumulatorX[n + idxAccumulator] = subscan.FrequenciesMHz[n];
						Subscan.AccumulatorY[n + idxAccumulator] = subscan.AmplitudesDBM[n];
					}

					idxAccumulator += subscan.FrequenciesMHz.Count;
					Subscan.Count_Accumulator = idxAccumulator;

					await Charts.UpdateSpectrumTraceChart(MainWindow.OurSpectrumChart, false, false, true);
					await Task.Delay(Subscan.UI_DELAY_MSEC);
				}

				if (RFCoordinator.Models.AppData.IsPermittedToScan == false)
					break;

				// MIDDLE of all SUBSCANS -------------------------
				Chart.TraceFrequenciesMHz.Clear();
				Chart.TraceAmplitudesDBM.Clear();

				foreach (Subscan subscan in RFCoordinator.Models.Scan.Subscans)
				{
					foreach (double dFreq in subscan.FrequenciesMHz)
					{
						Chart.TraceFrequenciesMHz.Add(dFreq);
					}

					foreach (double dAmplitude in subscan.AmplitudesDBM)
					{
						Chart.TraceAmplitudesDBM.Add(dAmplitude);
					}
				}

				// Keeps a rolling window of at most NTraceIterations traces by dropping the oldest
				// before the newest is added.
				if (Chart.PrevTraces_AmplitudesDBM.Count >= Chart.NTraceIterations)
				{
					Chart.PrevTraces_AmplitudesDBM.RemoveAt(0); // Remove the oldest TraceY so you can 
				}
				// This must run before ComputeAveragedTraceAmplitudes, because the average reads
				// this list and is expected to include the latest trace.
				Chart.PrevTraces_AmplitudesDBM.Add(Chart.TraceAmplitudesDBM.ToArray());  // Add latest trace set

				// A sweep of another size than 112 leaves the trace empty, and the scale as it was.
				if (Subscan.ApplyAutoscaling && Chart.TraceAmplitudesDBM.Count > 0)
				{
					// The top of the scale never drops below threshold + 10. With a peak of -60
					// and a threshold of -80, max(-60, -70) gives -60.
					RFCoordinator.Models.Subscan.Autoscale_MaxY = Math.Max(Chart.TraceAmplitudesDBM.Max(x => x), Settings.CurrentThresholdDBM + 10.0);
				}


				// The averaged frequencies are a copy, so later clears of the trace list leave
				// them intact.
				Chart.AveragedFrequenciesMHz = new List<double>(Chart.TraceFrequenciesMHz);
				Chart.AveragedTraceAmplitudesDBM = ComputeAveragedTraceAmplitudes();

				// BOTTOM of all SUBSCANS -------------------------
				await Charts.UpdateSpectrumTraceChart(MainWindow.OurSpectrumChart, false, false, true);

				// WRITE -------------------------
				await ScanData.Write((double)Settings.CurrentStartFreqMHz, (double)Settings.CurrentStopFreqMHz, Chart.AveragedFrequenciesMHz, Chart.AveragedTraceAmplitudesDBM, Chart.AveragedTraceAmplitudesDBM.Count );

				// A serial number shorter than 6 characters stops the loop for good and closes
				// every window.
				if (Avalonia.Common.Licensor.AssociatedSerialNumber.Length < 6)
				{
					string strMsg = $"ERROR: File:{__FILE__()}, Line{__LINE__()}, Message: {"Poorly formatted or invalid serial number."}";
					var msgBox = MsBox.Avalonia.MessageBoxManager.GetMessageBoxStandard("LICENSING ERROR", strMsg);
					await msgBox.ShowWindowAsync();
					CloseAllWindows();
					return;
				}

				// The object name is built from the license key and serial number, so each device
				// uploads under one fixed name.
				string strObjectName = $"{Avalonia.Common.Licensor.AssociatedLicenseKey}.{Avalonia.Common.Licensor.AssociatedSerialNumber}.DATA.csv";
				// The data file is uploaded only when no object with this name exists yet; the
				// counter and label change only on an upload.
				bool bExists_DATA = await MyFTP.DoesFileExist(strObjectName);
				if (false == bExists_DATA)
				{
					await MyFTP.UploadFileAsync(RFCoordinator.Models.AppData.Filename_DATA, strObjectName);
					CountUploads++;

					NameScopeExtensions.Find<Label>(MainWindowViewModel._ourControlPanel, "lblCountUploads").Content = $"# Uploads: {CountUploads}";
				}
			}
		}

		/// <summary>
		/// The loop sees the cleared flag only at its next check, so any sweep already running
		/// finishes first.
		/// </summary>
		public static void OnStopScan()
		{
			RFCoordinator.Models.AppData.IsPermittedToScan = false;
		}

		/// <summary>
		/// Averages each frequency point over the stored traces in PrevTraces_AmplitudesDBM. Every
		/// stored array must be at least as long as the current trace.
		/// </summary>
		public static List<double> ComputeAveragedTraceAmplitudes()
		{
			/* Get the 'raw' data
			Sample RAW Data: 
				Trace   Freq   DBM
				1   	462	   -78
				2   	462	   -89
				3   	462	   -29
				1	   	463	   -50
				2	   	463	   -100
				3	   	463	   -100

			* Perform Average, i.e. we want to average all three instances of
				"X    462   -_dB"
				"X    463   -_dB"
				etc.
				So, for each "Freq" group, compute -(Sum -dB) / N
			*/
			List<double> lstComputedAmplitudes = new List<double>();
			int nIterations = Chart.PrevTraces_AmplitudesDBM.Count;
			switch (nIterations)
			{
				// With zero or one stored trace, there is nothing to average, so a copy of the
				// current trace is returned.
				case 0:
					lstComputedAmplitudes = new List<double>(Chart.TraceAmplitudesDBM);
					break;
				case 1:
					lstComputedAmplitudes = new List<double>(Chart.TraceAmplitudesDBM);
					break;
				default:
					int n = Chart.TraceAmplitudesDBM.Count;
					lstComputedAmplitudes = new List<double>(Chart.TraceAmplitudesDBM);
					for (int y = 0; y < n; y++)
					{
						double sum = 0.0;
						for (int x = 0; x < nIterations; x++)
						{
							sum += Chart.PrevTraces_AmplitudesDBM[x][y];
						}
						// For index y, the values -78, -89 and -29 in three traces average to -196
						// / 3 ≈ -65.33.
						lstComputedAmplitudes[y] = sum / nIterations;
					}
					break;
			}
			return lstComputedAmplitudes;
		}

		/// <summary>
		/// The tolerance is inclusive: 1.05 against 1.0 with epsilon 0.1 gives true. This is an
		/// instance method, unlike the rest of the class.
		/// </summary>
		public bool AreSimilar(double dActual, double dExpected, double dEpsilon)
		{
			if (Math.Abs(dActual - dExpected) <= dEpsilon)
				return true;
			return false;
		}

		/// <summary>
		/// On Windows, it searches driverquery output for the driver name. On macOS, it searches a
		/// listing of /dev for the serial device node. Other systems and any exception give false.
		/// </summary>
		public static bool CheckDriverInstalled_Silabs()
		{
			bool bInstalled = false;
			try
			{
				if (RFCoordinator.Models.AppData.OurOperatingSystemType == OperatingSystemType.WinNT)
				{
					using Process process = Process.Start(new ProcessStartInfo
					{
						FileName = "driverquery.exe",
						RedirectStandardOutput = true,   //This makes the Process capable of being redirected
						UseShellExecute = false,
						CreateNoWindow = true,
						WindowStyle = ProcessWindowStyle.Hidden
					});
					if (process != null)
					{
						// Reading all output before WaitForExit keeps a full output pipe from
						// blocking the child process.
						string strResults = process.StandardOutput.ReadToEnd();
						process.WaitForExit();
						if (strResults.Contains("silabser"))
						{
							bInstalled = true;
						}
					}
				}
				else if (RFCoordinator.Models.AppData.OurOperatingSystemType == OperatingSystemType.OSX)
				{
					using Process process = Process.Start(new ProcessStartInfo
					{
						FileName = "ls",
						Arguments = "-al /dev",
						RedirectStandardOutput = true,   //This makes the Process capable of being redirected
						UseShellExecute = false,
						CreateNoWindow = true,
						WindowStyle = ProcessWindowStyle.Hidden
					});
					if (process != null)
					{
						string strResults = process.StandardOutput.ReadToEnd();
						process.WaitForExit();
						if (strResults.Contains("tty.SLAB_USB"))
						{
							bInstalled = true;
						}
					}
				}
			}

			catch (Exception ex)
			{
				MyException(__FILE__(), __LINE__(), ex.Message);
				return false;
			}
			return bInstalled;
		}

		/// <summary>
		/// Status is set to -1 before the window is shown, so any later change by the connect
		/// window ends the one-second polling loop.
		/// </summary>
		public static async Task OnTestConnect()
		{
			var connectWindow = new ConnectWindow();
			connectWindow.DataContext = Models.AppData.m_ConnectViewModel;
			Models.AppData.m_ConnectWindow = connectWindow;

			RFCoordinator.Models.AppData.ConnectStatus = -1;
			connectWindow.Show();
			do
			{
                await Task.Delay(1000);

            } while (-1 == RFCoordinator.Models.AppData.ConnectStatus);
        }

        /// <summary>
        /// Closes each tracked window only if it exists and is visible.
        /// </summary>
        public static void CloseAllWindows()
		{
			if ((Models.AppData.m_MainWindow != null) && (Models.AppData.m_MainWindow.IsVisible))
				Models.AppData.m_MainWindow.Close();

			if ((Models.AppData.m_AboutBox != null) && ((Models.AppData.m_AboutBox.IsVisible)))
				Models.AppData.m_AboutBox.Close();

			if ((Models.AppData.m_ConnectWindow != null) && ((Models.AppData.m_ConnectWindow.IsVisible)))
				Models.AppData.m_ConnectWindow.Close();

			if ((Models.AppData.m_LicenseWindow != null) && ((Models.AppData.m_LicenseWindow.IsVisible)))
				Models.AppData.m_LicenseWindow.Close();

			if ((Models.AppData.m_SerialWindow != null) && ((Models.AppData.m_SerialWindow.IsVisible)))
				Models.AppData.m_SerialWindow.Close();

			if ((Models.AppData.m_VersionWindow != null) && ((Models.AppData.m_VersionWindow.IsVisible)))
				Models.AppData.m_VersionWindow.Close();
		}
        public static ISeries[] Series { get; set; } = Array.Empty<ISeries>();

        /// <summary>
        /// The CallerLineNumber attribute fills in the line of the call site when no argument is
        /// passed.
        /// </summary>
        public static int __LINE__([CallerLineNumber] int lineNumber = 0)
		{
			return lineNumber;
		}

		/// <summary>
		/// The CallerFilePath attribute fills in the call site's source path when no argument is
		/// passed.
		/// </summary>
		public static string __FILE__([CallerFilePath] string fileName = "")
		{
			return fileName;
		}

		/// <summary>
		/// Being async void, it returns to the caller before the box closes. The box is modal over
		/// the main window, and its height is capped at half of maxHeight; with no main window it
		/// breaks into the debugger instead.
		/// </summary>
		public static async void MyMessageBox(string strTitle, string strMessage, int maxWidth = 500, int maxHeight = 800)
		{
			try
			{
				var sboxParams = new MessageBoxStandardParams
				{
					ButtonDefinitions = MsBox.Avalonia.Enums.ButtonEnum.Ok,
					ContentTitle = strTitle,
					ContentMessage = strMessage,
					Icon = MsBox.Avalonia.Enums.Icon.Error,
					WindowStartupLocation = WindowStartupLocation.CenterOwner,
					CanResize = false,
					MaxWidth = maxWidth,
					MaxHeight = maxHeight / 2,
					SizeToContent = SizeToContent.WidthAndHeight,
					ShowInCenter = true,
					Topmost = true,
				};
				var box = MsBox.Avalonia.MessageBoxManager.GetMessageBoxStandard(sboxParams);
				if (Models.AppData.m_MainWindow != null)
					await box.ShowWindowDialogAsync(Models.AppData.m_MainWindow);
				else
					Debugger.Break();
			}
			catch (Exception ex)
			{
				Debugger.Break();
			}
		}

		public static async Task MyMessageBox_WithExit(string strTitle, string strMessage, int maxWidth = 500, int maxHeight = 800)
		{
			try
			{
				var sboxParams = new MessageBoxStandardParams
				{
					ButtonDefinitions = MsBox.Avalonia.Enums.ButtonEnum.Ok,
					ContentTitle = strTitle,
					ContentMessage = strMessage,
					Icon = MsBox.Avalonia.Enums.Icon.Error,
					WindowStartupLocation = WindowStartupLocation.CenterOwner,
					CanResize = false,
					MaxWidth = maxWidth,
					MaxHeight = maxHeight / 2,
					SizeToContent = SizeToContent.WidthAndHeight,
					ShowInCenter = true,
					Topmost = true,
				};
				// Ok is the only button, so closing the box with Ok closes the main window and
				// ends the app.
				var result = await MsBox.Avalonia.MessageBoxManager.GetMessageBoxStandard(sboxParams).ShowWindowDialogAsync(Models.AppData.m_MainWindow);
				if (result == MsBox.Avalonia.Enums.ButtonResult.Ok)
				{
					Models.AppData.m_MainWindow.Close();
				}
			}
			catch (Exception ex)
			{
				Debugger.Break();
			}
		}

		/// <summary>
		/// Puts the file, line and message on separate lines; display does not block the caller.
		/// </summary>
		public static void MyException(string strFile, int iLine, string strException)
		{
			string strMessage = $"File: {strFile}, \nLine: {iLine}, \nError: {strException}";
			MyMessageBox("INTERNAL ERROR", strMessage, 500, 800);
		}

		/// <summary>
		/// Returns the X of the first point, which is the minimum only when the points are stored
		/// in ascending X. Returns -1 for an empty series or one whose Values is not an
		/// ObservableCollection of WeightedPoint.
		/// </summary>
		public static double DotSeries_GetMinX(ISeries dotSeries)
		{
			double dX = -1.0;
			try
			{
				int nPoints = ((ObservableCollection<WeightedPoint>)dotSeries.Values).Count();
				if (nPoints < 1)
				{
					return dX;
				}
				dX = ((ObservableCollection<WeightedPoint>)dotSeries.Values).ElementAt(0).X.Value;
			}
			catch (Exception e)
			{
				Console.WriteLine(e);
				dX = -1.0;  // Not Found
			}
			return dX;
		}

		/// <summary>
		/// Returns the X of the last point, under the same ordering and -1 rules as
		/// DotSeries_GetMinX.
		/// </summary>
		public static double DotSeries_GetMaxX(ISeries dotSeries)
		{
			double dX = -1.0;
			try
			{
				int nPoints = ((ObservableCollection<WeightedPoint>)dotSeries.Values).Count();
				if (nPoints < 1)
				{
					return dX;
				}
				dX = ((ObservableCollection<WeightedPoint>)dotSeries.Values).ElementAt(nPoints - 1).X.Value;
			}
			catch (Exception e)
			{
				Console.WriteLine(e);
				dX = -1.0;  // Not Found
			}
			return dX;
		}

		/// <summary>
		/// Maps -120 dBm to 0 and 0 dBm to 100 on a linear scale; -60 gives 50. Values outside that
		/// range are not clamped.
		/// </summary>
		public static double ComputeRescaledAmplitude(double xDBM)
		{
			return ((xDBM - (-120.0)) / 120.0) * 100.0;
		}
    }
}
