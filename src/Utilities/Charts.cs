/*
 * Draws spectrum and heat-map views on an Avalonia CartesianChart with LiveCharts.
 * PrepSpectrumChart sets the dark background and replaces both axes, taking frequency limits from
 * Models.Settings and amplitude limits from Models.Subscan. The spectrum methods call it first and
 * then replace the chart's Series with point arrays copied from the shared lists in Models.Chart
 * and Models.Subscan. Those methods catch exceptions and report them through Support.MyException;
 * the bool-returning ones then return false. ShowHeatMap fills a grid with random weights and does
 * not touch the axes.
 */
using LiveChartsCore;
using LiveChartsCore.Defaults;
using LiveChartsCore.Drawing;
using LiveChartsCore.Kernel.Sketches;
using LiveChartsCore.Measure;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Avalonia;
using LiveChartsCore.SkiaSharpView.Painting;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace RFCoordinator.Utilities
{
    public class Charts
    {

        /// <summary>
        /// Fills the chart with a 100 by 100 heat map of random weights and always returns true; it
        /// has no exception handling, so any failure reaches the caller.
        /// </summary>
        public static bool ShowHeatMap(CartesianChart lvChart)
        {

            // The three colors are the heat map's gradient stops, ordered from the lowest weight
            // to the highest.
            var series = new HeatSeries<WeightedPoint>
            {
               HeatMap = new[]
                {
                    new SKColor(255, 241, 118).AsLvcColor(),
                    SKColors.DarkSlateGray.AsLvcColor(),
                    SKColors.Blue.AsLvcColor()
                }
            };

            // One slot per grid cell; c runs from 0 to 9999 in row order, so cell j=2, k=5 lands
            // at index 2*100+5 = 205.
            var data = new WeightedPoint[100 * 100];
            var rnd = new Random();
            int j = 0, k = 0, i = 0, c = 0;
            for (j = 0; j < 100; j++)
            {
                for (k = 0; k < 100; k++)
                {
                    // Random.Next excludes its upper bound, so weights range from 100 to 299.
                    i = rnd.Next(100, 300);
                    data[c++] = new WeightedPoint(j, k, i);
                }
            }

            series.Values = data;
            // Zero padding makes neighbouring cells touch, so no gaps appear between them.
            series.PointPadding = new LiveChartsCore.Drawing.Padding(0, 0, 0, 0);

            lvChart.Series = new[] { series };
            return true;
        }



        static private Func<double, string> formatFuncX = (x) => string.Format("{0:0.000}", x);

        static readonly SKColor s_gray = new(195, 195, 195);
        static readonly SKColor s_gray1 = new(160, 160, 160);
        static readonly SKColor s_gray2 = new(90, 90, 90);
        static readonly SKColor s_dark3 = new(60, 60, 60);
        static readonly SKColor s_crosshair = new(255, 171, 145);


        /// <summary>
        /// Rebuilds the axes, then shows those of the accumulated scans, the latest sweep and the
        /// averaged sweep that are asked for; nothing in this method is awaited, so it runs to
        /// completion synchronously. Exceptions are reported through Support and not rethrown.
        /// </summary>
        public static async System.Threading.Tasks.Task UpdateSpectrumTraceChart(CartesianChart lvChart, bool bShowAccumulatingSubscans, bool bShowLastTrace, bool bShowAverageTrace)
        {
            try
            {

                // The axes are rebuilt first so that the limits reflect the current frequency span
                // and scaling mode before the new series are shown.
                Charts.PrepSpectrumChart(lvChart);

                {
                    // All three series objects are always created, but a flag only decides whether
                    // its series is filled and whether it is placed on the chart below.
                    LineSeries<ObservablePoint> ptAccDots = new LineSeries<ObservablePoint> { };
                    if (bShowAccumulatingSubscans)
                    {
                        int nAccCount = RFCoordinator.Models.Subscan.Count_Accumulator;
                        var pts = new ObservablePoint[nAccCount];
                        for (int i = 0; i < nAccCount; i++)
                        {
                            // The accumulator X and Y arrays are paired by index, so both must
                            // hold at least Count_Accumulator entries; a shorter array throws, and
                            // the catch below reports the error.
                            pts[i] = new ObservablePoint(RFCoordinator.Models.Subscan.AccumulatorX[i], RFCoordinator.Models.Subscan.AccumulatorY[i]);
                        }

                        ptAccDots.Values = pts;
                        ptAccDots.Fill = null;
                        ptAccDots.GeometryFill = new SolidColorPaint(Charts.s_gray1);
                        ptAccDots.GeometryStroke = null;
                        ptAccDots.GeometrySize = 3;
                        // An empty tooltip label keeps the dots out of the hover tooltip.
                        ptAccDots.YToolTipLabelFormatter = (chartPoint) => { return ""; };
                        // A transparent stroke hides the joining line, so only the dots are drawn.
                        ptAccDots.Stroke = new SolidColorPaint(SKColors.Transparent) { StrokeThickness = 1 };
                    }

                    LineSeries<ObservablePoint> ptLast = new LineSeries<ObservablePoint> { };
                    if (bShowLastTrace)
                    {
                        int nLastCount = RFCoordinator.Models.Chart.TraceFrequenciesMHz.Count;
                        var pts = new ObservablePoint[nLastCount];
                        for (int i = 0; i < nLastCount; i++)
                        {
                            // Frequency and amplitude lists are paired by index, so the amplitude
                            // list must be at least as long as the frequency list.
                            pts[i] = new ObservablePoint(RFCoordinator.Models.Chart.TraceFrequenciesMHz[i], RFCoordinator.Models.Chart.TraceAmplitudesDBM[i]);
                        }

                        ptLast.Values = pts;
                        ptLast.Fill = null;
                        ptLast.GeometryFill = null;
                        ptLast.GeometryStroke = null;
                        ptLast.YToolTipLabelFormatter = (chartPoint) => { return ""; };
                    }

                    LineSeries<ObservablePoint> ptAvg = new LineSeries<ObservablePoint>();
                    if (bShowAverageTrace)
                    {
                        int nAvgCount = RFCoordinator.Models.Chart.TraceFrequenciesMHz.Count;
                        var pts = new ObservablePoint[nAvgCount];
                        for (int i = 0; i < nAvgCount; i++)
                        {
                            pts[i] = new ObservablePoint(RFCoordinator.Models.Chart.AveragedFrequenciesMHz[i], RFCoordinator.Models.Chart.AveragedTraceAmplitudesDBM[i]);
                        }

                        ptAvg.Values = pts;
                        ptAvg.Fill = null;
                        ptAvg.GeometryFill = null;
                        ptAvg.GeometryStroke = null;
                        // Only the averaged trace gives a tooltip: X (frequency) with two
                        // decimals, then Y (amplitude) with none, so a point at 470.125 MHz and
                        // -72.4 dBm reads "470.13, -72".
                        ptAvg.YToolTipLabelFormatter = (chartPoint) => { return $"{chartPoint.Coordinate.SecondaryValue.ToString("F2") + ", " + chartPoint.Coordinate.PrimaryValue.ToString("F0")}"; };
                    }

                    // All three flags give all three series, and no flag gives no series.
                    if (bShowAccumulatingSubscans && bShowLastTrace && bShowAverageTrace)
                    {
                        // Series keep the order accumulated dots, last trace, averaged trace in
                        // every combination.
                        lvChart.Series = new ISeries[] { ptAccDots, ptLast, ptAvg };
                    }
                    else
                    {
                        if (bShowAccumulatingSubscans && bShowLastTrace)
                        {
                            lvChart.Series = new ISeries[]
                            {
                               ptAccDots, ptLast
                            };
                        }
                        else if (bShowAccumulatingSubscans && bShowAverageTrace)
                        {
                            lvChart.Series = new ISeries[]
                            {
                               ptAccDots, ptAvg
                            };
                        }
                        else if (bShowLastTrace && bShowAverageTrace)
                        {
                            lvChart.Series = new ISeries[]
                            {
                               ptLast, ptAvg
                            };
                        }
                        else if (bShowAccumulatingSubscans)
                        {
                            lvChart.Series = new ISeries[]
                            {
                               ptAccDots
                            };
                        }
                        else if (bShowLastTrace)
                        {
                            lvChart.Series = new ISeries[]
                            {
                               ptLast
                            };
                        }
                        else if (bShowAverageTrace)
                        {
                            lvChart.Series = new ISeries[]
                            {
                               ptAvg
                            };
                        }
                        else
                        {
                            // An empty array clears any series left from an earlier call, so the
                            // chart shows only the axes.
                            lvChart.Series = Array.Empty<ISeries>();
                        }
                    }





                }
            }
            catch (Exception ex)
            {
                // The error is logged and swallowed; the chart keeps whatever axes and series it
                // had when the exception occurred.
                Support.MyException(Support.__FILE__(), Support.__LINE__(), ex.Message);
            }
        }

        /// <summary>
        /// Resets the axes and clears all series, and returns false only if that throws.
        /// </summary>
        public static bool ShowEmptyChart(CartesianChart lvChart, bool bShowMonitoredDots = true)
        {
            try
            {
                Charts.PrepSpectrumChart(lvChart);
                lvChart.Series = Array.Empty<ISeries>();
            }
            catch (Exception ex)
            {
                Support.MyException(Support.__FILE__(), Support.__LINE__(), ex.Message);
                return false;
            }
            return true;
        }


        /// <summary>
        /// Shows only the latest trace as a 1-pixel white line and returns false if building it
        /// throws.
        /// </summary>
        public static bool ShowSpectrumTrace(CartesianChart lvChart)
        {
            try
            {


                Charts.PrepSpectrumChart(lvChart);

                // The point count comes from the frequency list; the amplitude list is read at the
                // same indices, so a shorter amplitude list throws and the method returns false.
                int c = RFCoordinator.Models.Chart.TraceFrequenciesMHz.Count;
                var data = new ObservablePoint[c];
                for (int i = 0; i < c; i++)
                {
                    data[i] = new ObservablePoint(RFCoordinator.Models.Chart.TraceFrequenciesMHz[i], RFCoordinator.Models.Chart.TraceAmplitudesDBM[i]);
                }

                var series = new LineSeries<ObservablePoint>
                {
                    Values = data,
                    Fill = null,
                    GeometryFill = null,
                    GeometryStroke = null,
                    Stroke = new SolidColorPaint(SKColors.White) { StrokeThickness = 1 }
                };

                lvChart.Series = new ISeries[]
                {
                   series
                };

            }
            catch (Exception ex)
            {
                Support.MyException(Support.__FILE__(), Support.__LINE__(), ex.Message);
                return false;
            }
            return true;
        }


        /// <summary>
        /// Sets the background and new axes but leaves Series unchanged. It has no try/catch, so
        /// errors reach the caller, which the methods above catch. It returns true whenever it
        /// finishes.
        /// </summary>
        public static bool PrepSpectrumChart(CartesianChart lvChart)
        {
            // A null easing function turns off animated transitions, so each redraw appears at
            // once instead of morphing from the previous series.
            lvChart.EasingFunction = null;
            // Avalonia's Color takes alpha first, so an alpha of 0 makes this background fully
            // transparent.
            lvChart.Background = new Avalonia.Media.SolidColorBrush(new Avalonia.Media.Color(0, 11, 11, 11));
            // The X-axis limits are fixed to the current start and stop frequencies, so the view
            // stays on the configured span whatever the data's range.
            var xAxis = new Axis
            {
                MinLimit = RFCoordinator.Models.Settings.CurrentStartFreqMHz,
                MaxLimit = RFCoordinator.Models.Settings.CurrentStopFreqMHz,
                Name = "Frequency (MHz)",
                NamePaint = new SolidColorPaint(Charts.s_gray1),
                TextSize = 12,
                Padding = new LiveChartsCore.Drawing.Padding(5, 15, 5, 5),
                LabelsPaint = new SolidColorPaint(Charts.s_gray),
                SeparatorsPaint = new SolidColorPaint { Color = Charts.s_gray, StrokeThickness = .25f },
                ZeroPaint = new SolidColorPaint { Color = Charts.s_gray1, StrokeThickness = 2 },
                TicksPaint = new SolidColorPaint { Color = Charts.s_gray, StrokeThickness = 1.5f },
                SubticksPaint = new SolidColorPaint { Color = Charts.s_gray, StrokeThickness = 1 }
            };

            // The default Y range is used unless autoscaling is on, in which case the autoscale
            // bounds replace both limits together.
            double minAmp = RFCoordinator.Models.Subscan.Defaultscale_MinY;
            double maxAmp = RFCoordinator.Models.Subscan.Defaultscale_MaxY;
            if (RFCoordinator.Models.Subscan.ApplyAutoscaling)
            {
                minAmp = RFCoordinator.Models.Subscan.Autoscale_MinY;
                maxAmp = RFCoordinator.Models.Subscan.Autoscale_MaxY;
            }
            
            var yAxis = new Axis
            {
                MinLimit = minAmp,
                MaxLimit = maxAmp,
                Name = "Amplitude (dBm)",
                NamePaint = new SolidColorPaint(Charts.s_gray1),
                TextSize = 12,
                Padding = new LiveChartsCore.Drawing.Padding(5, 0, 15, 0),
                LabelsPaint = new SolidColorPaint(Charts.s_gray),
                SeparatorsPaint = new SolidColorPaint { Color = Charts.s_gray, StrokeThickness = .25f },
                ZeroPaint = new SolidColorPaint { Color = Charts.s_gray1, StrokeThickness = 2 },
                TicksPaint = new SolidColorPaint { Color = Charts.s_gray, StrokeThickness = 1.5f },
                SubticksPaint = new SolidColorPaint { Color = Charts.s_gray, StrokeThickness = 1 }
            };

            // These later assignments override the NamePaint set in the initializers above, so
            // axis titles use Roboto in the lighter gray at size 14.
            xAxis.NameTextSize = 14;
            xAxis.NamePaint = new SolidColorPaint
            {
                Color = Charts.s_gray,
                FontFamily = "Roboto",
                SKFontStyle = new SKFontStyle(SKFontStyleWeight.Normal, SKFontStyleWidth.Normal, SKFontStyleSlant.Upright),
            };

            yAxis.NameTextSize = 14;
            yAxis.NamePaint = new SolidColorPaint
            {
                Color = Charts.s_gray,
                FontFamily = "Roboto",
                SKFontStyle = new SKFontStyle(SKFontStyleWeight.Normal, SKFontStyleWidth.Normal, SKFontStyleSlant.Upright),
            };

            // New axis lists replace the chart's previous axes on every call instead of changing
            // them in place.
            lvChart.XAxes = new List<Axis> { xAxis };
            lvChart.YAxes = new List<Axis> { yAxis };

            return true;
        }



    }
}
