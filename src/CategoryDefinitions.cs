/*
 * Declares the calibration categories, the CV/CC mode and the probe wiring; only ProbeMode pins
 * explicit numbers, with None as 0.
 */
namespace SMU_Auto_Cailbration
{
    public enum CalCategory
    {
        CV_Source_2P,
        CV_Source_4P,
        CV_Measure_2P,
        CV_Measure_4P,
        CC_Low_Limit_2P,
        CC_Low_Limit_4P,
        CC_High_Limit_2P,
        CC_High_Limit_4P,
        CC_Source,
        CC_Measure,
        CV_Low_Limit,
        CV_High_Limit
    }

    public enum CalMode
    {
        CV,
        CC
    }

    public enum ProbeMode
    {
        None = 0,
        TwoProbe = 1,
        FourProbe = 2
    }
}
