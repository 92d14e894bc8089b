using System;
using System.Collections.Generic;

namespace SMU_Auto_Cailbration.Switching
{
    /// <summary>
    /// CMD 에서 제어 패킷을 만듭니다.
    ///
    /// 요청도 응답과 같은 <see cref="Protocol.BuildPacket"/> 규칙을 쓰므로
    /// 여기서는 CMD/ERR/Data 만 조립합니다.
    /// </summary>
    public static class Cmd
    {
        /// <summary>
        /// Shared instance; callers must not write into it.
        /// </summary>
        public static readonly byte[] EmptyData = new byte[0];

        /// <summary>0x6F01 스위치 긴급 정지 · DATA EMPTY 0Byte</summary>
        public static byte[] SwitchEmergencyStop(byte addr = Protocol.DefaultAddr, byte ch = Protocol.DefaultCh)
            => Protocol.BuildPacket(addr, ch, (ushort)SwitchCmd.Alarm);

        /// <summary>0x6F03 V/I명령(전류=0x00 / 전압=0x01) · DATA 0b1</summary>
        public static byte[] SetViMode(ViMode mode, byte addr = Protocol.DefaultAddr, byte ch = Protocol.DefaultCh)
            => Protocol.BuildPacket(addr, ch, (ushort)SwitchCmd.ViMode, new[] { (byte)mode });

        /// <summary>0x6F04 전류 범위 설정(0~23) · DATA 0b1</summary>
        public static byte[] SetCurrentRange(int range, byte addr = Protocol.DefaultAddr, byte ch = Protocol.DefaultCh)
        {
            // Checked here because the value is sent as one byte; 24 or more is rejected before
            // any packet is built.
            if (range < 0 || range > 23) throw new ArgumentOutOfRangeException("range");
            return Protocol.BuildPacket(addr, ch, (ushort)SwitchCmd.CurrentRange, new[] { (byte)range });
        }

        /// <summary>0x6F05 V/I Meter 제어</summary>
        public static byte[] SetViChannel(SwitchFunc func, byte addr = Protocol.DefaultAddr, byte ch = Protocol.DefaultCh)
            => Protocol.BuildPacket(addr, ch, (ushort)SwitchCmd.ViChannel, new[] { (byte)func });

        /// <summary>0x6F06 V/I Meter OFF</summary>
        public static byte[] ViChannelOff(QueryCode err, byte addr = Protocol.DefaultAddr, byte ch = Protocol.DefaultCh)
            => Protocol.BuildPacket(addr, ch, (ushort)SwitchCmd.ViChannelOff, new[] { (byte)0x00 }, (byte)err);

        /// <summary>0x6F07 내/외부 PD 일괄 제어</summary>
        public static byte[] SetPdDirection(PdDirection dir, byte addr = Protocol.DefaultAddr, byte ch = Protocol.DefaultCh)
            => Protocol.BuildPacket(addr, ch, (ushort)SwitchCmd.PdDirection, new[] { (byte)dir });

        /// <summary>0x6F08 PD 제어 · DATA 0b1</summary>
        public static byte[] SetPdChannel(SwitchFunc func, byte addr = Protocol.DefaultAddr, byte ch = Protocol.DefaultCh)
            => Protocol.BuildPacket(addr, ch, (ushort)SwitchCmd.PdChannel, new[] { (byte)func });

        /// <summary>0x6F08 PD OFF · DATA 0b1</summary>
        public static byte[] ViChannelDeviceOff(ErrCode err, byte addr = Protocol.DefaultAddr, byte ch = Protocol.DefaultCh)
            => Protocol.BuildPacket(addr, ch, (ushort)SwitchCmd.PdChannel, new[] { (byte)0x00 }, (byte)err);

        /// <summary>0x6F10 채널 1~64 상태 조회</summary>
        public static byte[] GetViChannelAll(byte addr = Protocol.DefaultAddr, byte ch = Protocol.DefaultCh)
            => Protocol.BuildPacket(addr, ch, (ushort)SwitchCmd.ViChannelAll);

        /// <summary>0x6F10 일괄 변경 1 (Byte 모드) — 채널을 비트맵으로 묶어 한 번에 켭니다.</summary>
        public static byte[] SetViChannelAll(IList<SwitchFunc> funcs, byte addr = Protocol.DefaultAddr, byte ch = Protocol.DefaultCh)
            => Protocol.BuildPacket(addr, ch, (ushort)SwitchCmd.ViChannelAll, Protocol.ChannelBitmap(funcs));
    }
}
