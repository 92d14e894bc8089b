// Stand-in bench: the one model of the wiring that every stand-in device reads and writes.
using System;

namespace Bench
{
    /// <summary>
    /// What is physically connected on the bench. The MOTiV stand-in sets <see cref="Output"/>,
    /// the 2450 stand-in sets <see cref="SmuLevel"/>; the meters read them with the bench's own error.
    /// </summary>
    public sealed class Wiring
    {
        public readonly object Sync = new object();

        // The meters' own fixed error: reading = truth * MeterGain + MeterOffset.
        public const double MeterGain = 1.0002;
        public const double MeterOffset = 1e-12;

        // The MOTiV's own fixed errors: its true output = set * SourceGain + SourceOffset * full scale,
        // its measure reply = truth * MeasureGain + MeasureOffset * full scale.
        public const double MotivSourceGain = 1.0010;
        public const double MotivSourceOffset = 0.0005;
        public const double MotivMeasureGain = 0.9990;
        public const double MotivMeasureOffset = -0.0003;

        /// <summary>True level the MOTiV drives into the load (V in CV, A in CC; the other quantity while its limit window
        /// holds that); 0 while its output is off.</summary>
        public double Output;

        /// <summary>Level the 2450 sources (what the MOTiV's PD input sees); 0 while its output is off.</summary>
        public double SmuLevel;

        public double Temperature = 23.4;
        public double Humidity = 45.6;

        /// <summary>What a bench meter reads for a true level.</summary>
        public static double MeterReading(double truth) => truth * MeterGain + MeterOffset;
    }
}
