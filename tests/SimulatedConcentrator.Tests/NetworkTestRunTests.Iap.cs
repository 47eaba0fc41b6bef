using System.IO;
using System.Linq;
using ClosedXML.Excel;
using Xunit;

namespace SimulatedConcentrator.Tests
{
    public partial class NetworkTestRunTests
    {
        /// <summary>
        /// 16标准_国网升级：子节点模块，约 5 KB 的 .bin 分 5 段以 15H F1 传给 CCO 替身，前后以 10H F112 读版本，测试自行结束
        /// </summary>
        [Fact]
        public void GdwUpgradeSendsTheFileAndReadsTheVersionsAgain()
        {
            string _bin = Path.Combine(Path.GetTempPath(), "sc_iap_" + System.Guid.NewGuid().ToString("N") + ".bin");
            File.WriteAllBytes(_bin, Enumerable.Range(0, 5000).Select(i => (byte)i).ToArray());

            CableRun _run = CableRun.Start(3, "RRC类型=1\n", "", "", _bin);
            File.Delete(_bin);

            Assert.Contains("Add 3 address", _run.Log);
            // 升级前版本 0100（低字节在前），5 段各有应答，升级后版本 0101
            string[] _versions = _run.Log.Split('\n').Where(l => l.Contains("check Ver")).ToArray();
            Assert.Equal(2, _versions.Length);
            Assert.Contains("01 00 00 00 00 00 00 01", _versions[0]);
            Assert.Contains("01 00 00 00 00 00 01 01", _versions[1]);
            Assert.Equal(5, _run.Log.Split('\n').Count(l => l.Contains("15H-F1")));
            Assert.Contains("文件升级用时", _run.Log);
            string _notUpgraded = _run.Log.Substring(_run.Log.IndexOf("未升级成功的节点"));
            Assert.DoesNotContain("00000000000", _notUpgraded);
            // 工作簿只有 Node 表，每个电表一行
            Assert.False(_run.Workbook.Worksheets.Contains("Round"));
            IXLWorksheet _node = _run.Workbook.Worksheet("Node");
            Assert.Equal("升级前版本", _node.Cell(1, 3).GetString());
            for (int _row = 2; _row <= 4; _row++)
            {
                Assert.Equal("00000000000" + (_row - 1), _node.Cell(_row, 2).GetString());
            }
        }

        [Fact]
        public void GdwUpgradeReleasesTheFileAfterReadingIt()
        {
            string _bin = Path.Combine(Path.GetTempPath(), "sc_iap_" + System.Guid.NewGuid().ToString("N") + ".bin");
            File.WriteAllBytes(_bin, new byte[1500]);

            new NetTest_IAP(null, null, _bin, "子节点模块", 1);
            File.Open(_bin, FileMode.Open, FileAccess.Write, FileShare.None).Dispose();
            File.Delete(_bin);
        }
    }
}
