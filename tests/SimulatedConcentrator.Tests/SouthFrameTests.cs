/*
 * Builds and parses southern-grid local interface frames with Entity3762_SouthNew and compares
 * them with hand-written bytes. Frames are built either from an ApplicationArea or directly from a
 * data identifier with content, an optional AddressArea and a sequence number. Passing 0x100 as
 * the sequence takes the next number instead. Parsing fills IsRightPacket, AppArea and AddrArea;
 * AddrArea is null when the control code has no address field.
 */
using System;
using System.Linq;
using Model;
using Xunit;

namespace SimulatedConcentrator.Tests
{
    /// <summary>
    /// 南网本地通信接口帧（Entity3762_SouthNew）的组帧与解析，对照手写字节
    /// </summary>
    public class SouthFrameTests
    {
        #region 工具
        private static byte[] Hex(string _hex)
        {
            // Parses space-separated hex pairs into bytes.
            return _hex.Split(' ').Select(_s => Convert.ToByte(_s, 16)).ToArray();
        }

        /// <summary>
        /// 集中器主节点地址 112233445566、电表地址 000000000001（显示顺序）
        /// </summary>
        private static readonly byte[] host = Hex("11 22 33 44 55 66");
        private static readonly byte[] meter = Hex("00 00 00 00 00 01");
        /// <summary>
        /// 读电表 000000000001 的 00010000（DL/T 645-2007）
        /// </summary>
        private static readonly byte[] read645 = Hex("68 01 00 00 00 00 00 68 11 04 33 33 34 33 B3 16");
        #endregion

        [Fact]
        public void BuildsAddTaskWithAddressFieldAndSequence()
        {
            // Content order is task number, priority, reply flag, timeout in seconds, frame length
            // and the 645 frame: 5 becomes 05 00, priority 3 with the reply flag gives 0x80 + 3 =
            // 0x83, and 60 becomes 3C 00.
            Entity3762_SouthNew.ApplicationArea _app = new Entity3762_SouthNew.ApplicationArea(
                Entity3762_SouthNew.ApplicationArea.DiType.AFN02H_F1, new object[] { 5, 3, 1, 60, read645.Length, read645 }, 0x21, true);
            // The whole frame is 46 bytes, hence L = 2E 00.
            Entity3762_SouthNew _e = new Entity3762_SouthNew(_app, null, new Entity3762_SouthNew.AddressArea(host, meter), 0x100);

            // C=60（下行、启动、带地址域）源=主节点 目的=电表（低字节在前）AFN=02 SEQ=21 DI=E8020201
            // 任务号 0005，模式字 83（需回复、优先级 3），超时 003C 秒，长度 10，645 报文
            Assert.Equal(Hex("68 2E 00 60 66 55 44 33 22 11 01 00 00 00 00 00 02 21 01 02 02 E8 05 00 83 3C 00 10 "
                + "68 01 00 00 00 00 00 68 11 04 33 33 34 33 B3 16 26 16"), _e.Data);
            // The explicit sequence 0x21 is kept, not replaced by a generated one.
            Assert.Equal(0x21, _app.SequenceNum);
            // 按数据标识组帧，内容同上
            Assert.Equal(_e.Data, new Entity3762_SouthNew(Entity3762_SouthNew.ApplicationArea.DiType.AFN02H_F1,
                new object[] { 5, 3, 1, 60, read645.Length, read645 }, new Entity3762_SouthNew.AddressArea(host, meter), false, 0x21, 0x100).Data);
        }

        [Fact]
        public void BuildsCommandFrames()
        {
            // No address field (C=40), so the host address goes into the data reversed, 66 55 44
            // 33 22 11, and the frame is 18 bytes (L=12).
            Assert.Equal(Hex("68 12 00 40 04 07 01 04 02 E8 66 55 44 33 22 11 9F 16"),
                new Entity3762_SouthNew(Entity3762_SouthNew.ApplicationArea.DiType.AFN04H_F1, host, null, false, 0x07, 0x100).Data);
            // Twelve bytes are two addresses: the frame carries the count 02, then each address
            // low byte first.
            Assert.Equal(Hex("68 19 00 40 04 08 02 04 02 E8 02 01 00 00 00 00 00 02 00 00 00 00 00 41 16"),
                new Entity3762_SouthNew(Entity3762_SouthNew.ApplicationArea.DiType.AFN04H_F2, Hex("00 00 00 00 00 01 00 00 00 00 00 02"), null, false, 0x08, 0x100).Data);
            Assert.Equal(Hex("68 0C 00 40 02 09 09 02 02 E8 40 16"),
                new Entity3762_SouthNew(Entity3762_SouthNew.ApplicationArea.DiType.AFN02H_F9, null, null, false, 0x09, 0x100).Data);
            // 确认上报：C=00（应答），沿用上报帧的 SEQ，等待时间 0000
            Assert.Equal(Hex("68 0E 00 00 00 3C 01 00 01 E8 00 00 26 16"),
                new Entity3762_SouthNew(Entity3762_SouthNew.ApplicationArea.DiType.AFN00H_F1, null, null, false, 0x3C, 0x100).Data);

            // 0x100 取下一个序号
            byte _first = new Entity3762_SouthNew(Entity3762_SouthNew.ApplicationArea.DiType.AFN01H_F3, null, null, false, 0x100, 0x100).AppArea.SequenceNum;
            byte[] _next = new Entity3762_SouthNew(Entity3762_SouthNew.ApplicationArea.DiType.AFN01H_F3, null, null, false, 0x100, 0x100).Data;
            // Without an address field the sequence sits at index 5, after 68, two length bytes, C
            // and AFN; the byte cast lets 0xFF + 1 wrap to 0x00.
            Assert.Equal((byte)(_first + 1), _next[5]);
        }

        [Fact]
        public void ParsesTaskDataReport()
        {
            byte[] _reply = Hex("68 01 00 00 00 00 00 68 91 08 33 33 34 33 45 67 89 3A A6 16");
            // C=E0 carries an address field; the source is the meter and the destination the host,
            // both low byte first.
            Entity3762_SouthNew _e = new Entity3762_SouthNew(Hex("68 2F 00 E0 01 00 00 00 00 00 66 55 44 33 22 11 05 11 01 05 05 E8 05 00 14 "
                + "68 01 00 00 00 00 00 68 91 08 33 33 34 33 45 67 89 3A A6 16 CA 16"));

            Assert.True(_e.IsRightPacket);
            Assert.Equal(Entity3762_SouthNew.ApplicationArea.DiType.AFN05H_F1, _e.AppArea.DIType);
            Assert.Equal(0x11, _e.AppArea.SequenceNum);
            Assert.Equal(meter, _e.AddrArea.OriAddress);
            // Content starts with the task number low byte first (05 00), then the 645 frame
            // length and the frame itself.
            Assert.Equal(5, _e.AppArea.DiContent[0] + (_e.AppArea.DiContent[1] << 8));
            Assert.Equal(_reply.Length, _e.AppArea.DiContent[2]);
            Assert.Equal(_reply, _e.AppArea.DiContent.Skip(3).ToArray());
        }

        [Fact]
        public void ParsesDenyCode()
        {
            // The checksum is the byte sum from C through the data: 80+00+22+02+00+01+E8+0D =
            // 0x19A, kept as 9A.
            Entity3762_SouthNew _e = new Entity3762_SouthNew(Hex("68 0D 00 80 00 22 02 00 01 E8 0D 9A 16"));

            Assert.True(_e.IsRightPacket);
            Assert.Equal(Entity3762_SouthNew.ApplicationArea.DiType.AFN00H_F2, _e.AppArea.DIType);
            Assert.Equal(Entity3762_SouthNew.ApplicationArea.DenyFrame.F0A0_TaskFull, (Entity3762_SouthNew.ApplicationArea.DenyFrame)_e.AppArea.DiContent[0]);
            // C=80 has no address field, so AddrArea stays null.
            Assert.Null(_e.AddrArea);
        }

        [Fact]
        public void RejectsBadChecksumAndGdwFrames()
        {
            // The same deny frame with the checksum one too high, then with the closing 16
            // missing.
            Assert.False(new Entity3762_SouthNew(Hex("68 0D 00 80 00 22 02 00 01 E8 0D 9B 16")).IsRightPacket);
            Assert.False(new Entity3762_SouthNew(Hex("68 0D 00 80 00 22 02 00 01 E8 0D 9A")).IsRightPacket);
            // 国网 1376.2 确认帧（00H F1）不当作南网帧
            Assert.False(new Entity3762_SouthNew(Hex("68 13 00 81 00 00 00 00 00 05 00 01 00 FF FF 00 00 85 16")).IsRightPacket);
        }
    }
}
