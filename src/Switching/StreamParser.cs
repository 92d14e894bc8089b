using System;
using System.Collections.Generic;

namespace SMU_Auto_Cailbration.Switching
{
    /// <summary>
    /// TCP 수신 바이트 스트림을 패킷으로 복원합니다.
    ///
    /// Wrapper 프레임은 9Byte 헤더(FrameHeaderLen) + InnerPacket 영역 + 3Byte 꼬리(FrameTailLen) 구조입니다.
    /// 헤더의 마지막 2바이트(InnerPacket 영역 길이)를 읽어 전체 프레임 크기를 알아낸 뒤,
    /// 그 크기만큼만 잘라 한 프레임으로 돌려줍니다.
    ///
    /// 그 밖에 0x02 로 시작하는 InnerPacket 도
    /// (AcceptBareInner=true 일 때) Wrapper 없이 단독 패킷으로 받아들입니다.
    /// </summary>
    public sealed class StreamParser
    {
        /// <summary>
        /// Offsets 7 and 8 hold the inner area length big-endian, so a header of ...0x01 0x2C
        /// announces 300 bytes and a full frame of 9 + 300 + 3 = 312 bytes.
        /// </summary>
        private const int FrameHeaderLen = 9; // [0..3] 시작 마커 영역, [4] Addr2, [5] Ch2, [6] Bypass, [7..8] InnerPacket 영역 길이
        private const int FrameTailLen = 3;   // 전체 crc(1) + ETX2(2)

        /// <summary>
        /// Holds bytes not yet returned as frames; it persists across Feed calls, so a frame split
        /// over several TCP reads is joined here.
        /// </summary>
        private readonly List<byte> _buf = new List<byte>();

        /// <summary>0x02 로 시작하는 InnerPacket 을 단독 패킷으로 받아들일지 여부</summary>
        public bool AcceptBareInner = true;

        /// <summary>새 바이트 덩어리를 먹여 완성된 프레임(들)을 돌려받습니다.</summary>
        public List<ParsedFrame> Feed(byte[] chunk, int count)
        {
            // The count argument lets the receiver pass its reused read buffer without copying
            // only the filled part first.
            for (int i = 0; i < count; i++) _buf.Add(chunk[i]);

            var frames = new List<ParsedFrame>();
            while (true)
            {
                // Loops until TryExtract reports zero consumed, so one chunk carrying several
                // frames yields all of them in order.
                var f = TryExtract(out int consumed);
                if (consumed == 0) break;
                _buf.RemoveRange(0, consumed);
                // A null frame with nonzero consumed means bytes were discarded (garbage or a
                // false marker), not that data ran out.
                if (f != null) frames.Add(f);
            }
            return frames;
        }

        public List<ParsedFrame> Feed(byte[] chunk) => Feed(chunk, chunk.Length);

        /// <summary>
        /// 버퍼 맨 앞의 프레임을 하나 꺼내 봅니다. consumed 가 0 이면 데이터가 더 필요하다는 뜻입니다.
        /// </summary>
        private ParsedFrame TryExtract(out int consumed)
        {
            consumed = 0;
            int n = _buf.Count;
            if (n == 0) return null;

            // Copied to an array once per attempt because the search helpers take arrays; this
            // costs O(n) on every extraction step.
            byte[] buf = _buf.ToArray();
            int framePos  = PacketParser.IndexOfPattern(buf, 0, n, Protocol.STX2); // Wrapper 프레임 시작
            // A bare 0x02 can also occur inside a wrapper frame's header or payload, so the
            // earlier of the two positions decides which parse is tried.
            int barePos   = AcceptBareInner ? PacketParser.IndexOf(buf, 0, n, 0x02) : -1; // 단독 InnerPacket

            int next = -1;
            if (framePos >= 0) next = framePos;
            if (barePos >= 0 && (next < 0 || barePos < next)) next = barePos;

            if (next < 0)
            {
                // 아직 시작 마커가 안 보입니다. 잘린 마커가 걸릴 수 있는 꼬리만 남기고 버립니다.
                int keep = KeepTailForPrefix(buf, Protocol.STX2);
                // Keeping a partial marker tail lets a start marker split across two reads still
                // be found once the rest arrives.
                consumed = n - keep;
                return null;
            }

            if (next > 0)
            {
                // 시작 마커 앞의 쓰레기(이전 프레임의 잔재)는 통째로 버립니다.
                consumed = next;
                return null;
            }

            // If the bare parse at position 0 needs more data it consumes nothing, which stops the
            // loop until the next Feed.
            return (framePos == 0) ? ExtractWrapperFrame(buf, n, out consumed)
                 : (AcceptBareInner && buf[0] == 2) ? ExtractBareInner(buf, n, out consumed)
                 : null;
        }

        /// <summary>STX2 로 시작하는 Wrapper 프레임 한 개를 잘라냅니다.</summary>
        private ParsedFrame ExtractWrapperFrame(byte[] buf, int n, out int consumed)
        {
            consumed = 0;
            // Zero consumed here means wait for more bytes; the header must be complete before its
            // length can be read.
            if (n < FrameHeaderLen) return null;

            byte addr2   = buf[4];
            byte ch2     = buf[5];
            byte bypass  = buf[6];
            int innerLen = (buf[7] << 8) | buf[8]; // InnerPacket 영역 길이

            int totalNeeded = FrameHeaderLen + innerLen + FrameTailLen;
            if (n < totalNeeded) return null;

            byte gotCrc = buf[FrameHeaderLen + innerLen];
            byte t1     = buf[FrameHeaderLen + innerLen + 1];
            byte t2     = buf[FrameHeaderLen + innerLen + 2];

            // 꼬리 마커(ETX2)가 맞지 않으면 잘못된 바이트에서 걸린 시작 마커로 봅니다.
            if (t1 != Protocol.ETX2[0] || t2 != Protocol.ETX2[1])
            {
                // Dropping one byte rather than the whole span lets a real marker that starts
                // inside the false frame still be found.
                consumed = 1; // 1바이트만 버리고 재탐색
                return null;
            }

            // The CRC is computed only over the inner area, and a mismatch is reported through
            // Crc2Ok instead of discarding the frame.
            byte calcCrc = Protocol.CalcFrameCrc2(buf, FrameHeaderLen, innerLen);
            var packets = PacketParser.ParseStream(buf, FrameHeaderLen, innerLen);

            byte[] raw = new byte[totalNeeded];
            Array.Copy(buf, 0, raw, 0, totalNeeded);

            consumed = totalNeeded;
            return new ParsedFrame
            {
                Addr2 = addr2, Ch2 = ch2, Bypass = bypass,
                Packets = packets,
                Crc2Ok = gotCrc == calcCrc,
                Raw = raw,
            };
        }

        /// <summary>단독으로 온 InnerPacket 하나를 단독 패킷으로 잘라냅니다.</summary>
        private ParsedFrame ExtractBareInner(byte[] buf, int n, out int consumed)
        {
            // consumed is set by ParseInner; a null result with consumed 0 means the inner packet
            // is still incomplete.
            var p = PacketParser.ParseInner(buf, 0, n, out consumed);
            if (p == null) return null;

            var f = new ParsedFrame
            {
                Addr2 = p.Addr, Ch2 = p.Ch, Bypass = 0,
                Crc2Ok = true,
                Raw = p.Raw,
            };
            f.Packets.Add(p);
            return f;
        }

        /// <summary>buf 뒤쪽에 marker 의 앞부분으로 끝나는 꼬리가 있으면 그 길이를 돌려줍니다.</summary>
        private static int KeepTailForPrefix(byte[] buf, byte[] marker)
        {
            int maxKeep = Math.Min(buf.Length, marker.Length - 1);
            // Tries the longest prefix first, so with a 4-byte marker at most 3 trailing bytes are
            // kept.
            for (int k = maxKeep; k > 0; k--)
            {
                bool match = true;
                for (int i = 0; i < k; i++)
                {
                    if (buf[buf.Length - k + i] != marker[i]) { match = false; break; }
                }
                if (match) return k;
            }
            return 0;
        }
    }
}
