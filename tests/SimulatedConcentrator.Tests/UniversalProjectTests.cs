using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UniversalProject;
using Xunit;

namespace SimulatedConcentrator.Tests
{
    /// <summary>
    /// UniversalProject 替身（Ini、UsefullFuncClass）的测试
    /// </summary>
    public class UniversalProjectTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "up_tests_" + Guid.NewGuid().ToString("N"));

        public UniversalProjectTests()
        {
            Directory.CreateDirectory(dir);
        }
        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        #region Ini
        [Fact]
        public void Ini_WriteThenRead_KeepsSectionsOrderAndOverwrites()
        {
            string _path = Path.Combine(dir, "sub", "设置.ini");
            Ini _ini = new Ini(_path);
            Assert.Empty(_ini.ReadValues());
            Assert.Equal(string.Empty, _ini.ReadValue("键", "节"));

            _ini.Write("基本项", "集中器类型", "0");
            _ini.Write("抄表数据项", "DT645_00010000", "True");
            _ini.Write("抄表数据项", "JQ97_4", "False");
            _ini.Write("基本项", "轮次", "3");
            _ini.Write("表地址", "文件存储路径", @"C:\a=b\addr.txt");
            _ini.Write("基本项", "集中器类型", "2");

            List<IniStruct> _all = new Ini(_path).ReadValues();
            Assert.Equal(new[] { "基本项", "抄表数据项", "表地址" }, _all.Select(_s => _s.Section));
            IniStruct _basic = _all[0];
            Assert.Equal(new[] { "集中器类型", "轮次" }, _basic.Select(_p => _p.Key));
            Assert.Equal("2", _basic["集中器类型"]);
            Assert.True(_basic.ContainKey("轮次"));
            Assert.False(_basic.ContainKey("无"));
            Assert.Equal(new[] { "DT645_00010000=True", "JQ97_4=False" }, _all[1].Select(_p => _p.Key + "=" + _p.Value));

            Assert.Equal(@"C:\a=b\addr.txt", _ini.ReadValue("文件存储路径", "表地址"));
            Assert.Equal(string.Empty, _ini.ReadValue("文件存储路径", "基本项"));
            Assert.Contains("[表地址]", File.ReadAllText(_path, System.Text.Encoding.UTF8));
        }
        #endregion

        #region 表地址文件
        [Fact]
        public void ReadAddressFromFile_SplitsOnSpacesAndLineBreaks()
        {
            string _path = Path.Combine(dir, "addr.txt");
            File.WriteAllText(_path, "000000000001 000000000002\r\n\r\n  000000000003\n\n000000000004  \n");
            Assert.Equal(new[] { "000000000001", "000000000002", "000000000003", "000000000004" },
                UsefullFuncClass.ReadAddressFromFile(_path));
        }
        #endregion

        #region 十六进制与查找
        [Fact]
        public void HexHelpers_ConvertAndSearch()
        {
            byte[] _addr = UsefullFuncClass.HexStringToHexByte("000000000001");
            Assert.Equal(new byte[] { 0, 0, 0, 0, 0, 1 }, _addr);
            Assert.Equal(new byte[] { 0x68, 0x0F, 0xAB }, UsefullFuncClass.stringToHexByte("68 0F ab"));
            Assert.Equal("68 0F AB", UsefullFuncClass.byteToHexString(new byte[] { 0x68, 0x0F, 0xAB }));
            Assert.Equal("000000000001", _addr.byteToHexStringNoSpace());

            byte[] _frame = { 0xFE, 0xFE, 0x68, 0x01, 0x02, 0x16 };
            Assert.True(new byte[] { 0x68, 0x01, 0x02 }.InquireByteArrayIsExsit(_frame));
            Assert.True(UsefullFuncClass.InquireByteArrayIsExsit(_addr, (byte[])_addr.Clone(), 0, 0));
            Assert.False(UsefullFuncClass.InquireByteArrayIsExsit(_addr, UsefullFuncClass.HexStringToHexByte("000000000002")));
            Assert.False(UsefullFuncClass.InquireByteArrayIsExsit(new byte[] { 0x01, 0x68 }, _frame, 0, 0));

            Assert.Equal("A", UsefullFuncClass.NumberToLetter(1));
            Assert.Equal("Z", UsefullFuncClass.NumberToLetter(26));
            Assert.Equal("AA", UsefullFuncClass.NumberToLetter(27));
            Assert.Equal("AZ", UsefullFuncClass.NumberToLetter(52));
        }
        #endregion
    }
}
