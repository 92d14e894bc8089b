namespace SMU_Auto_Cailbration
{
    /// <summary>
    /// dataGridView1 row indexes of one calibration item's rows. -1 means the item has no such
    /// row (Measure1/Measure2 exist only for items that read the SMU).
    /// </summary>
    public class ItemRowMap
    {
        public int Header = -1;
        public int SourceDelay = -1;
        public int SamplingDelay = -1;
        public int AverageCount = -1;
        public int Target1 = -1;
        public int Measure1 = -1;
        public int Dmm1 = -1;
        public int Target2 = -1;
        public int Measure2 = -1;
        public int Dmm2 = -1;
        public int Ratio = -1;
        public int Offset = -1;
    }
}
