/*
 * Holds the settings and results for one extra plus/minus calibration level. It has a minus half
 * and a plus half. Each half carries DMM and SMU readings, a ratio, an offset, a reference string,
 * two DAC target strings and two source delays. CalibrationItem keeps a list of these in
 * ExtraLevels, and the defaults here match its own first-level defaults.
 */
namespace SMU_Auto_Cailbration
{
    public class PlusMinusLevel
    {
        public int Level { get; set; } 
        /// <summary>
        /// Suffix is just Level as text, so Level 3 gives "3".
        /// </summary>
        public string Suffix => Level.ToString();

        // Minus
        public double MinusDmm1 { get; set; } 
        public double MinusDmm2 { get; set; }
        public double MinusSmu1 { get; set; }
        public double MinusSmu2 { get; set; }
        public double MinusRatio { get; set; } 
        public double MinusOffset { get; set; }
        public string MinusRef { get; set; } = "0";
        public string MinusTargetDac1 { get; set; } = "0.1";
        public string MinusTargetDac2 { get; set; } = "-0.1";
        public int MinusSourceDelay { get; set; } = 500;
        public int MinusSourceDelay2 { get; set; } = 500;

        // Plus
        public double PlusDmm1 { get; set; } 
        public double PlusDmm2 { get; set; }
        public double PlusSmu1 { get; set; }
        public double PlusSmu2 { get; set; }
        public double PlusRatio { get; set; } 
        public double PlusOffset { get; set; }
        public string PlusRef { get; set; } = "0";
        public string PlusTargetDac1 { get; set; } = "0.1";
        public string PlusTargetDac2 { get; set; } = "-0.1";
        public int PlusSourceDelay { get; set; } = 500;
        public int PlusSourceDelay2 { get; set; } = 500;
    }
}
