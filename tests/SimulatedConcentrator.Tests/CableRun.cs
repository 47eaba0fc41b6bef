/*
 * Runs the built program end to end the way a user would and collects what it leaves behind. Start
 * writes a fresh working folder with an address file and an ini file, then launches
 * stubs/cable/start.sh through bash and waits for the program to close by itself. Afterwards it
 * finds the one report folder the run produced and loads its text log and its optional workbook.
 * AssertAllMetersRead then checks the workbook's Node sheet against the three addresses that Start
 * wrote.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using ClosedXML.Excel;

namespace SimulatedConcentrator.Tests
{
    /// <summary>
    /// 像用户一样从命令行运行程序（true 配置文件）：经 stubs/cable/start.sh 接上虚拟串口和 CCO 模块替身，
    /// 程序测试一轮后自行关闭；返回报告目录中的日志和工作簿
    /// </summary>
    internal sealed class CableRun
    {
        /// <summary>
        /// Full text of the report's log file, that is the single .txt in the report folder that
        /// does not end in _addr.txt.
        /// </summary>
        public string Log { get; private set; }
        public string ReportDirectory { get; private set; }
        /// <summary>
        /// Null when the run left no .xlsx in the report folder, so AssertAllMetersRead must only
        /// be called after a run that produced a workbook.
        /// </summary>
        public XLWorkbook Workbook { get; private set; }

        /// <summary>
        /// Walks up from the test binaries' folder, one parent per pass, until it reaches a folder
        /// that contains stubs/cable/start.sh.
        /// </summary>
        private static string RepoRoot()
        {
            string _dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(_dir, "stubs", "cable", "start.sh")))
            {
                // The trailing slash is trimmed first, because GetDirectoryName of "a/b/" would
                // only drop the empty last segment and return "a/b" again.
                _dir = Path.GetDirectoryName(_dir.TrimEnd('/'));
            }
            return _dir;
        }

        /// <param name="_type">集中器版本序号（类型框中的位置）</param>
        /// <param name="_extraBasic">基本项中追加的行</param>
        /// <param name="_ccoArgs">CCO 模块替身的选项，如 --silent 000000000002</param>
        /// <param name="_dialogPath">程序中文件对话框的回答（环境变量 SIMCONC_DIALOG_PATH），如升级文件 .bin</param>
        public static CableRun Start(int _type, string _extraBasic = "", string _ccoArgs = "", string _programArgsTail = "", string _dialogPath = null)
        {
            // The GUID makes the folder unique to this run, and the pkill pattern and the report
            // lookup below both rely on that.
            string _wf = Path.Combine(Path.GetTempPath(), "sc_run_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_wf);
            // Three addresses: two on the first line separated by a space and one on the second,
            // matching rows 2 to 4 that AssertAllMetersRead expects.
            File.WriteAllText(Path.Combine(_wf, "addr.txt"), "000000000001 000000000002\n000000000003\n");
            string _ini = Path.Combine(_wf, "set.ini");
            // _extraBasic lands inside the [基本项] section just before [抄表数据项], so every line it
            // adds must end with "\n".
            File.WriteAllText(_ini, "[基本项]\n集中器版本=" + _type + "\n轮数限制使能=True\n测试轮数=1\n主节点地址使能=True\n主节点地址=1234567890\n"
                + "最大任务数=2\n单任务数据项数=1\n数据项失败次数=1\n" + _extraBasic
                + "[抄表数据项]\nDT645_00000000=True\nDT645_00000001=True\n"
                + "[表地址]\n文件存储路径=" + Path.Combine(_wf, "addr.txt") + "\n[串口配置]\n串口名称=COM1\n串口波特率=9600\n");

            // _programArgsTail is appended straight after the quoted ini path with no separator,
            // so a caller must begin it with a space.
            ProcessStartInfo _psi = new ProcessStartInfo("bash", "\"" + Path.Combine(RepoRoot(), "stubs", "cable", "start.sh") + "\" \"" + _wf + "\" true \"" + _ini + "\"" + _programArgsTail)
            {
                UseShellExecute = false
            };
            // CCO_ARGS is set on every run, even to an empty string, whereas SIMCONC_DIALOG_PATH
            // is only set when a dialog answer is given.
            _psi.EnvironmentVariables["CCO_ARGS"] = _ccoArgs;
            if (_dialogPath != null)
            {
                _psi.EnvironmentVariables["SIMCONC_DIALOG_PATH"] = _dialogPath;
            }
            using (Process _p = Process.Start(_psi))
            {
                // 300000 ms is five minutes; within that time the program has to finish its single
                // configured round and exit.
                if (!_p.WaitForExit(300000))
                {
                    // pkill -f matches full command lines, so this stops every process whose
                    // arguments contain this run's unique folder path.
                    Process.Start("pkill", "-f " + _wf).WaitForExit();
                    throw new TimeoutException("程序未自行结束");
                }
            }

            CableRun _run = new CableRun();
            // The report folder is searched for as a sibling of the working folder, one name that
            // starts with the folder name, a backslash and the report title; the length test skips
            // a name equal to the bare prefix.
            string _prefix = Path.GetFileName(_wf) + "\\模拟集中器测试报告\\";
            _run.ReportDirectory = Directory.GetDirectories(Path.GetDirectoryName(_wf)).Single(d => Path.GetFileName(d).StartsWith(_prefix) && Path.GetFileName(d).Length > _prefix.Length);
            // Single throws unless exactly one log .txt is present, so a run that wrote no log, or
            // more than one, fails here.
            _run.Log = File.ReadAllText(Directory.GetFiles(_run.ReportDirectory, "*.txt").Single(f => !f.EndsWith("_addr.txt")));
            // SingleOrDefault gives null when there is no workbook, but it still throws when there
            // is more than one.
            string _xlsx = Directory.GetFiles(_run.ReportDirectory, "*.xlsx").SingleOrDefault();
            _run.Workbook = _xlsx == null ? null : new XLWorkbook(_xlsx);
            return _run;
        }

        /// <summary>
        /// Node 表中每个电表一行：发送、接收次数与成功率；不应答的电表 _silent 收到 0 次
        /// </summary>
        public void AssertAllMetersRead(string _silent = null)
        {
            IXLWorksheet _node = Workbook.Worksheet("Node");
            // Rows 2 to 4 hold the three meters in file order, with row 1 the header and row 5 the
            // summary.
            for (int _row = 2; _row <= 4; _row++)
            {
                // Row 2 gives "000000000001" and row 4 gives "000000000003"; the padding only
                // works because the suffix stays a single digit.
                string _address = "00000000000" + (_row - 1);
                Xunit.Assert.Equal(_address, _node.Cell(_row, 2).GetString());
                // Sends must be above zero even for the silent meter, since it is still polled.
                Xunit.Assert.True(_node.Cell(_row, 3).GetDouble() > 0);
                // A silent meter must show 0 receives; any other meter must have received exactly
                // as many times as it was sent to.
                Xunit.Assert.Equal(_address == _silent ? 0 : _node.Cell(_row, 3).GetDouble(), _node.Cell(_row, 4).GetDouble());
                Xunit.Assert.Equal(_address == _silent ? 0 : 1.0, _node.Cell(_row, 6).GetDouble());
            }
            Xunit.Assert.Equal("统计", _node.Cell(5, 1).GetString());
            // FormulaA1 is checked instead of the value, so the summary must be stored as a live
            // AVERAGE formula.
            Xunit.Assert.Equal("AVERAGE(F2:F4)", _node.Cell(5, 6).FormulaA1);
        }
    }
}
