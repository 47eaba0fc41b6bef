/*
 * Drives a multi-round test of a serial-port device as a state machine. Start reads options from
 * the form, creates the output folder, log, config copy and Excel workbook, opens the port, starts
 * the receive thread and sends the Pause frame. Each tick of the one-shot controlTimer runs the
 * loopControl handler for netTestState; most handlers send a frame through Send, which re-arms
 * controlTimer, and set the state the next tick will act on. A round goes through time setting,
 * batched address adding, batched node-list queries and a reading phase in which tasks from
 * taskList run and taskTimer fires for whichever working task times out first. Replies and
 * timeouts pass through HandleReceiveTask and RoundRxHandle into roundStatistic, whose TheEndTime
 * event leads to RoundEndFunction and then the next round, while the receive thread hands parsed
 * 3762 and 3761 frames to the subclass's Handle3762Frame. Stop tears everything down and reformats
 * the workbook through Excel COM.
 */
using BLL;
using LogShowAndSave;
using Microsoft.Office.Interop.Excel;
using Microsoft.Win32;
using Model;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Timers;
using System.Windows.Forms;
using UniversalForm;
using UniversalProject;

namespace SimulatedConcentrator
{
    /// <summary>
    /// 网络化测试基础类
    /// </summary>
    abstract class NetTest
    {
        #region 变量定义
        #region 类定义
        /// <summary>
        /// One-shot timer (AutoReset is false) that drives the state machine: each Elapsed runs
        /// exactly one handler, and nothing runs again until a handler, Send or ControlTimerStart
        /// enables it again.
        /// </summary>
        protected System.Timers.Timer controlTimer;  //控制定时器
        /// <summary>
        /// One-shot timer armed by SetTimeCounterFromTheMinTaskTimeout with the smallest remaining
        /// timeout among working tasks; its Elapsed goes to WaitTimeoutFunction.
        /// </summary>
        protected System.Timers.Timer taskTimer;

        /// <summary>
        /// 测试状态接续变量
        /// </summary>
        protected enum NetTestState
        {
            /// <summary>
            /// Values are the keys of loopControl; when controlTimer fires, controlTimer_Elapsed
            /// looks up netTestState there and runs the mapped handler, so a state must have an
            /// entry before the timer can fire in it.
            /// </summary>
            Pause,
            RoundInit,      //初始化
            ClearArchives,  //清档案
            ClearTask,      //清除之前未完成的所有任务
            Reset,          //复位

            ReStart,        //重启
            startRRC,       //开启RRC模式

            A_CCOAddr,      //添加集中器通信地址
            A_MeterAddr,    //添加电表地址

            ReadMeter,      //抄读电表

            RoundEnd,       //轮结束
            Idle,           //空闲
            Confirm,        //确认报文

            Timer,          //广播对时
            Route_Tx,       //路由测试发送部分
            Route_Rx,       //路由测试解析回复部分
            IAP_TxFile,     //传文件
            CheckNet,       //检查从节点入网列表
            IAP_CheckVer,   //检查设备版本
            Wait_03H_F10,   //抄备结束时间点前，保持统计并清档案
        }
        /// <summary>
        /// netTestState is the state whose handler the next controlTimer tick runs; nextTestState
        /// holds the step chosen to follow, set by Start, roundStatistic_TheEndTime and
        /// RoundEndFunction.
        /// </summary>
        protected NetTestState netTestState;
        protected NetTestState nextTestState;
        /// <summary>
        /// Thread running receiveFunction; rxMutex is held for one dequeue-and-handle pass at a
        /// time, so Stop can take it and abort the thread between frames rather than in the middle
        /// of one.
        /// </summary>
        private Thread rxThread;
        private Mutex rxMutex { get; set; }

        #region 报文处理
        /// <summary>
        /// 全局报文处理日志 包括Show和Save
        /// </summary>
        internal ShowAndSave recordLog;
        /// <summary>
        /// 串口操作
        /// </summary>
        protected SerialPortConnect spConnect;
        /// <summary>
        /// 抄读侧协议解析类
        /// </summary>
        protected ProtocolReceiveClass receiveByProtocol;
        #endregion

        /// <summary>
        /// 数据管理类
        /// </summary>
        protected AccessDB dbClass;
        /// <summary>
        /// 探测库标题
        /// </summary>
        protected string[] dataBaseTitle;
        /// <summary>
        /// 统计结果存储
        /// </summary>
        public static string filePath;
        public static string filePathExcel;
        public static string filePathAccess;
        /// <summary>
        /// 抄读任务
        /// </summary>
        protected List<NetTestTask> taskList;
        /// <summary>
        /// 每轮抄表时间统计类
        /// </summary>
        protected RoundOfConcentrator roundStatistic;
        /// <summary>
        /// 状态转换Map
        /// </summary>
        protected Dictionary<NetTestState, Func<int>> loopControl;

        /// <summary>
        /// 统计结果存储
        /// </summary>
        private MyExcel infoExcel;

        /// <summary>
        /// 测试结束事件
        /// </summary>
        internal event EventHandler activeStop;
        #endregion

        #region 状态变量
        /// <summary>
        /// 测试任务启动标志
        /// </summary>
        protected bool isStart;
        /// <summary>
        /// Set to true by Send whenever it arms a wait and cleared by SendTimeToCCO;
        /// AddMeterAddressFunction reads it on entry to decide whether the last address batch has
        /// to be sent again.
        /// </summary>
        protected bool timeout;
        /// <summary>
        /// 此变量经验证：控制定时器开启后，在形成并发任务过程中经常被非定时器的报文变化线程调用，无法保证定时器稳定连续，即不可设置为定时器线程中访问变量。
        /// </summary>
        protected bool isPause = false;
        /// <summary>
        /// True until every address has been added once; while it is true AddMeterAddressFunction
        /// creates the MeterOfConcentrator records. CreatMeterList sets it back to true.
        /// </summary>
        protected bool isFirstRound = true;
        protected bool isDayFreezeTime;
        /// <summary>
        /// Set by Stop; the receive loop ends on it and controlTimer_Elapsed, WaitTimeoutFunction
        /// and HandleReceiveTask return at once when it is true.
        /// </summary>
        protected bool isMustStop = false;
        /// <summary>
        /// True while HandleReceiveTask is handling a result; Stop and RoundEndFunction loop until
        /// it is false, with a helper thread forcing it to false after 1 s so the loops cannot wait
        /// forever.
        /// </summary>
        protected bool isWorking = false;
        /// <summary>
        /// Copied from the form in Start; when set, SendTimeToCCO moves to A_CCOAddr before adding
        /// meters, and the first ClearArchives pass sends the clear-archives frame instead of
        /// skipping it.
        /// </summary>
        protected bool isChangeHostAddress;

        /// <summary>
        /// Cleared at the start of every round in EveryRoundInit.
        /// </summary>
        protected long receiveCount = 0;
        private readonly object lockReceive = new object();
        /// <summary>
        /// lockControlTimer keeps two controlTimer ticks from running handlers at the same time;
        /// lockTask serialises task starting in ReadMeterFunction.
        /// </summary>
        private readonly object lockControlTimer = new object();
        private readonly object lockTask = new object();
        #endregion

        #region 参数配置
        /// <summary>
        /// 模拟集中器地址，AFFF
        /// </summary>
        protected byte[] hostAddress;
        /// <summary>
        /// 表地址
        /// </summary>
        protected List<byte[]> meterArray;
        /// <summary>
        /// 测试轮次
        /// </summary>
        protected int roundNumCount;
        /// <summary>
        /// 每轮次表地址计数
        /// </summary>
        protected int meterNumCount;
        /// <summary>
        /// 测试任务组数量
        /// </summary>
        protected int taskNums;
        /// <summary>
        /// 超时最小的任务序号
        /// </summary>
        protected int minTimeoutTaskIndex = 0;
        /// <summary>
        /// 本轮已入网节点个数
        /// </summary>
        protected int assoc_num;
        /// <summary>
        /// Counts restarts allowed by RestartTask, which refuses once the count exceeds taskNums;
        /// Start and ReadMeterFunction set it back to 0.
        /// </summary>
        protected int taskFailNums;
        /// <summary>
        /// Size of the last batch, set by AddMeterAddressFunction to the addresses sent and by
        /// CheckNetFunction to the nodes asked for; used to rewind meterNumCount after a timeout
        /// and compared with the reply count in Handle10HF21.
        /// </summary>
        protected int addMeterLast = 0;
        /// <summary>
        /// Flag swapped with Interlocked in ReturnIdleTask so only one caller scans taskList at a
        /// time; a caller arriving during a scan gets null instead of waiting.
        /// </summary>
        private int searchTask = 0;
        protected TestType testType;
        /// <summary>
        /// 设置测试规约类型TestType
        /// </summary>
        internal enum TestType
        {
            GDW,
            South
        }
        #region 配置的测试选项
        /// <summary>
        /// 可设置用于显示任务编号
        /// </summary>
        private string txTestTaskNum;
        /// <summary>
        /// maxRound设置最大测试轮
        /// </summary>
        private bool isLimitRoundNum;
        /// <summary>
        /// When set from the form, Start moves to Reset after Pause and ResetFunction sends the
        /// reset frame; otherwise the reset step is skipped.
        /// </summary>
        private bool firstRoundRst;
        /// <summary>
        /// Enables the netAssocRateValue threshold check in CheckNetFunction.
        /// </summary>
        private bool limitNetAssocRate;
        /// <summary>
        /// 最大测试轮数
        /// </summary>
        private int roundNum;
        /// <summary>
        /// 入网率阈值（%），达到后禁止从节点事件上报
        /// </summary>
        private int netAssocRateValue;
        /// <summary>
        /// Static values stored by SetMeterInfo and passed to each MeterOfConcentrator that
        /// AddMeterAddressFunction creates.
        /// </summary>
        protected static bool isPrime = false;
        protected static int primeNum;
        #endregion
        #endregion

        #region 常量定义
        /// <summary>
        /// 数据库文件名
        /// </summary>
        public const string dbName = "信息";
        /// <summary>
        /// Switched by SetRealTimePrint and passed to ShowSave by Send and HandleReceiveTask.
        /// </summary>
        internal static bool isRealTimePrint = true;
        /// <summary>
        /// 生成报文内Info属性
        /// </summary>
        public const string stringInfo = "Info";
        /// <summary>
        /// 报告文件名
        /// </summary>
        public const string directoryName = @"\模拟集中器测试报告\";
        /// <summary>
        /// 定义间隔5s
        /// </summary>
        protected const int interval_5s = 5000;
        /// <summary>
        /// All intervals are milliseconds for controlTimer and taskTimer; Send treats an interval
        /// of 0 as send without arming a wait.
        /// </summary>
        protected const int interval_1ms = 1;
        protected const int interval_100ms = 100;
        protected const int interval_300ms = 300;
        protected const int interval_500ms = 500;
        protected const int interval_20s = 20000;
        protected const int interval_1s = 1000;

        /// <summary>
        /// Largest batch in one add-address frame and in one node-list query. With 40 addresses,
        /// AddMeterAddressFunction sends batches of 15, 15 and 10.
        /// </summary>
        protected const int addMeterMax = 15;

        /// <summary>
        /// Used by NetTestUpdateExcelTable_COM to find the process that owns the Excel window so it
        /// can be killed afterwards.
        /// </summary>
        [DllImport("User32.dll", CharSet = CharSet.Auto)]
        public static extern int GetWindowThreadProcessId(IntPtr hwn, out int ID);
        #endregion
        #endregion

        /// <summary>
        /// 虚拟抽象报文接收处理函数
        /// </summary>
        protected abstract void Handle3762Frame(byte[] _data);

        /// <summary>
        /// 构造供子类使用-构造需要创建设备类，子类进行创建
        /// </summary>
        public NetTest(ShowAndSave _recordLog)
        {
            // The control timer is created first so ControlTimerStart works at once. spConnect and
            // receiveByProtocol are not set here; a subclass must create them before Start or
            // Stop, which use both.
            ControlTimerCreat();

            taskTimer = new System.Timers.Timer();
            taskTimer.AutoReset = false;
            taskTimer.Elapsed += new System.Timers.ElapsedEventHandler(TaskTimer_Elapsed);

            recordLog = _recordLog;
            // Delegates built from the virtual handlers (AddMeterAddressFunction,
            // CheckNetFunction, RoundEndFunction) call the subclass overrides, so subclasses
            // change behaviour without rebuilding the map.
            CreateLoopFunDic();
        }
        /// <summary>
        /// 抄表过程信息存储
        /// </summary>
        /// <param name="_path">配置文件路径</param>
        internal string CreatSaveAndShowInfoList(string _path)
        {
            // Builds the layout <config folder>\模拟集中器测试报告\<stamp><suffix>\<stamp><suffix> with
            // extensions .ini, .txt, .xlsx and .accdb, where the suffix is a test-kind label plus
            // the port name, for example "<stamp>_国网并发_COM3".
            string _saveFileDirectory = Path.GetDirectoryName(_path) + directoryName;
            if (!Directory.Exists(_saveFileDirectory))
            {
                Directory.CreateDirectory(_saveFileDirectory);
            }
            // The timestamp is taken once and used for both the folder and the file names, so
            // every output of one run shares it.
            string _sTimeNow = DateTime.Now.ToString("yyyyMMddHHmmss");
            _saveFileDirectory += _sTimeNow;
            string _sSavePath = string.Empty;
            // The label comes from the runtime type; a subclass not listed here gets only the port
            // name in the suffix.
            if (this is NetTest_GDW_SIMU)
            {
                _sSavePath += "_国网并发";
            }
            else if (this is NetTest_NDW)
            {
                _sSavePath += "_南网并发";
            }
            else if (this is NetTest_GDW_Route)
            {
                _sSavePath += "_国网路由";
            }
            else if (this is NetTest_IAP)
            {
                _sSavePath += "_国网升级";
            }
            else if (this is NetTest_GDW_READ)
            {
                _sSavePath += "_国网点抄";
            }
            // spConnect must already exist here because its port name is part of the path.
            _sSavePath += "_" + spConnect.Port.PortName;
            _saveFileDirectory += _sSavePath;
            if (!Directory.Exists(_saveFileDirectory))
            {
                Directory.CreateDirectory(_saveFileDirectory);
            }
            filePath = Path.Combine(_saveFileDirectory, _sTimeNow);
            filePath += _sSavePath;
            //复制ini
            if (File.Exists(_path))
            {
                // The copied .ini, not the original, is the file read below, so later edits to the
                // source config do not affect this run's record.
                File.Copy(_path, filePath + ".ini");
            }
            filePathExcel = filePath + ".xlsx";
            filePathAccess = filePath + ".accdb";
            recordLog.CreatNewLogFile(filePath + ".txt");
            recordLog.ShowSave("创建日志文件：" + filePath + ".txt", stringInfo, ShowAndSave.Option.SaveAndShow, 0, false, true, true);

            // The address-table path is read from section "文件存储路径", key "表地址"; if that file exists
            // it is stored next to the results as _addr.txt.
            UniversalProject.Ini _ini = new UniversalProject.Ini(filePath + ".ini");
            string _addPath = _ini.ReadValue("文件存储路径", "表地址");
            if (File.Exists(_addPath))
            {
                //复制表地址
                File.Copy(_addPath, filePath + "_addr.txt");
            }

            #region 创建Excel文件 并Creat列名
            //创建Excel文件
            bool _isReady = false;
            // The workbook is built on a worker thread while this thread pumps Windows messages
            // until _isReady is set, so the form keeps repainting during the Excel work.
            Thread _creat = new Thread(() =>
            {
                infoExcel = new MyExcel();
                infoExcel.CreatExcel(filePathExcel, true);
                infoExcel.UpdateConnectionStr(filePathExcel);
                recordLog.ShowSave("创建统计Excel文件:" + filePathExcel, stringInfo, ShowAndSave.Option.SaveAndShow, 0, false, true, true);

                // IAP tests get no Round sheet; the Node sheet is created for every test kind.
                if (this is NetTest_IAP)
                {

                }
                else
                {
                    RoundOfConcentrator.CreatExcelTitle(infoExcel);
                    recordLog.ShowSave("创建Excel Round sheet成功", stringInfo, ShowAndSave.Option.SaveAndShow, 0, false, true, true);
                }
                MeterOfConcentrator.CreatExcelTitle(infoExcel);
                recordLog.ShowSave("创建Excel Node sheet成功", stringInfo, ShowAndSave.Option.SaveAndShow, 0, false, true, true);

                _isReady = true;
            });
            _creat.Start();
            while (!_isReady)
            {
                System.Windows.Forms.Application.DoEvents();
            }
            #endregion

            return filePath;
        }

        #region 测试初始化
        /// <summary>
        /// 轮次参数初始化
        /// </summary>
        /// <param name="_isLimitTime">是否限制轮间隔时间</param>
        /// <param name="_minInterval">最小轮间隔</param>
        /// <param name="_maxInterval">最大轮间隔时间</param>
        /// <param name="_dgv">DataGridView</param>
        /// <param name="_dataUnitBoxSelected">选择的数参个数</param>
        internal static void SetRoundInfo(bool _isLimitTime, int _minInterval, int _maxInterval,
            DataGridView _dgv, int _dataUnitBoxSelected)
        {
            // Passes the round-table settings straight to RoundOfConcentrator, which builds its
            // grid from them.
            RoundOfConcentrator.CreatRoundStaticDGV(_isLimitTime, _minInterval, _maxInterval, _dgv, _dataUnitBoxSelected);
        }
        /// <summary>
        /// 抄表内容参数初始化
        /// </summary>
        /// <param name="_dataUnitBox">数参种类</param>
        /// <param name="_tryNumsDataUnit">最大轮次读取数参类型种类，否则任务失败</param>
        /// <param name="_dataUnitNumsOneTask">每个任务组中读取数参个数</param>
        /// <param name="_dgv">DataGridView</param>
        /// <param name="_dataUnitFailEn">是否数参类型种类失败切换控制</param>
        /// <returns>bool 是否创建成功</returns>
        internal static bool SetMeterInfo(CheckedListBox _dataUnitBox, int _tryNumsDataUnit, int _dataUnitNumsOneTask,
            DataGridView _dgv, bool _dataUnitFailEn = true, bool _isPrime = false, int _primeNum = 0)
        {
            // Collects the text of the checked data-unit items; with none checked it returns false
            // before isPrime, primeNum or MeterOfConcentrator are touched.
            string[] _dataUnitArray = new string[_dataUnitBox.CheckedItems.Count];
            for (int i = 0; i < _dataUnitBox.CheckedItems.Count; i++)
            {
                _dataUnitArray[i] = _dataUnitBox.CheckedItems[i].ToString();
            }
            if (_dataUnitArray.Length == 0)
            {
                return false;
            }

            isPrime = _isPrime;
            primeNum = _primeNum;

            MeterOfConcentrator.SetMeterInfo(_dataUnitArray, _tryNumsDataUnit, _dataUnitNumsOneTask, _dgv, _dataUnitFailEn);
            return true;
        }
        /// <summary>
        /// 抄表任务初始化
        /// </summary>
        /// <param name="_timeoutValue">每次任务timeout超时值</param>
        /// <returns>bool 是否创建成功</returns>
        internal static bool SetTaskInfo(int _timeoutValue)
        {
            // Converts seconds to milliseconds and adds 500 ms, for example 8 s gives 8500 ms;
            // this value is also the ceiling in SetTimeCounterFromTheMinTaskTimeout.
            NetTestTask.timeoutMax = _timeoutValue * interval_1s + interval_500ms;

            return true;
        }
        #endregion

        /// <summary>
        /// 开始测试
        /// </summary>
        /// <param name="main">使用mainForm内参数和UI元素</param>
        /// <param name="_filePath">配置文件路径</param>
        /// <returns></returns>
        internal bool Start(mainShowForm main, string _filePath)
        {
            bool _result = false;

            // Round-limit and first-round-reset options are read before any file is created,
            // because EveryRoundInit and ResetFunction consult them later.
            isLimitRoundNum = main.netTestRoundNumEn_checkBox.Checked;
            firstRoundRst = main.netTestFirstRoundRst_checkBox.Checked;
            roundNum = (int)main.netTestMaxRoundNums_numericUpDown.Value;
            DateTime _sTime = DateTime.Now;
            CreatSaveAndShowInfoList(_filePath);
            // Logs how many milliseconds the file and workbook creation took, under the tag
            // "time".
            recordLog.ShowSave((DateTime.Now - _sTime).TotalMilliseconds.ToString(), "time", ShowAndSave.Option.SaveAndShow, 0, false, true, true);
            // If no address is checked, Start returns false, leaving the created files in place
            // without opening the port or starting threads.
            if (CreatMeterList(main.netTestMeterAddress_checkedListBox))
            {
                //获取控制选项
                hostAddress = UsefullFuncClass.HexStringToHexByte(main.netTestHostAddress_textBox.Text.PadLeft(12, '0'));

                taskNums = (int)main.netTestTaskNums_numericUpDown.Value;
                taskFailNums = 0;
                isMustStop = false;
                isWorking = false;
                isChangeHostAddress = main.netTesthostAddress_checkBox.Checked;

                //打开串口
                if (!spConnect.DevStatus)
                {
                    spConnect.Open();
                }
                roundNumCount = 0;
                // EveryRoundInit sets this back to 0 at the start of each round.
                meterNumCount = MeterOfConcentrator.meterList.Count;
                isStart = false;
                isDayFreezeTime = true;
                roundStatistic = null;

                // A new mutex and receive thread are made on each Start; Stop aborts the thread
                // and closes the mutex.
                rxMutex = new Mutex();
                rxThread = new Thread(delegate ()
                {
                    receiveFunction();
                });
                rxThread.Start();

                recordLog.ShowSave("测试开始！", stringInfo, ShowAndSave.Option.SaveAndShow, 0, false, true, true);

                // Chooses the step after Pause: Reset when the first-round reset option is on,
                // ClearArchives otherwise.
                if (firstRoundRst)
                    nextTestState = NetTestState.Reset;
                else
                {
                    nextTestState = NetTestState.ClearArchives;
                }

                limitNetAssocRate = main.netAssocRate_checkBox.Checked;
                // Convert.ToInt32 throws on non-numeric text; 0 or anything above 100 is replaced
                // by 100, so 0 means no limit below full association.
                netAssocRateValue = Convert.ToInt32(main.netAssocRate_textBox.Text);
                if (netAssocRateValue > 100 || netAssocRateValue == 0)
                {
                    netAssocRateValue = 100;
                }


                // Sends the pause frame and arms a 5 s wait; while netTestState stays Pause each
                // tick runs PauseFunction again, which resends and re-arms.
                PauseFunction();
                _result = true;
            }
            return _result;
        }
        /// <summary>
        /// 停止测试
        /// </summary>
        /// <returns></returns>
        internal bool Stop(bool _trigEvent = false)
        {
            bool _result = false;
            // Receiving is released and the port closed before isMustStop is set; from then on the
            // receive loop and timer handlers return at once.
            receiveByProtocol.Release();
            if (spConnect != null && spConnect.DevStatus)
            {
                spConnect.Close();
            }
            isMustStop = true;
            //防止rxThread线程异常中断 isWorking标志消退，导致无法结束等待while循环
            //检测到接收线程抛出异常，就直接终止线程不要等task完成 就可以保证isWorking在计时器关闭并等待200ms退出while循环,计时器不会被开启
            rxMutex.WaitOne();
            if (rxThread != null)
            {
                rxThread.Abort();
            }
            // Helper that forces isWorking to false after 1 s; it is started only when a result is
            // still being handled, so the DoEvents loop below ends within about a second.
            Thread _waitEnd = new Thread(delegate ()
            {
                Thread.Sleep(interval_1s);
                recordLog.ShowSave("强制结束任务", stringInfo, ShowAndSave.Option.SaveAndShow, 0, false, true, true);
                isWorking = false;
            });
            if (isWorking && _waitEnd.ThreadState == System.Threading.ThreadState.Unstarted)
            {
                _waitEnd.Start();
            }
            while (isWorking)
            {
                System.Windows.Forms.Application.DoEvents();
            }
            //关闭数据库连接
            if (dbClass != null && dbClass.IsOpened)
            {
                dbClass.ConnectionClose();
            }
            controlTimer.Stop();
            taskTimer.Stop();
            if (roundStatistic != null)
            {
                roundStatistic.Stop();
                roundStatistic.TheEndTime -= new EventHandler(roundStatistic_TheEndTime);
                roundStatistic = null;
            }

            if (infoExcel != null && infoExcel.IsOpened)
            {
                infoExcel.ConnectionClose();
            }

            if (taskList != null)
            {
                for (int i = 0; i < taskList.Count; i++)
                {
                    taskList[i] = null;
                }
                taskList = null;
            }
            // Forces a collection and waits for finalizers before the workbook is opened again
            // through COM below.
            GC.Collect();
            GC.WaitForPendingFinalizers();

            // The COM reformatting runs on a worker while this thread pumps messages; _result is
            // set in both branches, so Stop returns true once the worker finishes.
            Thread _creat = new Thread(() =>
            {
                if (this is NetTest_IAP)
                {

                }
                else
                {
                    NetTestUpdateExcelTable_COM(filePathExcel);
                    recordLog.ShowSave("转换完成", stringInfo, ShowAndSave.Option.SaveAndShow, 0, false, true, true);
                }

                _result = true;
            });
            _creat.Start();
            while (!_result)
            {
                System.Windows.Forms.Application.DoEvents();
            }

            rxMutex.Close();
            // activeStop is raised with null event arguments after every resource is closed.
            if (activeStop != null)
            {
                activeStop(this, null);
            }

            return _result;
        }
        /// <summary>
        /// 创建表地址
        /// </summary>
        /// <param name="_addrBox">CheckedListBox选择的表地址</param>
        internal bool CreatMeterList(CheckedListBox _addrBox)
        {
            // Clears the shared meter lists and resets isFirstRound; only addresses are stored
            // here, and the MeterOfConcentrator records are created batch by batch in
            // AddMeterAddressFunction.
            bool _result = false;
            MeterOfConcentrator.InitUpdateTimerAndMeterList();
            MeterIAP.meterList = new List<MeterIAP>();
            isFirstRound = true;
            meterArray = new List<byte[]>();
            for (int i = 0; i < _addrBox.CheckedItems.Count; i++)
            {
                // Each checked item is left-padded to 12 hex digits and stored as 6 bytes; the
                // result is true when at least one address was checked.
                string _sTemp = _addrBox.CheckedItems[i].ToString().PadLeft(12, '0');
                meterArray.Add(UsefullFuncClass.HexStringToHexByte(_sTemp));
            }

            if (meterArray.Count > 0)
            {
                _result = true;
            }

            return _result;
        }
        /// <summary>
        /// 接收线程
        /// </summary>
        internal void receiveFunction()
        {
            // Each pass dequeues at most one parsed frame while holding rxMutex; an empty queue
            // costs a 1 ms sleep so the loop does not spin at full speed.
            while (!isMustStop)
            {
                try
                {
                    rxMutex.WaitOne();
                    ProtocolReceiveClass.FrameType _type = ProtocolReceiveClass.FrameType.None;
                    ProtocolReceiveClass.DataAnalysisResult _rxResult;

                    if (!receiveByProtocol.RxQueue.IsEmpty && receiveByProtocol.RxQueue.TryDequeue(out _rxResult))
                    {
                        if (_rxResult != null && _rxResult.data != null && _rxResult.data.Length > 0)
                        {
                            byte[] _byteRecv = new byte[_rxResult.data.Length];//20170725  旧版时使用了_rxResult.data 导致接收链表一次解析多个报文时 被 包存储覆盖所用字节流的内部内存都变为包内容
                            Array.Copy(_rxResult.data, _byteRecv, _rxResult.data.Length);
                            _type = _rxResult.fType;

                            // Frames other than 3762 and 3761 are only logged, with their frame
                            // type as the tag; the two protocol types go to the subclass handler.
                            if (_type != ProtocolReceiveClass.FrameType.Frame3762
                                && _type != ProtocolReceiveClass.FrameType.Frame3761)
                            {
                                if (recordLog != null)
                                {
                                    recordLog.ShowSave(_byteRecv, _type.ToString(), ShowAndSave.Option.SaveAndShow, 0, false, true, true);
                                }
                            }
                            else
                            {
                                switch (_type)
                                {
                                    case ProtocolReceiveClass.FrameType.Frame3762:
                                    case ProtocolReceiveClass.FrameType.Frame3761:

                                        Handle3762Frame(_byteRecv);
                                        break;
                                    default:
                                        break;
                                }
                            }
                        }
                    }
                    else
                    {
                        Thread.Sleep(interval_1ms);
                    }
                    rxMutex.ReleaseMutex();
                }
                catch (Exception ex)
                {
                    // The stack trace is taken inside the catch, so frame 1 names the caller of
                    // receiveFunction rather than the throwing line; the exception message carries
                    // the detail.
                    StackTrace _stackTrace = new StackTrace(true);
                    string _sError = string.Empty;
                    if (_stackTrace.FrameCount >= 1)
                    {
                        StackFrame _frame = _stackTrace.GetFrame(1);
                        _sError = string.Format("[{0}:{1}(Line={2})]", _frame.GetMethod().DeclaringType.FullName,
                             _frame.GetMethod().Name, _frame.GetFileLineNumber());
                    }
                    recordLog.ShowSave(ex.Message + " | " + _sError, "Err", ShowAndSave.Option.ERROR, 0, false, true, true);

                    // The mutex is released and the loop continues, so one failing frame does not
                    // end the receive thread.
                    rxMutex.ReleaseMutex();
                }
            }
        }

        #region 控制定时器和超时定时器
        #region 控制定时器
        /// <summary>
        /// 控制定时器超时 涉及到图像化的GDW-IAP收到F2的timeout打断，不能使用lock，否则进入RoundEndFunction-WaitAddPullingNetInit时被锁死无法开下一轮
        /// </summary>
        protected void controlTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // A tick after Stop does nothing; otherwise the lock serialises ticks, and the timer
            // is stopped before the handler runs so only the handler decides whether it runs
            // again. The handler's return value is ignored.
            if (isMustStop)
            {
                return;
            }
            lock (lockControlTimer)
            {
                controlTimer.Stop();
                loopControl[netTestState].Invoke();
            }
        }
        /// <summary>
        /// 由RecvStatistic判断此次是否成功传输，失败则取消任务
        /// </summary>
        internal void TaskAddFail(int _seqNum)
        {
            // Cancels the first working task with the given sequence number (null and idle entries
            // are skipped), then tells roundStatistic so the next read can be sent at once.
            foreach (NetTestTask item in taskList)
            {
                if (item == null || !item.IsTaskWorking)
                {
                    continue;
                }
                if (item.SequenceNum == _seqNum)
                {
                    item.CancelTask(false);
                    break;
                }
            }

            //添加统计可立即发送抄表任务
            if (roundStatistic != null)
            {
                roundStatistic.CancelSend();
            }
        }
        /// <summary>
        /// With a round limit of 3, the call after the third round finds roundNumCount equal to 3
        /// and stops the test instead of starting a fourth round.
        /// </summary>
        protected int EveryRoundInit()
        {
            if (isLimitRoundNum && roundNumCount >= roundNum)
            {
                Stop(true);
                return 0;
            }
            // Concurrent tests get taskNums fresh tasks each round (South tasks for the South
            // protocol) and the pointer into the meter list restarts at 0; the point-read test
            // gets one task; other kinds keep their existing taskList.
            if (this is NetTest_GDW_SIMU || this is NetTest_NDW)
            {
                taskList = new List<NetTestTask>();

                NetTestTask.MeterPointer = 0;
                NetTestTask _temp;
                for (int i = 0; i < taskNums; i++)
                {
                    if (testType == TestType.GDW)
                    {
                        _temp = new NetTestTask(i, hostAddress);
                    }
                    else
                    {
                        _temp = new NetTestTask_South(i, hostAddress);
                    }
                    taskList.Add(_temp);
                }
            }
            else if (this is NetTest_GDW_READ)
            {
                taskList = new List<NetTestTask>()
                {
                    new NetTestTask_read(0,hostAddress)
                };
            }

            //更新数据统计
            foreach (var item in MeterOfConcentrator.meterList)
            {
                item.ClearEveryRoundInfo();
            }

            // The counter is incremented before RoundOfConcentrator is created, so rounds are
            // numbered from 1.
            roundNumCount++;
            //开始计时
            DateTime _timeOfStart = DateTime.Now;
            if (this is NetTest_IAP)
            {

            }
            else
            {
                // IAP tests create no round statistic; other tests subscribe TheEndTime, which
                // later moves the machine to RoundEnd.
                roundStatistic = new RoundOfConcentrator(roundNumCount, _timeOfStart, meterArray.Count, recordLog);
                roundStatistic.TheEndTime += new EventHandler(roundStatistic_TheEndTime);
            }

            recordLog.ShowSave("第 " + roundNumCount + " 轮开始测试", stringInfo, ShowAndSave.Option.SaveAndShow, 0, false, true, true);
            //置位设置表地址个数
            meterNumCount = 0;
            receiveCount = 0;
            // SendTimeToCCO arms a 500 ms wait and picks the next state; the following
            // ControlTimerStart changes the interval to 100 ms, which restarts the count on the
            // running timer, so the next step comes 100 ms later.
            SendTimeToCCO();
            ControlTimerStart(interval_100ms);
            return 0;
        }
        /// <summary>
        /// 路由暂停侦听 
        /// </summary>
        protected int PauseFunction()
        {
            // Calls spConnect.Pause(false), the opposite of the Pause(true) in RoundEndFunction,
            // before the pause frame is sent.
            spConnect.Pause(false);
            netTestState = NetTestState.Pause;
            Send(CreatSendData(NetTestState.Pause), interval_5s, "Pause", ShowAndSave.Option.SaveAndShow);
            return 0;
        }

        protected void roundStatistic_TheEndTime(object sender, EventArgs e)
        {
            // Both state fields are set to RoundEnd and a tick is scheduled in 100 ms, so
            // RoundEndFunction runs on the timer thread rather than in the event raiser.
            netTestState = NetTestState.RoundEnd;
            nextTestState = NetTestState.RoundEnd;
            ControlTimerStart(interval_100ms);
        }
        /// <summary>
        /// 统一开启控制定时器并设置超时时间
        /// </summary>
        /// <param name="_interval">超时时间（ms）</param>
        protected void ControlTimerStart(int _interval)
        {
            // Sets the interval on the existing timer; setting it while the timer is enabled
            // restarts the count. If the timer is null or the assignment throws, a new timer is
            // created, and that new timer keeps the default interval of System.Timers.Timer rather
            // than _interval.
            try
            {
                if (controlTimer != null)
                {
                    controlTimer.Interval = _interval;
                }
                else
                {
                    ControlTimerCreat();
                }
            }
            catch
            {
                ControlTimerCreat();
            }
            finally
            {
                //设置好控制定时器后 开启控制
                if (!controlTimer.Enabled)
                {
                    controlTimer.Enabled = true;
                }
            }
        }
        protected void ControlTimerStop()
        {
            controlTimer.Stop();
        }

        /// <summary>
        /// Creates a one-shot timer wired to controlTimer_Elapsed; used by the constructor and by
        /// ControlTimerStart when it has to replace the timer.
        /// </summary>
        private void ControlTimerCreat()
        {
            controlTimer = new System.Timers.Timer();
            controlTimer.AutoReset = false;
            controlTimer.Elapsed += new System.Timers.ElapsedEventHandler(controlTimer_Elapsed);
        }

        /// <summary>
        /// 清档案后下次启动另起任务
        /// </summary>
        protected int ClearArchivesFunction()
        {
            // The clear-archives frame is sent only in the first round with host-address change on
            // (the single | evaluates both sides). In every other case GDW starts the round
            // directly and South first clears tasks; while the state stays ClearArchives each 5 s
            // tick resends.
            if (roundNumCount > 0 | !isChangeHostAddress)
            {
                if (testType == TestType.GDW)
                {
                    //开始下一轮
                    EveryRoundInit();
                }
                else
                {
                    ClearTaskFunction();
                }
            }
            else
            {
                netTestState = NetTestState.ClearArchives;
                Send(CreatSendData(netTestState), interval_5s, "Clear Archives", ShowAndSave.Option.SaveAndShow);
            }
            return 0;
        }
        /// <summary>
        /// 仅测试南网时，每轮清除之前未完成任务
        /// </summary>
        protected int ClearTaskFunction()
        {
            // Sends the clear-task frame with a 5 s wait and leaves the machine in ClearTask.
            netTestState = NetTestState.ClearTask;

            Send(CreatSendData(netTestState), interval_5s, "Clear Task", ShowAndSave.Option.SaveAndShow);
            return 0;
        }
        /// <summary>
        /// 复位重启集中器 为之后的广播对时使用
        /// </summary>
        protected int ResetFunction()
        {
            // With the reset option on it sends the reset frame and stays in Reset, so each 5 s
            // tick resends until the state changes; otherwise it goes straight to the
            // ClearArchives step.
            if (firstRoundRst)
            {
                netTestState = NetTestState.Reset;
                Send(CreatSendData(netTestState), interval_5s, "Reset", ShowAndSave.Option.SaveAndShow);
            }
            else
            {
                ClearArchivesFunction();
            }
            return 0;
        }
        /// <summary>
        /// The state is set to Route_Tx while the frame is built for ReStart; the meter update
        /// timer is started alongside.
        /// </summary>
        protected int ReStartFunction()
        {
            netTestState = NetTestState.Route_Tx;
            Send(CreatSendData(NetTestState.ReStart), interval_5s, txTestTaskNum + " ReStart Route", ShowAndSave.Option.SaveAndShow);
            MeterOfConcentrator.UpdateTimerStart();
            return 0;
        }
        /// <summary>
        /// Sets ReadMeter and sends a 7E SetStruct frame setting RrcMode to 1 with a 100 ms wait;
        /// it returns void, so it cannot be placed in loopControl, whose handlers are
        /// Func&lt;int&gt;.
        /// </summary>
        protected void StartRRCFunction()
        {
            netTestState = NetTestState.ReadMeter;
            Entity7E _e7E = new Entity7E(Entity7E.Type.SetStruct, Entity7E.PIB_Name.RrcMode, (byte)1);
            Send(_e7E.Data, interval_100ms, "Set RRC mode", ShowAndSave.Option.SaveAndShow);
        }
        /// <summary>
        /// 发送添加汇总地址单播报文
        /// </summary>
        protected int AddBaseNodeAddressFunction()
        {
            // Sends hostAddress in an add-address frame with a 5 s wait; while the state stays
            // A_CCOAddr each tick resends it.
            netTestState = NetTestState.A_CCOAddr;
            Send(CreatSendData(netTestState), interval_5s, "Add CCO Address", ShowAndSave.Option.SaveAndShow);
            return 0;
        }
        /// <summary>
        /// 发送时间到CCO
        /// </summary>
        protected int SendTimeToCCO()
        {
            // Send sets timeout to true; it is cleared here so the first AddMeterAddressFunction
            // call of the round does not rewind meterNumCount.
            Send(CreatSendData(NetTestState.Timer), interval_500ms, "Send Time", ShowAndSave.Option.SaveAndShow);
            if (isChangeHostAddress)
            {
                netTestState = NetTestState.A_CCOAddr;
            }
            else
            {
                netTestState = NetTestState.A_MeterAddr;
            }
            timeout = false;
            return 0;
        }
        /// <summary>
        /// 发送添加子节点地址单播报文
        /// </summary>
        protected virtual int AddMeterAddressFunction()
        {
            // If timeout is still true when this runs, the previous batch is taken back: with 40
            // addresses and a first batch of 15, meterNumCount goes 15 back to 0 and the same 15
            // are sent again. Otherwise it moves on: 15 to 30, then 30 to 40 with a batch of 10.
            bool _isAdd = false;
            List<byte> _tempOfAddr = new List<byte>();
            if (timeout)
            {
                meterNumCount -= addMeterLast;
                addMeterLast = 0;
            }
            else
            {
                addMeterLast = 0;
            }

            // Once every address is sent, the counter is reset and first-round record creation
            // ends; the reading phase is entered below.
            if (meterNumCount >= meterArray.Count)
            {
                _isAdd = true;
                meterNumCount = 0;
                if (isFirstRound)
                {//首轮添加子节点地址完成，创建meterList
                    isFirstRound = false;
                }
            }
            else
            {
                MeterOfConcentrator _temp;
                int _loopNum;
                if (meterArray.Count - meterNumCount >= addMeterMax)
                {
                    _loopNum = addMeterMax;
                }
                else
                {
                    _loopNum = meterArray.Count - meterNumCount;
                }

                for (int i = 0; i < _loopNum; i++)
                {
                    //初始化抄表地址，是首轮抄表时才会创建新的存储空间（超时重发的一批已创建）
                    if (isFirstRound && !timeout)
                    {
                        _temp = new MeterOfConcentrator(meterArray[meterNumCount], meterNumCount + 1, isPrime, primeNum);
                        MeterOfConcentrator.meterList.Add(_temp);
                    }
                    //加入待配置地址列表
                    _tempOfAddr.AddRange(meterArray[meterNumCount]);

                    meterNumCount++;
                    addMeterLast++;
                }
            }
            if (_isAdd)
            {//已经成功加表后，开始抄读
                netTestState = NetTestState.CheckNet;
                //开启抄读
                meterNumCount = 1;
                // The grid's data source is set through Invoke so the assignment runs on the
                // thread that owns the control.
                MeterOfConcentrator.StatisticShow.Invoke(new MethodInvoker(delegate ()
                {
                    MeterOfConcentrator.StatisticShow.DataSource = MeterOfConcentrator.STList;
                }
                ));
                //延时1s后开始抄读
                ControlTimerStart(interval_1s);
                ResumeDGVlayout();
            }
            else
            {
                netTestState = NetTestState.A_MeterAddr;

                //发送至CCO
                Send(CreatSendData(netTestState, _tempOfAddr.ToArray()), interval_5s, "Add " + (_tempOfAddr.Count / 6).ToString() + " address", ShowAndSave.Option.SaveAndShow);
            }
            return 0;
        }
        /// <summary>
        /// 分批查询从节点入网信息，全部入网或达到入网率阈值后禁止从节点事件上报
        /// </summary>
        protected virtual int CheckNetFunction()
        {
            // Integer percentage: 45 of 50 associated gives 90, which meets a threshold of 90. The
            // event-disable frame is sent with interval 0, so controlTimer is not re-armed here.
            if (limitNetAssocRate && (assoc_num * 100 / MeterOfConcentrator.meterList.Count >= netAssocRateValue))
            {//可以设置达到xx%后，将AFFF入网设置为0，缩短测试时间
                Entity3762.ApplicationArea _appArea;
                Entity3762.InfoAreaDown _infoDown = new Entity3762.InfoAreaDown(false, 256, false, 0, 0, true, false, false, 0, 0);
                _appArea = new Entity3762.ApplicationArea(Entity3762.ApplicationArea.AFNType.AFN05H_F2, 0);
                Entity3762 _e3762 = new Entity3762(_infoDown, _appArea);
                Send(_e3762.Data, 0, "禁止从节点事件上报", ShowAndSave.Option.SaveAndShow);
                return 0;
            }

            bool _isReady = false;
            // Three-byte query: start index low byte, high byte, then count. With 20 meters the
            // total is 22; starting at 1 the counts are 15 (to 16), then 6 (to 22), then 0, which
            // ends the query cycle.
            byte[] _meterStartNodeNum = new byte[3];
            _meterStartNodeNum[0] = (byte)(meterNumCount & 0xFF);
            _meterStartNodeNum[1] = (byte)((meterNumCount >> 8) & 0xFF);
            //设为：0 表示本地址本身
            int _allNodeNum = meterArray.Count + 2;
            if (_allNodeNum - meterNumCount >= addMeterMax)
            {
                _meterStartNodeNum[2] = (byte)addMeterMax;
            }
            else if (_allNodeNum - meterNumCount > 0)
            {
                _meterStartNodeNum[2] = (byte)(_allNodeNum - meterNumCount);
            }
            else
            {
                _meterStartNodeNum[2] = 0;
            }
            meterNumCount += _meterStartNodeNum[2];
            addMeterLast = _meterStartNodeNum[2];
            // A non-zero count sends the node-list query with a 5 s wait; Handle10HF21 reschedules
            // the next tick when the reply arrives.
            if (_meterStartNodeNum[2] > 0)
            {//抄读从节点信息
                Entity3762.ApplicationArea _appArea;
                Entity3762.InfoAreaDown _infoDown = new Entity3762.InfoAreaDown(false, 256, false, 0, 0, true, false, false, 0, 0);
                _appArea = new Entity3762.ApplicationArea(Entity3762.ApplicationArea.AFNType.AFN10H_F21, _meterStartNodeNum);
                Entity3762 _e3762 = new Entity3762(_infoDown, _appArea);
                Send(_e3762.Data, interval_5s, meterNumCount.ToString(), ShowAndSave.Option.SaveAndShow);
            }
            else
            {
                // With nothing left to query, the round is ready only if every meter record is
                // marked alive; otherwise querying restarts from index 1 after 3 s, repeating
                // until all are alive.
                _isReady = true;

                if (this is NetTest_IAP)
                {
                    foreach (MeterIAP _mapTemp in MeterIAP.meterList)
                    {
                        if (!_mapTemp.isAlive)
                        {
                            _isReady = false;
                            break;
                        }
                    }
                }
                else
                {
                    foreach (MeterOfConcentrator _mapTemp in MeterOfConcentrator.meterList)
                    {
                        if (!_mapTemp.isAlive)
                        {
                            _isReady = false;
                            break;
                        }
                    }
                }

                meterNumCount = 1;
                ControlTimerStart(3000);
            }

            // When all are alive or the threshold is met, the event-disable frame is sent without
            // arming the timer; -1 means not ready, but controlTimer_Elapsed ignores the value.
            if (_isReady || limitNetAssocRate && (assoc_num * 100 / MeterOfConcentrator.meterList.Count >= netAssocRateValue))
            {//可以设置达到xx%后，将AFFF入网设置为0，缩短测试时间
                Entity3762.ApplicationArea _appArea;
                Entity3762.InfoAreaDown _infoDown = new Entity3762.InfoAreaDown(false, 256, false, 0, 0, true, false, false, 0, 0);
                _appArea = new Entity3762.ApplicationArea(Entity3762.ApplicationArea.AFNType.AFN05H_F2, 0);
                Entity3762 _e3762 = new Entity3762(_infoDown, _appArea);
                Send(_e3762.Data, 0, "禁止从节点事件上报", ShowAndSave.Option.SaveAndShow);
            }
            return _isReady ? 0 : -1;
        }
        /// <summary>
        /// 接收上行到10HF21的报文处理
        /// </summary>
        protected void Handle10HF21(Entity3762 _e3762)
        {
            // assoc_num is the reported total minus one; it feeds the threshold check in
            // CheckNetFunction.
            Entity3762.DT10H_F21 _dt10_F21 = _e3762.appArea.DataUnitObj as Entity3762.DT10H_F21;
            string _sOffline = string.Empty;
            assoc_num = _dt10_F21.NodeNumTotal - 1;
            recordLog.ShowSave("sta had associated: " + assoc_num.ToString(), "online", ShowAndSave.Option.SaveAndShow, 0, false, true, true);

            for (int i = 0; i < _dt10_F21.NodeList.Count; i++)
            {
                Entity3762.NodeInfo10F21 _temp = _dt10_F21.NodeList[i];

                if (_temp.Level == 0 && !(this is NetTest_IAP))
                {//节点层级为0 不统计 且继续抄读本单元（升级时层级为0的本地通信模块本身也要在网）
                    continue;
                }

                // For each node with a non-zero role, only the first matching record not yet alive
                // is marked, so a node reported again does not touch a second record. Non-IAP
                // tests also store level and Tei and update the round level counts, which needs
                // roundStatistic to exist.
                if (_temp.Role != 0)
                {//节点层级不为0 统计
                    if (this is NetTest_IAP)
                    {
                        for (int k = 0; k < MeterIAP.meterList.Count; k++)
                        {
                            if (!MeterIAP.meterList[k].isAlive && UsefullFuncClass.InquireByteArrayIsExsit(_temp.Address, MeterIAP.meterList[k].Address))
                            {
                                MeterIAP.meterList[k].isAlive = true;
                                MeterIAP.meterList[k].Tei = _temp.Tei;

                                MeterIAP.IapInfos[k].Role = _temp.Role.ToString();
                                MeterIAP.IapInfos[k].Level = _temp.Level.ToString();
                                MeterIAP.IapInfos[k].Tei = _temp.Tei;
                                break;
                            }
                        }
                    }
                    else
                    {
                        for (int j = 0; j < MeterOfConcentrator.meterList.Count; j++)
                        {
                            if (!MeterOfConcentrator.meterList[j].isAlive && UsefullFuncClass.InquireByteArrayIsExsit(_temp.Address, MeterOfConcentrator.meterList[j].Address))
                            {
                                MeterOfConcentrator.meterList[j].isAlive = true;
                                MeterOfConcentrator.meterList[j].Tei = _temp.Tei;
                                MeterOfConcentrator.meterList[j].statisticInfo.SetLvl(_temp.Level, roundNumCount);
                                MeterOfConcentrator.meterList[j].statisticInfo.SetTei(_temp.Tei);
                                roundStatistic.UpdateLvl(_temp.Level);
                                break;
                            }
                        }
                    }
                }
            }

            // Lists every address still not alive in one log line tagged "offline".
            if (this is NetTest_IAP)
            {
                for (int j = 0; j < MeterIAP.meterList.Count; j++)
                {
                    if (!MeterIAP.meterList[j].isAlive)
                    {
                        _sOffline = _sOffline + UsefullFuncClass.byteToHexStringNoSpace(MeterIAP.meterList[j].Address) + "; ";
                    }
                }
            }
            else
            {
                for (int j = 0; j < MeterOfConcentrator.meterList.Count; j++)
                {
                    if (!MeterOfConcentrator.meterList[j].isAlive)
                    {
                        _sOffline = _sOffline + UsefullFuncClass.byteToHexStringNoSpace(MeterOfConcentrator.meterList[j].Address) + "; ";
                    }
                }
            }


            recordLog.ShowSave(_sOffline, "offline", ShowAndSave.Option.SaveAndShow, 0, false, true, true);
            // A full reply (node count equal to the batch asked for) moves to the next batch after
            // 1 ms; a shorter one waits 3 s, for example 9 nodes for a request of 15.
            if (_dt10_F21.NodeNum == addMeterLast)
            {
                ControlTimerStart(interval_1ms);
            }
            else
            {
                ControlTimerStart(3000);
            }
        }

        /// <summary>
        /// 等待开始测试转为StartTask任务系统
        /// </summary>
        protected virtual int ReadMeterFunction()
        {
            // Under lockTask it tries to start an idle task; Send then re-arms controlTimer for
            // 100 ms in ReadMeter. When no task could be started, the failure count is cleared and
            // the task timer takes over.
            if (!isMustStop)
            {
                lock (lockTask)
                {
                    bool _existTaskStarted = StartTask();
                    if (!_existTaskStarted)
                    {
                        taskFailNums = 0;
                        StartTaskTimer();
                    }
                }
            }
            return 0;
        }
        #endregion
        #region 超时定时器
        /// <summary>
        /// 开启一个空闲的抄读任务
        /// </summary>
        protected virtual bool StartTask()
        {
            // Finds an idle task, builds its frame with the send time, counts the send in
            // roundStatistic and remembers the task's label for the ReStart log.
            bool _result = false;
            NetTestTask _taskOfSend = ReturnIdleTask();//首先查找是否存在IDLE任务，存在则
            if (_taskOfSend != null)
            {
                DateTime _timeOfSend = DateTime.Now;
                byte[] _sendBuffer = _taskOfSend.Start(_timeOfSend, testType);
                roundStatistic.SendStatistic();
                netTestState = NetTestState.ReadMeter;
                _result = true;

                txTestTaskNum = _taskOfSend.NumString;

                // The send time in ticks goes to the log so the send lines up with the task's
                // later receive or timeout entry.
                Send(_sendBuffer, interval_100ms, _taskOfSend.NumString + " Start" + _taskOfSend.TimeoutInterval.ToString(), ShowAndSave.Option.Send, _timeOfSend.Ticks);
            }
            return _result;
        }
        /// <summary>
        /// 开启计时器，从最小timeout计时，典型响应时间内返回EndFunction追加shotTimeout后再做判断
        /// </summary>
        protected void StartTaskTimer()
        {
            // With no working task, the machine goes to Idle after 300 ms, where IdleFunction
            // stops controlTimer and the machine waits for something else to start it again.
            if (!SetTimeCounterFromTheMinTaskTimeout())
            {
                netTestState = NetTestState.Idle;
                ControlTimerStart(interval_300ms);
            }
        }
        /// <summary>
        /// 设置与最小超时比较的时间间隔（需要触发其他timer时可使用）
        /// 注意使用时需要判断是否有任务存在，否则最小timeout将恒为timeoutMax并触发超时事件
        /// </summary>
        /// <returns>是否存在存在超时任务</returns>
        protected bool SetTimeCounterFromTheMinTaskTimeout()
        {
            // The scan starts from timeoutMax, so a remaining interval never exceeds it. With
            // working tasks at 2000, 800 and 5000 ms, 800 wins and its NumInt becomes
            // minTimeoutTaskIndex; on a tie the first task found is kept.
            int _minValue = NetTestTask.timeoutMax;
            bool _ret = false;

            foreach (var item in taskList)
            {
                if (item.IsTaskWorking)
                {
                    if (item.TimeoutInterval < _minValue)
                    {
                        _minValue = item.TimeoutInterval;
                        minTimeoutTaskIndex = item.NumInt;
                    }
                    _ret = true;
                }
            }

            // taskTimer is armed only when some task is working and the test is not stopping; the
            // return value tells the caller whether that happened.
            if (_ret && !isMustStop)
            {
                taskTimer.Interval = _minValue;
                taskTimer.Start();
            }

            return _ret;
        }
        /// <summary>
        /// 当前对象的控制定时器超时函数，从最小timeout计时，典型响应时间内返回EndFunction追加shotTimeout后再做判断
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void TaskTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            WaitTimeoutFunction();
        }
        /// <summary>
        /// 空闲 只清除定时器不重启
        /// </summary>
        protected int IdleFunction()
        {
            // Stops controlTimer without re-arming it, so the state machine halts until another
            // call starts the timer.
            controlTimer.Stop();
            recordLog.ShowSave("进入Idle", "info", ShowAndSave.Option.SaveAndShow, 0, false, true, true);
            return 0;
        }
        #endregion
        #endregion
        #region 测试方法
        /// <summary>
        /// 创建状态机转换map
        /// </summary>
        private void CreateLoopFunDic()
        {
            // Ten states have handlers here; subclasses can add entries because loopControl is
            // protected.
            loopControl = new Dictionary<NetTestState, Func<int>>()
            {
                    { NetTestState.RoundInit, EveryRoundInit},

                    //路由测试中增加重启后不做处理
                    { NetTestState.Pause, PauseFunction},
                    { NetTestState.Reset, ResetFunction},
                    { NetTestState.A_CCOAddr, AddBaseNodeAddressFunction},
                    { NetTestState.A_MeterAddr, AddMeterAddressFunction},

                    { NetTestState.ClearArchives, ClearArchivesFunction},

                    { NetTestState.RoundEnd, RoundEndFunction},
                    { NetTestState.Idle, IdleFunction},

                    { NetTestState.Timer, SendTimeToCCO},
                    { NetTestState.CheckNet, CheckNetFunction}
            };
        }
        /// <summary>
        /// 超时函数
        /// </summary>
        protected void WaitTimeoutFunction()
        {
            if (isMustStop)
            {//此时任务线程的isWorking已经退出
                return;//直接退出方法
            }

            // The tracked task counts as timed out when it is still working and has 10 ms or less
            // left; its timer is reset and it goes through HandleReceiveTask with _timeout true.
            // Otherwise taskTimer is re-armed for whichever working task is now nearest.
            if (taskList.Count > 0 && taskList[minTimeoutTaskIndex].IsTaskWorking && taskList[minTimeoutTaskIndex].TimeoutInterval <= 10)
            {
                taskList[minTimeoutTaskIndex].TimerReset();

                HandleReceiveTask(taskList[minTimeoutTaskIndex], DateTime.Now);
            }
            else
            {
                SetTimeCounterFromTheMinTaskTimeout();
            }
        }
        #region 报文处理

        /// <summary>
        /// 超时后或收到完整包处理
        /// </summary>
        /// <param name="_task">任务组号</param>
        /// <param name="_timeOfTimeout">超时时间点</param>
        /// <param name="_timeout">是否超时</param>
        /// <param name="_data">完整报文</param>
        /// <param name="_sRecv">显示字符串</param>
        /// <param name="_seq">报文中序号 用于确认</param>
        protected void HandleReceiveTask(NetTestTask _task, DateTime _timeOfTimeout, bool _timeout = true, byte[] _data = null, string _sRecv = null, int _seq = 256)
        {
            if (isMustStop)
            {
                return;
            }
            // isWorking is set before anything else so Stop and RoundEndFunction wait while this
            // result is counted.
            isWorking = true;

            string _sTask; ShowAndSave.Option _option;
            if (_timeout)
            {
                _sTask = _task.NumString + " timeout";
                if (string.IsNullOrEmpty(_sRecv))
                {
                    _sRecv = "timeout and no packet receive";
                }
                _option = ShowAndSave.Option.SaveAndShow;
            }
            else
            {
                _sTask = _task.NumString + " recv";
                _option = ShowAndSave.Option.SaveAndShow;
            }
            recordLog.ShowSave(_sRecv, _sTask, _option, _timeOfTimeout.Ticks, false, isRealTimePrint, true);

            // A result arriving outside ReadMeter or ReStart is logged but not counted.
            if (netTestState != NetTestState.ReadMeter && netTestState != NetTestState.ReStart)
            {//展示抄读抄读信息 若状态机对象状态有误 则不处理
                return;
            }

            bool _isTotalReceive = _task.SetReceive(_timeOfTimeout, _timeout, _data);

            //南网收到回复后向集中器发送确认报文
            if (!_timeout && !string.IsNullOrEmpty(_sRecv) && this is NetTest_NDW)
            {
                Send(CreatSendData(NetTestState.Confirm, new byte[] { (byte)_seq }), 0, _task.NumString + " Confirm", ShowAndSave.Option.SaveAndShow);
            }

            RoundRxHandle(_task, _timeout, ref isWorking, _timeOfTimeout, _isTotalReceive);
        }

        protected void RoundRxHandle(NetTestTask _rxTask, bool _timeout, ref bool _isWorking, DateTime _timeOfTimeout, bool _isTotalReceive)
        {
            // RecvStatistic records elapsed time, timeout and whether the reply was complete;
            // Interlocked.Exchange on isHadAdd makes the round total update run once for a meter
            // whose work is all finished, even if two results arrive together.
            lock (roundStatistic)
            {
                if (roundStatistic != null && !roundStatistic.IsFinishRound)
                {
                    roundStatistic.RecvStatistic(_rxTask.TimeElapsed, _timeout, _isTotalReceive);
                    if (_rxTask.Meter != null && _rxTask.Meter.AllFinish)
                    {//本节点任务组完成 且检测到结束时间点
                        if (Interlocked.Exchange(ref (_rxTask.Meter.isHadAdd), 1) == 0)
                        {
                            roundStatistic.UpdateRoundTotalStatistic(_timeOfTimeout, ref _isWorking, true);
                        }
                    }

                    // The task is freed, and cancelled as well on timeout; if the round is still
                    // open the next read starts after 1 ms, otherwise only isWorking is cleared.
                    _isWorking = false;
                    _rxTask.IsTaskWorking = false;
                    if (_timeout)
                    {
                        _rxTask.CancelTask(true);
                    }

                    //本轮未结束 继续抄读
                    if (roundStatistic != null && !roundStatistic.IsFinishRound)
                    {
                        netTestState = NetTestState.ReadMeter;
                        ControlTimerStart(interval_1ms);
                    }
                }
                else
                {
                    _isWorking = false;
                }
            }
        }

        /// <summary>
        /// 轮次结束时，设置关闭超时监视，关闭串口接收事件，挂起等待任务完成，等待上一轮任务完成至套接字完成回收（否则影响下一轮的timeout时间差值），开启轮结束定时器
        /// </summary>
        protected virtual int RoundEndFunction()
        {
            // The task timer is disabled and the port paused first, so no new result starts while
            // in-flight work is awaited; the wait loop logs and polls every 1.5 s.
            taskTimer.Enabled = false;
            spConnect.Pause(true);

            //等待任务线程结束
            Thread _waitEnd = new Thread(() =>
            {
                recordLog.ShowSave("强制结束任务，休眠1s", stringInfo, ShowAndSave.Option.SaveAndShow, 0, false, true, true);
                Thread.Sleep(interval_1s);
                isWorking = false;
            });
            if (isWorking && _waitEnd.ThreadState == System.Threading.ThreadState.Unstarted)
            {
                _waitEnd.Start();
            }
            while (isWorking)
            {
                recordLog.ShowSave(isWorking.ToString() + " " + _waitEnd.ThreadState.ToString(),
                    stringInfo, ShowAndSave.Option.SaveAndShow, 0, false, true, true);
                Thread.Sleep(interval_500ms * 3);
                System.Windows.Forms.Application.DoEvents();
            }

            // The end event is detached before the reference is dropped, so the old round object
            // cannot move the machine to RoundEnd again.
            if (roundStatistic != null)
            {
                roundStatistic.TheEndTime -= new EventHandler(roundStatistic_TheEndTime);
                roundStatistic = null;
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }

            // Unless stopping, the machine goes to Pause with ClearArchives chosen as the next
            // step, and the first tick comes after 10 s.
            if (!isMustStop)
            {
                netTestState = NetTestState.Pause;
                nextTestState = NetTestState.ClearArchives;
                ControlTimerStart(10000);
            }

            return 0;
        }
        #endregion
        #endregion

        /// <summary>
        /// 使能Excel视图
        /// </summary>
        protected void ResumeDGVlayout()
        {
            // Resumes layout of the round and node grids after AddMeterAddressFunction binds the
            // node data source.
            RoundOfConcentrator.StatisticShow.ResumeLayout();
            MeterOfConcentrator.StatisticShow.ResumeLayout();
        }
        /// <summary>
        /// 获取taskList中未使用任务 注意此时未将IsTaskWorking置为true
        /// 查询到后 可以将返回值赋值给MeterOfConcentrator属性 进行绑定
        /// </summary>
        /// <returns></returns>
        protected NetTestTask ReturnIdleTask()
        {
            NetTestTask _nTestTask = null;
            // Tasks are checked in list order and the first idle one wins, so lower task numbers
            // are used first; the result is null when another caller is scanning or no task is
            // idle.
            if (Interlocked.Exchange(ref searchTask, 1) == 0)
            {
                //单次查找不能使用foreach，否则获取的值_freeTask一直是最大值，导致繁忙
                for (int i = 0; i < taskList.Count; i++)
                {
                    if (taskList[i].IsIdleTask(MeterOfConcentrator.meterList))//注意：使用此方法将导致替换表地址无赋值情况下，永久占用了该任务组
                    {//当任务数量小于最大并发数时 可以发送任务 多轮时由于兄弟线程占用导致查询返回值null
                        _nTestTask = taskList[i];
                        break;
                    }
                }
                Interlocked.Exchange(ref searchTask, 0);
            }
            return _nTestTask;
        }
        /// <summary>
        /// 实时显示开关
        /// </summary>
        /// <param name="_opt">开关值</param>
        internal static void SetRealTimePrint(bool _opt)
        {
            isRealTimePrint = _opt;
        }
        /// <summary>
        /// 发送报文
        /// </summary>
        /// <param name="_data">发送数据</param>
        /// <param name="_interval">间隔 若当前状态需要等待回复 则设置timeout后打开接收 等待_interval后timeout触发进入下一状态</param>
        /// <param name="_info">发送后显示的报文信息</param>
        /// <param name="_option"></param>
        /// <param name="_sTime"></param>
        protected void Send(byte[] _data, int _interval, string _info, ShowAndSave.Option _option = ShowAndSave.Option.SaveAndShow, long _sTime = 0)
        {
            // Writes to the port first, then arms the wait; a non-zero interval also sets timeout,
            // which AddMeterAddressFunction reads.
            spConnect.Send(_data);
            if (_interval != 0)
            {
                timeout = true;
                ControlTimerStart(_interval);
            }

            recordLog.ShowSave(_data, _info, _option, _sTime, false, isRealTimePrint, true);
        }

        /// <summary>
        /// 创建目标信息的帧 每一种测试类均附有独立的帧结构（覆写方法）
        /// </summary>
        /// <param name="_nts">对应当前测试状态</param>
        /// <param name="_data">向报文填入数传参，参考不同测试状态</param>
        /// <returns>报文字节流</returns>
        protected virtual byte[] CreatSendData(NetTestState _nts, byte[] _data = null)
        {
            // Every frame starts from the same default info and control areas; each state only
            // chooses the application function and its data, and a state not in the switch gets a
            // null application area.
            Entity3762.InfoArea _info = new Entity3762.InfoAreaDown(false, 256, false, 0, 0, true, false, false, 0, 0);
            Entity3762.ApplicationArea _appArea = null;
            Entity3762.ControlArea _conArea = new Entity3762.ControlArea(Entity3762.ControlArea.ControlAreaType.DownStart, Entity3762.ControlArea.CommunicationMode.Broadband);
            switch (_nts)
            {
                case NetTestState.Pause:
                    _appArea = new Entity3762.ApplicationArea(Entity3762.ApplicationArea.AFNType.AFN12H_F2, null);
                    _conArea = new Entity3762.ControlArea(Entity3762.ControlArea.ControlAreaType.DownStart, Entity3762.ControlArea.CommunicationMode.Broadband);
                    break;
                case NetTestState.ClearArchives:
                    _appArea = new Entity3762.ApplicationArea(Entity3762.ApplicationArea.AFNType.AFN01H_F2, null);
                    break;
                case NetTestState.Reset:
                    _appArea = new Entity3762.ApplicationArea(Entity3762.ApplicationArea.AFNType.AFN01H_F1, null);
                    break;
                case NetTestState.ReStart:
                    _appArea = new Entity3762.ApplicationArea(Entity3762.ApplicationArea.AFNType.AFN12H_F1, null);
                    break;
                case NetTestState.A_CCOAddr:
                    _appArea = new Entity3762.ApplicationArea(Entity3762.ApplicationArea.AFNType.AFN05H_F1, hostAddress);
                    break;
                // _data here is the batch of 6-byte addresses joined by AddMeterAddressFunction.
                case NetTestState.A_MeterAddr:
                    _appArea = new Entity3762.ApplicationArea(Entity3762.ApplicationArea.AFNType.AFN11H_F1, _data);
                    break;
                case NetTestState.Timer:
                    _appArea = new Entity3762.ApplicationArea(Entity3762.ApplicationArea.AFNType.AFN14H_F2, null);
                    break;
                case NetTestState.Confirm:
                case NetTestState.Route_Rx:
                    _conArea = new Entity3762.ControlArea(Entity3762.ControlArea.ControlAreaType.DownStart, Entity3762.ControlArea.CommunicationMode.Broadband);
                    // Confirm and Route_Rx put _data[0] into the info area, so callers must pass
                    // at least one byte.
                    _info = new Entity3762.InfoAreaDown(false, _data[0], false, 0, 0, false, false, false, 0, 0);
                    _appArea = new Entity3762.ApplicationArea(Entity3762.ApplicationArea.AFNType.AFN00H_F1, null);
                    break;
                default:
                    break;
            }
            Entity3762 _e3762 = new Entity3762(_info, _appArea, null, _conArea);
            return _e3762.Data;
        }


        protected bool NetTestUpdateExcelTable_COM(string excelPath)
        {
            // Excel is started hidden with alerts off so the save below does not stop for dialogs.
            Microsoft.Office.Interop.Excel.Application _excel = new Microsoft.Office.Interop.Excel.Application();
            try
            {
                _excel.Visible = false;
                _excel.UserControl = false;
                _excel.DisplayAlerts = false;

                Workbook wkb = _excel.Workbooks.Open(excelPath);
                Worksheet _wksNode = (Worksheet)wkb.Sheets["Node"];
                // _row is the row after the last used one: with a header and data through row 10,
                // UsedRange has 10 rows and _row is 11, where the summary goes.
                int _row = _wksNode.UsedRange.Rows.Count + 1;
                int _column = _wksNode.UsedRange.Columns.Count;
                Range _rangeNode = _wksNode.Range["$A$2:$A$" + _row.ToString()];
                _rangeNode.NumberFormatLocal = "0";
                _rangeNode = _wksNode.Range["$C$2:$D$" + _row.ToString()];
                _rangeNode.NumberFormatLocal = "0";
                _rangeNode = _wksNode.Range["$F$2:$F$" + _row.ToString()];
                _rangeNode.NumberFormatLocal = "0.00%";
                _rangeNode = _wksNode.Range["$G$2:$I$" + _row.ToString()];
                _rangeNode.NumberFormatLocal = "0.000";
                _rangeNode = _wksNode.Range["$K$2:$M$" + _row.ToString()];
                _rangeNode.NumberFormatLocal = "0";
                _rangeNode = _wksNode.Range["J2", "J" + _row.ToString()];
                _rangeNode.NumberFormatLocal = "0.0";

                // Columns 1 to 13 except 2 and 5 are overwritten with their displayed Text, so
                // each cell keeps the value as shown in the number format just set.
                for (int r = 2; r <= _row; r++)
                {
                    for (int c = 1; c < (13 + 1); c++)
                    {
                        if (c == 2 || c == 5)
                        {//时间是否频繁读取寄存器
                            continue;
                        }
                        _wksNode.Cells[r, c] = _wksNode.Cells[r, c].Text;
                    }
                }

                // When _row is over 2 (at least one data row), it writes "统计" and averages of F, G
                // and J over rows 2 to _row-1, for example =AVERAGE(F2:F10).
                if (_row > 2)
                {
                    _wksNode.Cells[_row, 1] = "统计";
                    _wksNode.Cells[_row, 6] = "=AVERAGE(F2:F" + (_row - 1).ToString() + ")";
                    _wksNode.Cells[_row, 7] = "=AVERAGE(G2:G" + (_row - 1).ToString() + ")";
                    _wksNode.Cells[_row, 10] = "=AVERAGE(J2:J" + (_row - 1).ToString() + ")";
                }

                _rangeNode = _wksNode.Range["A1", UsefullFuncClass.NumberToLetter(_column) + "1"];
                _rangeNode.Font.Bold = true;
                _rangeNode = _wksNode.Range["A1", UsefullFuncClass.NumberToLetter(_column) + _row.ToString()];
                _rangeNode.EntireColumn.AutoFit();
                _rangeNode.HorizontalAlignment = XlHAlign.xlHAlignCenter;
                // Selecting B2 before freezing keeps row 1 and column A in view while scrolling.
                _rangeNode = _wksNode.Cells[2, "B"];
                _wksNode.Activate();
                _rangeNode.Select();
                _excel.ActiveWindow.FreezePanes = true;
                if (this is NetTest_IAP)
                {

                }
                else
                {
                    // Round sheet: columns 1 to 11 except 2 are rewritten as displayed text, and
                    // the summary row sums F, G, J and K and averages D, E, H and I.
                    Worksheet _wksRound = (Worksheet)wkb.Sheets["Round"];
                    _row = _wksRound.UsedRange.Rows.Count + 1;
                    _column = _wksRound.UsedRange.Columns.Count;
                    _rangeNode = _wksRound.Range["A2", "A" + _row.ToString()];
                    _rangeNode.NumberFormatLocal = "0";
                    _rangeNode = _wksRound.Range["C2", "C" + _row.ToString()];
                    _rangeNode.NumberFormatLocal = "0.00%";
                    _rangeNode = _wksRound.Range["D2", "D" + _row.ToString()];
                    _rangeNode.NumberFormatLocal = "0.000";
                    _rangeNode = _wksRound.Range["E2", "E" + _row.ToString()];
                    _rangeNode.NumberFormatLocal = "0.00%";
                    _rangeNode = _wksRound.Range["$F$2:$G$" + _row.ToString()];
                    _rangeNode.NumberFormatLocal = "0";
                    _rangeNode = _wksRound.Range["H2", "H" + _row.ToString()];
                    _rangeNode.NumberFormatLocal = "0.000";
                    _rangeNode = _wksRound.Range["I2", "I" + _row.ToString()];
                    _rangeNode.NumberFormatLocal = "0.000";
                    _rangeNode = _wksRound.Range["J2", "J" + _row.ToString()];
                    _rangeNode.NumberFormatLocal = "0";
                    _rangeNode = _wksRound.Range["K2", "K" + _row.ToString()];
                    _rangeNode.NumberFormatLocal = "0";
                    _rangeNode = _wksRound.Range["L2", "L" + _row.ToString()];
                    _rangeNode.NumberFormatLocal = "0";

                    for (int r = 2; r <= _row; r++)
                    {
                        for (int c = 1; c < (11 + 1); c++)
                        {
                            if (c == 2)
                            {//时间是否频繁读取寄存器
                                continue;
                            }
                            _wksRound.Cells[r, c] = _wksRound.Cells[r, c].Text;
                        }
                    }

                    if (_row > 2)
                    {
                        _wksRound.Cells[_row, 1] = "统计";
                        _wksRound.Cells[_row, 6] = "=SUM(F2:F" + (_row - 1).ToString() + ")";
                        _wksRound.Cells[_row, 7] = "=SUM(G2:G" + (_row - 1).ToString() + ")";
                        // The row below the sums holds G divided by F as a percentage, for example
                        // =G11/F11 when the summary is on row 11.
                        _rangeNode = _wksRound.Cells[_row + 1, 7];
                        _rangeNode.NumberFormatLocal = "0.00%";
                        _wksRound.Cells[_row + 1, 7] = "=G" + _row.ToString() + "/F" + _row.ToString();
                        _wksRound.Cells[_row, 10] = "=SUM(J2:J" + (_row - 1).ToString() + ")";
                        _wksRound.Cells[_row, 11] = "=SUM(K2:K" + (_row - 1).ToString() + ")";
                        _wksRound.Cells[_row, 4] = "=AVERAGE(D2:D" + (_row - 1).ToString() + ")";
                        _wksRound.Cells[_row, 5] = "=AVERAGE(E2:E" + (_row - 1).ToString() + ")";
                        _wksRound.Cells[_row, 8] = "=AVERAGE(H2:H" + (_row - 1).ToString() + ")";
                        _wksRound.Cells[_row, 9] = "=AVERAGE(I2:I" + (_row - 1).ToString() + ")";
                    }

                    _rangeNode = _wksRound.Range["A1", UsefullFuncClass.NumberToLetter(_column) + "1"];
                    _rangeNode.Font.Bold = true;
                    _rangeNode = _wksRound.Range["A1", UsefullFuncClass.NumberToLetter(_column) + _row.ToString()];
                    _rangeNode.EntireColumn.AutoFit();
                    _rangeNode.HorizontalAlignment = XlHAlign.xlHAlignCenter;
                    // Selecting C2 before freezing keeps the header row and columns A and B in
                    // view on the Round sheet.
                    _rangeNode = _wksRound.Cells[2, "C"];
                    _wksRound.Activate();

                    _rangeNode.Select();

                    _excel.ActiveWindow.FreezePanes = true;
                }

                wkb.SaveAs(excelPath, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, XlSaveAsAccessMode.xlNoChange, XlSaveConflictResolution.xlLocalSessionChanges, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
                wkb.Close();

                _excel.DisplayAlerts = true;
                _excel.Quit();
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
                return false;
            }
            finally
            {
                // Runs after success and after failure: the process owning the Excel window is
                // found and killed so no Excel instance remains after Quit.
                IntPtr _hwnd = new IntPtr(_excel.Hwnd);
                int _processId = 0;
                GetWindowThreadProcessId(_hwnd, out _processId);
                if (_processId != 0)
                {
                    Process.GetProcessById(_processId).Kill();
                }
            }
        }
        /// <summary>
        /// Copies by XML serialisation, so T must be a type XmlSerializer can handle, and only what
        /// it serialises (public read/write members) is copied.
        /// </summary>
        public static T DeepCopy<T>(T obj)
        {
            T _result;

            using (MemoryStream _ms = new MemoryStream())
            {

                System.Xml.Serialization.XmlSerializer _xm = new System.Xml.Serialization.XmlSerializer(typeof(T));
                _xm.Serialize(_ms, obj);
                _ms.Seek(0, SeekOrigin.Begin);
                _result = (T)_xm.Deserialize(_ms);
                _ms.Close();
            }


            return _result;
        }
        /// <summary>
        /// Scans the whole list and keeps the last match; the result is null when no address
        /// matches.
        /// </summary>
        protected MeterOfConcentrator SearchMeter(byte[] _addr)
        {
            MeterOfConcentrator _meter = null;

            foreach (MeterOfConcentrator item in MeterOfConcentrator.meterList)
            {
                if (UsefullFuncClass.InquireByteArrayIsExsit(_addr, item.Address))
                {
                    _meter = item;
                }
            }
            return _meter;
        }
        /// <summary>
        /// 结束任务
        /// </summary>
        /// <returns>是否可以继续抄读</returns>
        protected bool RestartTask()
        {
            // With taskNums of 4, restarts are allowed at counts 0 to 4 and refused at 5, so five
            // restarts in a row before it returns false; otherwise reading resumes after 1 s.
            if (taskFailNums > taskNums)
            {
                return false;
            }
            netTestState = NetTestState.ReadMeter;
            ControlTimerStart(interval_1s);
            taskFailNums++;
            return true;
        }
    }
}
