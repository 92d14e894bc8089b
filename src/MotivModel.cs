namespace SMU_Auto_Cailbration
{
    // fwver 응답 5번째 토큰: 0 → M525, 1 → M520, 2 → M520M
    public enum MotivModel
    {
        M525,
        M520,
        M520M
    }
}
