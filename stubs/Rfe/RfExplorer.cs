// Stand-in for the RF Explorer spectrum analyzer and its .NET library (namespaces Rfe and
// Rfe.SpectrumAnalyzer): neither the device nor the library can be had here. It acts as one
// attached WSUB1G+ analyzer with 112 sweep points (a setting, as on the device), and computes each
// sweep from the configured frequencies: a noise floor with a few carriers at fixed frequencies.
using System;

namespace Rfe
{
    public class Frequency
    {
        public Frequency(double hz)
        {
            Hz = hz;
        }

        public double Hz { get; }

        public double MHzDouble => Hz / 1e6;
    }
}

namespace Rfe.SpectrumAnalyzer
{
    public enum Mode { SpectrumAnalyzer }

    public enum DspMode { Auto }

    public enum InputStage { Direct }

    public enum TrackingStatus { Disabled }

    public class RadioModel
    {
        private readonly string _name;
        private readonly double _minHz;
        private readonly double _maxHz;

        public RadioModel(string name, double minHz, double maxHz)
        {
            _name = name;
            _minHz = minHz;
            _maxHz = maxHz;
        }

        public string Name() => _name;

        public Frequency MinFreq() => new Frequency(_minHz);

        public Frequency MaxFreq() => new Frequency(_maxHz);
    }

    public class RadioModule
    {
        public RadioModel Model { get; } = new RadioModel("WSUB1G+", 50e3, 960e6);
    }

    public class Config
    {
        public Frequency Start { get; internal set; }
        public Frequency Stop { get; internal set; }
        public Frequency Step { get; internal set; }
        public Frequency Rbw => Step;
        public int SweepPoints { get; set; } = 112;
        public Mode Mode { get; } = Mode.SpectrumAnalyzer;
    }

    public class Sweep : IDisposable
    {
        public Sweep(float[] amplitudesDbm)
        {
            AmplitudesDbm = amplitudesDbm;
        }

        public float[] AmplitudesDbm { get; }

        public void Dispose()
        {
        }
    }

    public class RfExplorer : IDisposable
    {
        // Carriers as (MHz, dBm); the rest of the band sits at the noise floor.
        private static readonly (double MHz, double Dbm)[] s_carriers = { (486.5, -62), (533.25, -71), (578.0, -55), (915.0, -48) };
        private const double NoiseFloorDbm = -104;

        private readonly Random _noise = new Random(7);
        private Sweep? _lastSweep;
        private Action<Sweep>? _sweepCallback;

        private RfExplorer()
        {
            SetStartStop(470_000_000, 600_000_000);
        }

        public static RfExplorer Connect() => new RfExplorer();

        public static RfExplorer Connect(string port) => new RfExplorer();

        public string SerialNumber { get; } = "RFE0WSUB1G000001";

        public RadioModule ActiveRadioModule { get; } = new RadioModule();

        public Config Config { get; } = new Config();

        public DspMode DspMode { get; } = DspMode.Auto;

        public InputStage InputStage { get; } = InputStage.Direct;

        public TrackingStatus TrackingStatus { get; } = TrackingStatus.Disabled;

        private bool _lcdOn = true;

        public void LcdOn() => _lcdOn = true;

        public void LcdOff() => _lcdOn = false;

        public void SetStartStop(ulong startHz, ulong stopHz)
        {
            RadioModel model = ActiveRadioModule.Model;
            if (startHz < model.MinFreq().Hz || stopHz > model.MaxFreq().Hz)
                throw new ArgumentException($"The range {startHz} Hz to {stopHz} Hz is outside the limits of the {model.Name()}.");
            if (startHz >= stopHz)
                throw new ArgumentException($"The start {startHz} Hz must be below the stop {stopHz} Hz.");

            Config.Start = new Frequency(startHz);
            Config.Stop = new Frequency(stopHz);
            Config.Step = new Frequency((double)(stopHz - startHz) / (Config.SweepPoints - 1));
        }

        public Sweep WaitForNextSweep()
        {
            double startMHz = Config.Start.MHzDouble;
            double stepMHz = Config.Step.MHzDouble;
            // A carrier spreads over about one step, as the analyzer's resolution bandwidth does.
            double widthMHz = Math.Max(stepMHz, 0.1);
            var amplitudes = new float[Config.SweepPoints];
            for (int n = 0; n < amplitudes.Length; n++)
            {
                double mhz = startMHz + n * stepMHz;
                double dbm = NoiseFloorDbm + 4.0 * _noise.NextDouble();
                foreach (var (carrierMHz, carrierDbm) in s_carriers)
                {
                    double offset = (mhz - carrierMHz) / widthMHz;
                    dbm = Math.Max(dbm, carrierDbm - 6.0 * offset * offset);
                }
                amplitudes[n] = (float)dbm;
            }
            _lastSweep = new Sweep(amplitudes);
            _sweepCallback?.Invoke(_lastSweep);
            return _lastSweep;
        }

        public Sweep GetSweep() => _lastSweep ?? WaitForNextSweep();

        /// <summary>
        /// Each later sweep goes to the callback; the one at hand is handed over at once, on the
        /// caller's thread.
        /// </summary>
        public void SetSweepCallback(Action<Sweep> callback)
        {
            _sweepCallback = callback;
            callback(GetSweep());
        }

        public void Dispose()
        {
            _sweepCallback = null;
        }
    }
}
