using System.Drawing;

namespace SMU_Auto_Cailbration
{
    /// <summary>
    /// One row of dataGridView2 in virtual mode: label (column 0), value (column 1), the back
    /// colours of both columns, and whether the value may be edited.
    /// </summary>
    public class TestVmRow
    {
        public string Label { get; set; }
        public string Value { get; set; }
        public Color Back0 { get; set; }      // 0열(라벨) 배경
        public Color Back1 { get; set; }      // 1열(값) 배경
        public bool ReadOnly { get; set; }
        public bool IsHeader { get; set; }    // 제목 행
    }
}
