/*
 * Tests how ProtocolReceiveClass cuts frames out of a byte stream. Hand-written frames go in
 * through ReceiveData, complete frames with their type come out on RxQueue, and Drain empties that
 * queue in order. The static AnalysisByteArray is checked separately on a data unit holding 645
 * frames. The cases cover junk bytes, split and corrupt frames, byte-by-byte input, Release, mixed
 * frame types and a stale partial frame dropped after a pause.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using BLL;
using Xunit;

namespace SimulatedConcentrator.Tests
{
    /// <summary>
    /// 接收字节流切帧：半帧、坏帧、连续帧、混合帧类型、数据单元中的 645 帧
    /// </summary>
    public class ProtocolReceiveTests
    {
        #region 手写报文
        /// <summary>
        /// 1376.2 上行 00H F1 确认：68 L=0013 C=81 R(6) AFN=00 DT=01 00 FF FF 00 00 CS=81 16
        /// </summary>
        private static readonly byte[] confirm = Hex("68 13 00 81 00 00 00 00 00 01 00 01 00 FF FF 00 00 81 16");
        /// <summary>
        /// 1376.2 上行 03H F10：C=C1 … CS=CB
        /// </summary>
        private static readonly byte[] report03 = Hex("68 18 00 C1 00 00 00 00 00 02 03 02 01 02 00 00 00 00 00 00 00 00 CB 16");
        /// <summary>
        /// 376.1 帧：68 L L L L 68，L=0032（用户数据 12 字节）
        /// </summary>
        private static readonly byte[] frame3761 = Hex("68 32 00 32 00 68 88 01 00 02 00 02 00 60 00 00 01 00 EE 16");
        /// <summary>
        /// 645-2007 读数应答：表 000000000001，C=91，DI 00 01 00 00，数据 34 12 00 00
        /// </summary>
        private static readonly byte[] reply645 = Hex("68 01 00 00 00 00 00 68 91 08 33 33 34 33 67 45 33 33 49 16");
        /// <summary>
        /// 645-1997 读数应答：表 000000000002，C=81，DI 05 00，数据 01 02 03 04
        /// </summary>
        private static readonly byte[] reply97 = Hex("68 02 00 00 00 00 00 68 81 06 38 33 34 35 36 37 9A 16");
        /// <summary>
        /// 1376.2 上行 13H F1，数据单元里带上面的 645 应答帧
        /// </summary>
        private static readonly byte[] up13H = Hex("68 33 00 81 04 10 00 00 00 03 01 00 00 00 00 00 00 00 00 00 00 00 13 01 00 00 00 02 14 "
            + "68 01 00 00 00 00 00 68 91 08 33 33 34 33 67 45 33 33 49 16 6B 16");

        /// <summary>
        /// Parses space-separated hex pairs, e.g. "68 13" gives 0x68, 0x13.
        /// </summary>
        private static byte[] Hex(string _text)
        {
            return _text.Split(' ').Select(s => System.Convert.ToByte(s, 16)).ToArray();
        }

        /// <summary>
        /// Concatenates the parts in order into one array.
        /// </summary>
        private static byte[] Join(params byte[][] _parts)
        {
            return _parts.SelectMany(p => p).ToArray();
        }

        private static void Feed(ProtocolReceiveClass _prc, byte[] _data)
        {
            _prc.ReceiveData(_data, _data.Length);
        }

        /// <summary>
        /// Dequeues until TryDequeue fails, so the list holds every frame ready at the call, oldest
        /// first.
        /// </summary>
        private static List<ProtocolReceiveClass.DataAnalysisResult> Drain(ProtocolReceiveClass _prc)
        {
            List<ProtocolReceiveClass.DataAnalysisResult> _list = new List<ProtocolReceiveClass.DataAnalysisResult>();
            ProtocolReceiveClass.DataAnalysisResult _r;
            while (_prc.RxQueue.TryDequeue(out _r))
            {
                _list.Add(_r);
            }
            return _list;
        }
        #endregion

        [Fact]
        public void Stream_PartialCorruptAndBackToBackFrames()
        {
            ProtocolReceiveClass _prc = new ProtocolReceiveClass(2000, ProtocolReceiveClass.FrameType.Frame3761, ProtocolReceiveClass.FrameType.Frame3762);
            // Cloned so the shared confirm array stays intact for later asserts.
            byte[] _corrupt = (byte[])confirm.Clone();
            // Length - 2 indexes the checksum, just before the closing 16; the valid value is 81.
            _corrupt[_corrupt.Length - 2] = 0x80;//校验和错

            //杂字节 + 整帧 + 半帧
            Feed(_prc, Join(Hex("00 11 68"), confirm, report03.Take(10).ToArray()));
            // The stray 68 in the leading junk must not start a frame, and the first ten bytes of
            // report03 stay buffered instead of being returned.
            List<ProtocolReceiveClass.DataAnalysisResult> _got = Drain(_prc);
            Assert.Single(_got);
            Assert.Equal(confirm, _got[0].data);
            Assert.Equal(ProtocolReceiveClass.FrameType.Frame3762, _got[0].fType);

            //半帧的其余部分 + 坏帧 + 连续两帧（其一为 376.1）
            Feed(_prc, Join(report03.Skip(10).ToArray(), _corrupt, frame3761, confirm));
            // The buffered head joins its remainder, and the corrupt frame is dropped without
            // losing the two frames after it.
            _got = Drain(_prc);
            Assert.Equal(3, _got.Count);
            Assert.Equal(report03, _got[0].data);
            Assert.Equal(frame3761, _got[1].data);
            Assert.Equal(ProtocolReceiveClass.FrameType.Frame3761, _got[1].fType);
            Assert.Equal(confirm, _got[2].data);

            //逐字节送入也能切出
            foreach (byte b in confirm)
            {
                Feed(_prc, new byte[] { b });
            }
            // Single also proves that the nineteen one-byte calls produced no other frame.
            Assert.Equal(confirm, Drain(_prc).Single().data);

            //Release 清空缓存的半帧
            Feed(_prc, confirm.Take(5).ToArray());
            // Without Release the five old bytes would sit in front of the next frame.
            _prc.Release();
            Feed(_prc, confirm);
            Assert.Equal(confirm, Drain(_prc).Single().data);
        }

        [Fact]
        public void MixedTypes_OuterFrameKeptWhole_And645FramesFromDataUnit()
        {
            //南网用法：1376.2 形帧与 645 帧同时切分，13H F1 内的 645 帧不被拆出
            ProtocolReceiveClass _prc = new ProtocolReceiveClass(2000, ProtocolReceiveClass.FrameType.Frame3762, ProtocolReceiveClass.FrameType.Frame645);
            // The FE bytes between frames are skipped, and the 645 frame inside the 13H F1 data
            // unit is not returned on its own.
            Feed(_prc, Join(up13H, Hex("FE FE FE FE"), reply645));
            List<ProtocolReceiveClass.DataAnalysisResult> _got = Drain(_prc);
            Assert.Equal(2, _got.Count);
            Assert.Equal(up13H, _got[0].data);
            Assert.Equal(ProtocolReceiveClass.FrameType.Frame3762, _got[0].fType);
            Assert.Equal(reply645, _got[1].data);
            Assert.Equal(ProtocolReceiveClass.FrameType.Frame645, _got[1].fType);

            //数据单元：协议、长度等前导字节和 FE 唤醒字节跳过；1997 帧按控制码标为 JQ97
            byte[] _unit = Join(Hex("02 00 26 00 FE FE FE FE"), reply645, Hex("FE FE"), reply97);
            List<ProtocolReceiveClass.DataAnalysisResult> _frames = ProtocolReceiveClass.AnalysisByteArray(_unit, ProtocolReceiveClass.FrameType.Frame645);
            Assert.Equal(2, _frames.Count);
            Assert.Equal(reply645, _frames[0].data);
            Assert.Equal(ProtocolReceiveClass.FrameType.Frame645, _frames[0].fType);
            Assert.Equal(reply97, _frames[1].data);
            // reply97 has control code 81 where reply645 has 91.
            Assert.Equal(ProtocolReceiveClass.FrameType.JQ97, _frames[1].fType);

            //截断的帧不返回
            Assert.Empty(ProtocolReceiveClass.AnalysisByteArray(reply645.Take(15).ToArray(), new[] { ProtocolReceiveClass.FrameType.Frame645 }));
        }

        [Fact]
        public void StalePartialFrame_DroppedAfterSilence()
        {
            //68 40 00 声称 64 字节长的残帧挡住了后面的整帧；静默超过间隔后丢弃残帧，整帧交出
            ProtocolReceiveClass _prc = new ProtocolReceiveClass(2000, ProtocolReceiveClass.FrameType.Frame3762);
            // The claimed length 0x40 exceeds everything fed, so the parser keeps waiting and the
            // whole confirm frame inside is held back.
            Feed(_prc, Join(Hex("68 40 00 81 00"), confirm));
            Assert.Empty(Drain(_prc));
            Thread.Sleep(700);
            // An empty call gives the receiver a chance to notice the silence and drop the stale
            // head.
            _prc.ReceiveData(new byte[0], 0);
            Assert.Equal(confirm, Drain(_prc).Single().data);
        }
    }
}
