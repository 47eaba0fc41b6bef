/*
 * Checks Model's frame classes against frames written out by hand. Entity3762 is built from an
 * information area, application area, address area and control area, and its Data is compared byte
 * for byte; other cases parse upstream byte arrays and read the typed data unit from
 * appArea.DataUnitObj. Entity645 and Entity97 are built and parsed the same way. H turns the hex
 * strings into bytes, and the fixed host and meter addresses are used throughout.
 */
using System;
using System.Linq;
using Model;
using Xunit;

namespace SimulatedConcentrator.Tests
{
    /// <summary>
    /// Model 帧（Q/GDW 1376.2、DL/T 645-2007、DL/T 645-1997）组帧与解析，期望字节按标准手工写出
    /// 主节点地址 112233445566，表地址 000000000001（显示顺序）
    /// </summary>
    public class FrameTests
    {
        #region 数据

        /// <summary>
        /// Both addresses are given in display order; in the expected frames they appear reversed,
        /// low byte first, for example 66 55 44 33 22 11 for host.
        /// </summary>
        private static readonly byte[] host = H("11 22 33 44 55 66");
        private static readonly byte[] meter = H("00 00 00 00 00 01");

        /// <summary>645-2007 读 00010000（正向有功总电能）</summary>
        private static readonly byte[] read645 = H("68 01 00 00 00 00 00 68 11 04 33 33 34 33 B3 16");

        /// <summary>645-2007 正常应答：DI 00010000，数据 00 12 34 56</summary>
        private static readonly byte[] reply645 = H("68 01 00 00 00 00 00 68 91 08 33 33 34 33 33 45 67 89 9F 16");

        private static byte[] H(string _hex)
        {
            // Any number of spaces between pairs is allowed, and each pair is read as base-16.
            return _hex.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(s => Convert.ToByte(s, 16)).ToArray();
        }

        #endregion

        #region 1376.2 下行

        [Fact]
        public void Build13HF1_WrapsThe645FrameWithAddressAreaAndSeq()
        {
            Entity3762 _e = new Entity3762(
                new Entity3762.InfoAreaDown(true, 0x05, false, 0, 0, true, false, false, 0, 0, false, 0),
                new Entity3762.ApplicationArea(Entity3762.ApplicationArea.AFNType.AFN13H_F1, read645),
                new Entity3762.AddressArea(host, meter, null),
                new Entity3762.ControlArea(Entity3762.ControlArea.ControlAreaType.DownStart, Entity3762.ControlArea.CommunicationMode.Broadband), 0);

            // read645 appears inside the downlink frame unchanged, with both address-area
            // addresses reversed before it.
            Assert.Equal(H("68 2F 00 43 0C 00 00 00 00 05 66 55 44 33 22 11 01 00 00 00 00 00 13 01 00 02 00 00 10 "
                + "68 01 00 00 00 00 00 68 11 04 33 33 34 33 B3 16 5C 16"), _e.Data);
        }

        [Fact]
        public void BuildConfirm_WithoutData_CarriesFFFF0000()
        {
            Entity3762 _e = new Entity3762(
                new Entity3762.InfoAreaDown(false, 0x12, false, 0, 0, false, false, false, 0, 0),
                new Entity3762.ApplicationArea(Entity3762.ApplicationArea.AFNType.AFN00H_F1, null), null,
                new Entity3762.ControlArea(Entity3762.ControlArea.ControlAreaType.DownStart, Entity3762.ControlArea.CommunicationMode.Broadband));

            Assert.Equal(H("68 13 00 43 00 00 00 00 00 12 00 01 00 FF FF 00 00 54 16"), _e.Data);
        }

        [Fact]
        public void DownlinkDataUnits_AreBuiltFromWhatTheCallersGive()
        {
            // F1H F1：协议 02，保留 00，长度(2)，645 帧
            Assert.Equal(H("02 00 10 00").Concat(read645),
                new Entity3762.ApplicationArea(Entity3762.ApplicationArea.AFNType.AFNF1H_F1, read645).DataUnit);
            // 11H F1：数量，地址(低字节在前) + 协议 02
            Assert.Equal(H("02 01 00 00 00 00 00 02 02 00 00 00 00 00 02"),
                new Entity3762.ApplicationArea(Entity3762.ApplicationArea.AFNType.AFN11H_F1, H("00 00 00 00 00 01 00 00 00 00 00 02")).DataUnit);
            // 05H F1：主节点地址低字节在前；05H F2：1 字节
            Assert.Equal(H("66 55 44 33 22 11"), new Entity3762.ApplicationArea(Entity3762.ApplicationArea.AFNType.AFN05H_F1, host).DataUnit);
            // An int argument produces a one-byte data unit, so 0 becomes the single byte 00.
            Assert.Equal(H("00"), new Entity3762.ApplicationArea(Entity3762.ApplicationArea.AFNType.AFN05H_F2, 0).DataUnit);
            // 15H F1：文件标识 03，最后段 01，指令 00，总段数 10，段号 9，段长 2，数据
            Assert.Equal(H("03 01 00 0A 00 09 00 00 00 02 00 AA BB"), new Entity3762.ApplicationArea(Entity3762.ApplicationArea.AFNType.AFN15H_F1,
                new Entity3762.DT15H_F1(0x03, 10, 9, H("AA BB"), true)).DataUnit);
            // 14H F2 不给数据：当前时间 秒 分 时 日 月 年（BCD）
            byte[] _t = new Entity3762.ApplicationArea(Entity3762.ApplicationArea.AFNType.AFN14H_F2).DataUnit;
            // Each BCD nibble is one decimal digit, so 0x59 becomes 5*10 + 9 = 59.
            Func<byte, int> _bcd = b => (b >> 4) * 10 + (b & 0x0F);
            DateTime _time = new DateTime(2000 + _bcd(_t[5]), _bcd(_t[4]), _bcd(_t[3]), _bcd(_t[2]), _bcd(_t[1]), _bcd(_t[0]));
            // The time is built when DataUnit is created, so it must fall between 1 s ahead and 10
            // s behind the test's clock.
            Assert.InRange((DateTime.Now - _time).TotalSeconds, -1, 10);
        }

        [Fact]
        public void Seq0x100_TakesTheNextNumber()
        {
            // Passing 0x100, which is outside the byte range, makes InfoAreaDown take the next
            // number from a running counter instead.
            byte _first = new Entity3762.InfoAreaDown(false, 0x100).SequenceNum;
            byte _second = new Entity3762.InfoAreaDown(false, 0x100).SequenceNum;

            // The byte cast makes the check wrap, so 255 followed by 0 still passes.
            Assert.Equal((byte)(_first + 1), _second);
        }

        #endregion

        #region 1376.2 上行

        [Fact]
        public void Parse10HF21_ListsTheCcoAndTheStations()
        {
            Entity3762 _e = new Entity3762(H("68 2A 00 83 00 00 00 00 00 07 10 10 02 03 00 01 00 02 "
                + "66 55 44 33 22 11 01 00 00 00 40 01 00 00 00 00 00 02 00 01 00 11 6D 16"));

            // IsRightPacket is asserted first, because the typed fields are only meaningful for a
            // frame that passed the checks.
            Assert.True(_e.IsRightPacket);
            Assert.Equal(Entity3762.ApplicationArea.AFNType.AFN10H_F21, _e.appArea.Type);
            // DataUnitObj is typed as object and has to be cast to the data unit class that
            // matches the AFN.
            Entity3762.DT10H_F21 _dt = (Entity3762.DT10H_F21)_e.appArea.DataUnitObj;
            Assert.Equal(3, _dt.NodeNumTotal);
            // The first entry is the CCO itself at level 0 with host as its address; the second
            // entry is the meter.
            Assert.Equal(new[] { 0, 4, 1 }, new[] { _dt.NodeList[0].Level, _dt.NodeList[0].Role, _dt.NodeList[0].Tei });
            Assert.Equal(host, _dt.NodeList[0].Address);
            Assert.Equal(new[] { 1, 1, 2 }, new[] { _dt.NodeList[1].Level, _dt.NodeList[1].Role, _dt.NodeList[1].Tei });
            Assert.Equal(meter, _dt.NodeList[1].Address);
        }

        [Fact]
        public void Parse13HF1_GivesMeterAddressSeqAndReply()
        {
            Entity3762 _e = new Entity3762(H("68 33 00 83 04 00 00 00 00 05 01 00 00 00 00 00 66 55 44 33 22 11 13 01 00 0A 00 02 14 "
                + "68 01 00 00 00 00 00 68 91 08 33 33 34 33 33 45 67 89 9F 16 7A 16"));

            Assert.True(_e.IsRightPacket);
            Assert.Equal(Entity3762.ApplicationArea.AFNType.AFN13H_F1, _e.appArea.Type);
            Assert.Equal(5, _e.infoArea.SequenceNum);
            Assert.Equal(meter, _e.addressArea.OriAddress);
            Entity3762.DT13H_F1 _dt = (Entity3762.DT13H_F1)_e.appArea.DataUnitObj;
            // 20 is the length of reply645, which is carried unchanged in DtData.
            Assert.Equal(20, _dt.DtLength);
            Assert.Equal(reply645, _dt.DtData);
        }

        [Fact]
        public void Parse14HF1_GivesTheNodeToRead()
        {
            Entity3762 _e = new Entity3762(H("68 18 00 C3 00 00 00 00 00 09 14 01 00 01 01 00 00 00 00 00 01 00 E4 16"));

            Assert.Equal(Entity3762.ApplicationArea.AFNType.AFN14H_F1, _e.appArea.Type);
            Assert.Equal(meter, ((Entity3762.DT14H_F1)_e.appArea.DataUnitObj).Address);
        }

        [Fact]
        public void Parse06HF2_GivesReplyAndActualPhase()
        {
            Entity3762 _e = new Entity3762(H("68 35 00 C3 04 30 00 00 00 0A 01 00 00 00 00 00 66 55 44 33 22 11 06 02 00 01 00 02 0A 00 14 "
                + "68 01 00 00 00 00 00 68 91 08 33 33 34 33 33 45 67 89 9F 16 E4 16"));

            Assert.Equal(Entity3762.ApplicationArea.AFNType.AFN06H_F2, _e.appArea.Type);
            // ActualPhaseSign exists only on InfoAreaUp, so the infoArea of a parsed upstream
            // frame is cast to it.
            Assert.Equal(3, ((Entity3762.InfoAreaUp)_e.infoArea).ActualPhaseSign);
            Assert.Equal(meter, _e.addressArea.OriAddress);
            Assert.Equal(reply645, ((Entity3762.DT06H_F2)_e.appArea.DataUnitObj).Content);
        }

        [Fact]
        public void Parse15HF1_GivesTheReceivedSegment()
        {
            Entity3762 _e = new Entity3762(H("68 13 00 83 00 00 00 00 00 21 15 01 00 03 00 00 00 BD 16"));

            Assert.Equal(Entity3762.ApplicationArea.AFNType.AFN15H_F1, _e.appArea.Type);
            Assert.Equal(3u, ((Entity3762.DT15H_F1)_e.appArea.DataUnitObj).Numofparagraph);
        }

        [Fact]
        public void Parse10HF112_GivesVersions()
        {
            Entity3762 _e = new Entity3762(H("68 24 00 83 00 00 00 00 00 30 10 80 0D 02 00 01 00 02 "
                + "66 55 44 33 22 11 00 01 01 00 00 00 00 00 01 01 BE 16"));

            Assert.Equal(Entity3762.ApplicationArea.AFNType.AFN10H_F112, _e.appArea.Type);
            Entity3762.DT10H_F112 _dt = (Entity3762.DT10H_F112)_e.appArea.DataUnitObj;
            Assert.Equal("0100", _dt.nodeInfo10F112s[0].SwVersion.ToString("X4"));
            Assert.Equal(meter, _dt.nodeInfo10F112s[1].Address);
            Assert.Equal("0101", _dt.nodeInfo10F112s[1].SwVersion.ToString("X4"));
        }

        /// <summary>
        /// Each case differs from the valid frame in Parse15HF1_GivesTheReceivedSegment in one way:
        /// the checksum byte, a missing end byte, or a length field raised to match an extra
        /// trailing byte.
        /// </summary>
        [Theory]
        [InlineData("68 13 00 83 00 00 00 00 00 21 15 01 00 03 00 00 00 BE 16")]   // 校验和错
        [InlineData("68 13 00 83 00 00 00 00 00 21 15 01 00 03 00 00 00 BD")]      // 比长度域短
        [InlineData("68 14 00 83 00 00 00 00 00 21 15 01 00 03 00 00 00 BD 16 16")] // 长度域与结束符不符
        public void BadChecksumOrLength_IsNotRightPacket(string _hex)
        {
            Assert.False(new Entity3762(H(_hex)).IsRightPacket);
        }

        #endregion

        #region DL/T 645

        [Fact]
        public void Build645Read_FromDataSignString()
        {
            // Build from the identifier string with no data, and the result must equal the
            // hand-written read645 exactly.
            Entity645 _e = new Entity645(new Entity645.ControlArea(Entity645.ControlArea.FunctionCode.ReadData, false, false, false),
                new Entity645.DataArea(Entity645.GetDataSignFromString("00010000"), null, null, null), meter, 0, false);

            Assert.Equal(read645, _e.Data);
        }

        [Fact]
        public void Parse645Reply_NormalAndAbnormal()
        {
            // The leading FE bytes are skipped before the frame is parsed.
            Entity645 _normal = new Entity645(H("FE FE FE FE").Concat(reply645).ToArray());
            Entity645 _abnormal = new Entity645(H("68 01 00 00 00 00 00 68 D1 01 35 D8 16"));

            Assert.Equal(meter, _normal.Address);
            Assert.False(_normal.controlArea.slaveResponse);
            // DataSign comes back in the same order as the "00010000" string used to build
            // read645.
            Assert.Equal(H("00 01 00 00"), _normal.dataArea.DataSign);
            Assert.True(_abnormal.controlArea.slaveResponse);
        }

        [Fact]
        public void Dlt97_ReadBuildAndReplyPayload()
        {
            Entity97 _read = new Entity97(Entity97.TypeOf97.Read, meter, "4", null, false, 0);
            Entity97 _reply = new Entity97(H("68 01 00 00 00 00 00 68 81 06 37 33 44 55 66 77 38 16"));

            Assert.Equal(H("68 01 00 00 00 00 00 68 01 02 37 33 3E 16"), _read.Data);
            // The payload is the four bytes after the two-byte identifier, each with the 33H
            // offset that DL/T 645 adds removed.
            Assert.Equal(H("11 22 33 44"), _reply.Payload);
        }

        #endregion
    }
}
