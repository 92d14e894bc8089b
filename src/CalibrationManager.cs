/*
 * Declares an empty internal class with no members, state or behavior.
 */
namespace SMU_Auto_Cailbration
{
    internal class CalibrationManager
    {
    }
}
