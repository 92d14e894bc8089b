namespace SMU_Auto_Cailbration.ParsingInformation
{
    /// <summary>
    /// Main 과 Command 가 함께 쓰는 MOTiV 상태. TargetVoltage 는 다음 dac0 값,
    /// LastCommand 는 마지막으로 보낸 명령 이름 (Main.ParseData 가 응답 한 줄마다 "None" 으로 되돌림).
    /// </summary>
    public class DeviceState
    {
        public string TargetVoltage { get; set; }
        public string LastCommand { get; set; } = "None";
    }
}
