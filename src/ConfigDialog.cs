namespace SMU_Auto_Cailbration
{
    public static class ConfigDialog
    {
        // 설정값이 비어 있으면 fallback 사용
        public static string NonEmptyOr(string v, string fallback)
        {
            return string.IsNullOrWhiteSpace(v) ? fallback : v;
        }
    }
}
