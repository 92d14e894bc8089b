namespace SMU_Auto_Cailbration
{
    public static class Measurement
    {
        // 지연(ms) 문자열 파싱 — 비어 있거나 숫자가 아니면 fallbackText, 그것도 아니면 0
        public static int ParseDelayOr(string v, string fallbackText)
        {
            int d;
            if (int.TryParse(v, out d)) return d;
            return int.TryParse(fallbackText, out d) ? d : 0;
        }
    }
}
