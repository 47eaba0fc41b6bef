/*
 * Simulates the meters behind a concentrator: each instance owns a list of data units to read,
 * hands out the request frames for them, and matches replies to decide when its round is finished.
 * The static setup has to run first, in this order: SetMeterInfo builds the grid columns and unit
 * definitions, CreatExcelTitle binds the sheet, and only then can instances be constructed. Each
 * instance then loops through IsNeedReadNow, SetStartInfo, ReturnFinishSignByReceiveData or
 * CancelRead, and SetStopInfo. SetStopInfo writes statistics into a per-meter row buffer that is
 * flushed to the shared sheet under a static spin flag. ClearEveryRoundInfo rearms a meter for the
 * next round.
 */
using BLL;
using Model;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Timers;
using System.Windows.Forms;
using System.Threading;
using UniversalProject;
using UniversalForm;
namespace SimulatedConcentrator
{
    public class MeterOfConcentrator
    {
        #region field
        private static bool isRealTimePrint = true;//是否实时打印到excel
        /// <summary>
        /// Every data unit configured for this meter, in configuration order; GetDataToRead always
        /// scans it front to back, so earlier units are requested first.
        /// </summary>
        private List<DataNeedToRead> dataUnitList;
        /// <summary>
        /// Units whose frames went out in the current request and have not yet been matched by a
        /// reply or removed by CancelRead.
        /// </summary>
        private List<DataNeedToRead> dataUnitListSend;//已经读过的数据列表
        public StatisticInfo statisticInfo;
        /// <summary>
        /// Recreated by SetMeterInfo and appended to by each constructor, so it holds one entry per
        /// meter built since the last setup.
        /// </summary>
        public static List<StatisticInfo> STList;
        /// <summary>
        /// Spin flag for the shared sheet: 0 means free and 1 means a meter is writing; it is taken
        /// and released with Interlocked.Exchange in UpdateDataGridViewRowFunction.
        /// </summary>
        protected static int excelUsedSign = 0;
        /// <summary>
        /// Shared lock object; SetStartInfo is the only code here that locks on it.
        /// </summary>
        protected static readonly object meterUseSign = new object();
        public static List<MeterOfConcentrator> meterList = new List<MeterOfConcentrator>();//所属本采集器的所有表对象列表资源
        /// <summary>
        /// Initial last-read time for every StatisticInfo, shown until the first non-timeout stop
        /// replaces it.
        /// </summary>
        public static DateTime dateTimeDefault = new DateTime(2014, 4, 2, 8, 0, 0);//默认时间
        protected static MyExcel meterSheet;
        protected static string[] title;
        /// <summary>
        /// This meter's row buffer, one string per grid column and indexed by column Index; it is
        /// built once and then overwritten in place on each update.
        /// </summary>
        protected string[] excelData;
        protected static string excelPath;
        /// <summary>
        /// While true, IsNeedReadNow hands out nothing; it is set when a request is issued and
        /// cleared by SetStopInfo, CancelRead and ClearEveryRoundInfo.
        /// </summary>
        protected bool isWorking;
        /// <summary>
        /// Result of the latest reply match; SetStopInfo passes it on to decide whether RecvNum
        /// counts this exchange.
        /// </summary>
        protected bool isTotalReceive;//本次是否成功接收到正确报文
        protected bool needUpdate;
        protected static System.Timers.Timer updateTimer;//更新界面定时器
        protected bool dayFreezeFinish;//日冻结采集完成
        protected bool allFinish;//全部采集完成
        internal int isHadAdd;//表是否已冻结加1
        public int commLevelUp = 0;//上行中继层级
        public int commLevelDown = 0;//通信层级
        private CommunicateType commType = CommunicateType.None;
        private bool isPauseRead;//暂停采集
        public bool isPrimeMeter;//是否为主节点
        public bool isAlive;//是否为永久通信状态
        public int primeNum;//主节点代抄设定次数，为0则持续代抄
        protected byte[] address;
        protected int serialNum;
        /// <summary>
        /// Total number of configured units; once this many are done, AdjustFinishSign sets
        /// allFinish.
        /// </summary>
        private int dataFinishCounter;//采集完成计数器
        private int dataFinishCounter_DayFreeze;//采集完成计数器
        #endregion
        #region static field and Property
        /// <summary>
        /// 设置采集数据单元列表，每轮次失败上限，单轮次支持最大数，支持宽带表需要设置，使用于所有实例；
        /// </summary>
        public static string[] dataUnitArray;
        protected static DataGridView statisticShow;
        /// <summary>
        /// Cap on how many units GetDataToRead packs into a single request; any value below 1 still
        /// lets one unit through, because the check follows the increment.
        /// </summary>
        public static int dataUnitNumsOneTask;
        /// <summary>
        /// Per-unit attempt limit; once HadTryReadNums reaches it, the unit is frozen for the rest
        /// of the round.
        /// </summary>
        public static int tryNumsEveryDataUnit;
        /// <summary>
        /// When false, HadTryReadNums ignores nonzero assignments, so the retry count stays where
        /// it is.
        /// </summary>
        public static bool dataUnitFailEn;
        public static DataGridView StatisticShow
        {
            get => statisticShow;
            private set => statisticShow = value;
        }
        public const string sheetName = "Node";
        #endregion

        #region	构造函数
        /// <summary>
        /// Builds no unit lists, statistics or grid row; only isAlive is set, so derived types have
        /// to initialise whatever they use.
        /// </summary>
        protected MeterOfConcentrator() { isAlive = false; }
        /// <param name="_isPrimeMeter">是否为主节点</param>
        /// <param name="_primeNum">主节点代抄设定次数，为0则持续代抄</param>
        public MeterOfConcentrator(byte[] _address, int _serialNum, bool _isPrimeMeter = false, int _primeNum = 0)
        {
            // The static setup must already have run: dataUnitArray, STList, StatisticShow, title
            // and meterSheet are all read below, and a null dataUnitArray throws in the loop.
            dataUnitList = new List<DataNeedToRead>();
            dataUnitListSend = new List<DataNeedToRead>();
            statisticInfo = new StatisticInfo();
            serialNum = _serialNum;
            address = _address;
            isPrimeMeter = _isPrimeMeter;
            primeNum = _primeNum;
            dataFinishCounter_DayFreeze = 0;
            isHadAdd = 0;
            isAlive = false;
            foreach (var item in dataUnitArray)
            {
                // Each configuration string becomes one unit whose request frame is built around
                // this meter's address.
                DataNeedToRead dataNeedToRead = new DataNeedToRead(item, tryNumsEveryDataUnit,address);
                dataUnitList.Add(dataNeedToRead);
                if (dataNeedToRead.IsDayFreezeUnit)
                {
                    dataFinishCounter_DayFreeze++;
                }
            }
            // The finish threshold is fixed here, so adding units later does not raise it.
            dataFinishCounter = dataUnitList.Count;
            // Adds this meter to STList and writes its placeholder row to the sheet.
            CreatDataGridViewRowFunction(serialNum);
        }
        #endregion
        #region static funcion
        /// <summary>
        /// Resets STList and adds the fifteen columns in a fixed order; each column's Index equals
        /// its position, which the row buffers depend on. Calling it again appends another set of
        /// columns to the same grid.
        /// </summary>
        public static void SetMeterInfo(string[] _dataUnit, int _tryNumsEveryDataUnit, int _dataUnitNumsOneTask, DataGridView _dgv, bool _dataUnitFailEn = true)
        {
            dataUnitNumsOneTask = _dataUnitNumsOneTask;
            tryNumsEveryDataUnit = _tryNumsEveryDataUnit;
            dataUnitArray = _dataUnit;
            dataUnitFailEn = _dataUnitFailEn;
            STList = new List<StatisticInfo>();
            StatisticShow = _dgv;
            // Layout is suspended while the columns are added and resumed at the end, so the grid
            // is laid out once.
            StatisticShow.SuspendLayout();
            //初始化Datagridview的列
            DataGridViewCellStyle xDGVColumnCellStyle = new DataGridViewCellStyle();
            xDGVColumnCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
            xDGVColumnCellStyle.Font = new System.Drawing.Font("宋体", 9F, System.Drawing.FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            xDGVColumnCellStyle.WrapMode = DataGridViewTriState.True; //自动换行
            xDGVColumnCellStyle.BackColor = SystemColors.Window;
            xDGVColumnCellStyle.SelectionBackColor = SystemColors.Highlight;
            xDGVColumnCellStyle.SelectionForeColor = SystemColors.HighlightText;
            xDGVColumnCellStyle.ForeColor = SystemColors.ControlText;//Mono 不会像 .NET 那样补上空的前景色
            // This second Alignment assignment overrides the MiddleLeft set above, so cells end up
            // centered.
            xDGVColumnCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            StatisticShow.DefaultCellStyle = xDGVColumnCellStyle;
            //隔一行变色
            DataGridViewCellStyle xAlternatingRowDGVDefaultCellStyle = new DataGridViewCellStyle();
            // The style is cloned so that changing the background below leaves the shared default
            // style untouched.
            xAlternatingRowDGVDefaultCellStyle = xDGVColumnCellStyle.Clone();
            xAlternatingRowDGVDefaultCellStyle.BackColor = SystemColors.ActiveBorder;
            StatisticShow.AlternatingRowsDefaultCellStyle = xAlternatingRowDGVDefaultCellStyle;
            StatisticShow.ColumnHeadersDefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            //创建数据显示列表
            int serialIndex = 0;//连续Index
            // serialIndex is post-incremented, so the columns get Index 0 through 14 in the order
            // they are created here.
            MeterShowInfo.serialNum = new DataGridViewCreatColumnType(serialIndex++, "序号", 54, 0, false, true, "SerialNum");  //37
            DataGridViewColumn_Init(MeterShowInfo.serialNum, sheetName, xDGVColumnCellStyle );//创建
            MeterShowInfo.address = new DataGridViewCreatColumnType(serialIndex++, "地址", 80, 0, false, true, "Address");//105
            DataGridViewColumn_Init(MeterShowInfo.address, sheetName, xDGVColumnCellStyle);//创建   	
            MeterShowInfo.sendNum = new DataGridViewCreatColumnType(serialIndex++, "发送次数", 65, 0, false, true, "SendNum");//115
            DataGridViewColumn_Init(MeterShowInfo.sendNum, sheetName, xDGVColumnCellStyle);//创建
            MeterShowInfo.recvNum = new DataGridViewCreatColumnType(serialIndex++, "接收次数", 65, 0, false, true, "RecvNum");//115
            DataGridViewColumn_Init(MeterShowInfo.recvNum, sheetName, xDGVColumnCellStyle);//创建
            MeterShowInfo.lastCommunicationTime = new DataGridViewCreatColumnType(serialIndex++, "最后通信时间", 85, 0, false, true, "LastReadTime");//115
            DataGridViewColumn_Init(MeterShowInfo.lastCommunicationTime, sheetName, xDGVColumnCellStyle);//创建
            MeterShowInfo.successRate = new DataGridViewCreatColumnType(serialIndex++, "成功率", 50, 0, false, true, "successRate");//80
            DataGridViewColumn_Init(MeterShowInfo.successRate, sheetName, xDGVColumnCellStyle);//创建
            MeterShowInfo.avgTime = new DataGridViewCreatColumnType(serialIndex++, "平均耗时", 65, 0, false, true, "avgTime");//75
            DataGridViewColumn_Init(MeterShowInfo.avgTime, sheetName, xDGVColumnCellStyle );//创建
            MeterShowInfo.usedMaxTime = new DataGridViewCreatColumnType(serialIndex++, "最长耗时", 65, 0, false, true, "MaxTime");//75
            DataGridViewColumn_Init(MeterShowInfo.usedMaxTime, sheetName, xDGVColumnCellStyle );//创建
            MeterShowInfo.usedMinTime = new DataGridViewCreatColumnType(serialIndex++, "最短耗时", 65, 0, false, true, "MinTime");//75
            DataGridViewColumn_Init(MeterShowInfo.usedMinTime, sheetName, xDGVColumnCellStyle );//创建
            MeterShowInfo.avgLvl = new DataGridViewCreatColumnType(serialIndex++, "平均层级", 85, 0, false, true, "Avglvl");//85
            DataGridViewColumn_Init(MeterShowInfo.avgLvl, sheetName, xDGVColumnCellStyle );//创建
            MeterShowInfo.maxLvl = new DataGridViewCreatColumnType(serialIndex++, "最大层级", 85, 0, false, true, "Maxlvl");//85
            DataGridViewColumn_Init(MeterShowInfo.maxLvl, sheetName, xDGVColumnCellStyle );//创建
            MeterShowInfo.minLvl = new DataGridViewCreatColumnType(serialIndex++, "最小层级", 85, 0, false, true, "Minlvl");//85
            DataGridViewColumn_Init(MeterShowInfo.minLvl, sheetName, xDGVColumnCellStyle );//创建
            MeterShowInfo.eventCounter = new DataGridViewCreatColumnType(serialIndex++, "事件次数", 65, 0, false, true, "EventCounter");//85
            DataGridViewColumn_Init(MeterShowInfo.eventCounter, sheetName, xDGVColumnCellStyle );//创建
            MeterShowInfo.phaseInfo = new DataGridViewCreatColumnType(serialIndex++, "相位", 35, 0, false, true, "PhaseInfo");// 85
            DataGridViewColumn_Init(MeterShowInfo.phaseInfo, sheetName, xDGVColumnCellStyle );//创建
            MeterShowInfo.tei = new DataGridViewCreatColumnType(serialIndex++, "TEI", 54, 0, false, true, "Tei");// 85
            DataGridViewColumn_Init(MeterShowInfo.tei, sheetName, xDGVColumnCellStyle );//创建

            // Resumes the layout suspended at the start, now that every column exists.
            StatisticShow.ResumeLayout();
        }
        public static void CreatExcelTitle(MyExcel _excel)
        {
            // The sheet titles are the grid header texts in column order, so sheet columns line up
            // with excelData positions.
            title = new string[StatisticShow.Columns.Count];
            for (int i = 0; i < StatisticShow.Columns.Count; i++)
            {
                title[i] = StatisticShow.Columns[i].HeaderText;
            }
            meterSheet = _excel;
            meterSheet.CreatExcelSheet(sheetName, title, true);
        }
        public static void Stop()
        {
        }
        public static void SetRealTimePrint(bool _opt)
        {
            isRealTimePrint = _opt;
        }
        #endregion

        #region other action function
        /// <summary>
        /// 每次轮回前调用，清楚必要的使能等；
        /// </summary>
        public void ClearEveryRoundInfo()
        {
            // Clears the round flags and per-unit state and empties the sent list, so the next
            // IsNeedReadNow can hand out units again from the first one.
            dayFreezeFinish = false;
            allFinish = false;
            isWorking = false;
            isPauseRead = false;
            isAlive = false;
            isHadAdd = 0;
            foreach (var item in dataUnitList)
            {
                item.ClearEveryRoundInfo();
            }
            dataUnitListSend.Clear();
        }
        /// 确保没有接收到时，轮询已发送的待命项
        /// <summary>
        /// 获取定义的数据数组
        /// </summary>
        /// <returns></returns>
        private Byte[] GetDataToRead()
        {
            // getSign counts the units packed into this call, against the dataUnitNumsOneTask cap.
            List<byte> result = new List<byte>();
            int getSign = 0;
            foreach (var item in dataUnitList)
            {
                // Units still in the sent list are skipped, so a unit is never packed twice into
                // the current request.
                if (dataUnitListSend.Contains(item))	// 已发送，跳过
                {
                    continue;
                }
                else if (!item.IsDone && !item.IsRoundFreezing && !item.IsPauseRead)
                {
                    result.AddRange(item.DataRead);
                    dataUnitListSend.Add(item);
                    // Pausing keeps the unit from being chosen again until a timeout reset, a
                    // round reset, or the empty-result pass below clears the pause.
                    item.IsPauseRead = true;
                    // A nonzero value adds to the attempt count. With tryReadNums 3, the third
                    // selection brings the count to 3 and freezes the unit for the round.
                    item.HadTryReadNums = 1;
                    ///单任务发送微表数据支持数，避免微表主节点丢包，需能控制微表数据；
                    if (++getSign >= dataUnitNumsOneTask) break;
                }
            }
            if (result.Count == 0)//解决个别单元失败的问题，在所有单元发送一次后，开始处理轮询失败单元；
            {
                bool isUnpaused = false;
                foreach (var item in dataUnitList)//解除未成功的暂停采集值
                {
                    if (item.IsPauseRead && !item.IsDone && !item.IsRoundFreezing)
                    {
                        item.IsPauseRead = false;
                        isUnpaused = true;
                    }
                }
                if (isUnpaused)
                {
                    // The recursion goes at most one level deep: the units were just unpaused, so
                    // an empty second pass finds nothing paused and stops. Example with a cap of 2
                    // and units A, B, C still pending: after A,B and then C were sent, this pass
                    // unpauses all three and returns A,B again.
                    result.AddRange(GetDataToRead());
                }
            }
            return result.ToArray();
        }
        /// <summary>
        /// Units stay in the sent list; only their pause is lifted so GetDataToRead can pick them
        /// again. In GDW mode IsNeedReadNow clears the list before the next pick anyway.
        /// </summary>
        internal void ResetPauseDataUnitByTimeout()
        {
            foreach (var item in dataUnitListSend)
            {
                // Units that are done or frozen stay paused, so a timeout never revives them
                // within the round.
                if (item.IsPauseRead && !item.IsDone && !item.IsRoundFreezing)  // 只有未成功时才解除暂停
                {
                    item.IsPauseRead = false;
                }
            }
        }
        /// UI可控参数：dataUnitFailEn：该表计数据单元是否允许不成功，包含遥控单元不成功比例；遥控单元失败次数计数，单次成功全体成功；
        /// <summary>
        /// 取消某一时刻发送的数据标记；
        /// </summary>
        /// <param name="_data">受到的数据</param>
        internal void CancelRead(byte[] _data = null, bool isTimeout = false)
        {
            if (dataUnitListSend != null || dataUnitListSend.Count > 0)
            {
                DataNeedToRead dataUnitModel = null;
                foreach (var item in dataUnitListSend)
                {
                    if (_data != null)
                    {
                        // With data, only the first sent unit matched by InquireByteArrayIsExsit
                        // is acted on; it is also the only unit removed from the sent list.
                        if (item.DataRead.InquireByteArrayIsExsit(_data))
                        {
                            dataUnitModel = item;
                            // Assigning -1 adds -1 when dataUnitFailEn is on, which undoes the
                            // attempt GetDataToRead counted and lifts the round freeze.
                            if (!isTimeout) item.HadTryReadNums = -1;  //取消为减1            
                            break;
                        }
                    }
                    else// 138无返回结果，接收不到，传递null；
                    {
                        // With no reply data, every sent unit gets its attempt refunded, and none
                        // of them is removed.
                        if (!isTimeout) item.HadTryReadNums = -1;  //取消为减1
                    }
                }
                if (dataUnitModel != null)
                {
                    dataUnitListSend.Remove(dataUnitModel);
                }

            }
            isWorking = false;
            // The meter stays paused after a cancel, so IsNeedReadNow returns null until
            // IsPauseRead is cleared or a new round begins.
            isPauseRead = true;
        }
        /// <summary>
        /// 冻结期间当暂停处理，冻结时间后，所有单元正常进行采集
        /// </summary>
        public void ClearTemporaryFreezing()//清除临时冻结状态
        {
            foreach (var item in dataUnitList)
            {
                // Assigning 0 resets the count and the freeze but leaves isDone and the pause flag
                // as they are.
                item.HadTryReadNums = 0;
            }
        }
        /// <summary>
        /// 当本节点返回数据时，判断节点时候任务已经完成；并清楚已完成发送列表
        /// </summary>
        /// <param name="_data">接收到的数据</param>
        /// <returns>已完成ture</returns>
        public bool ReturnFinishSignByReceiveData(byte[] _data, bool _isGDW = true)
        {
            bool result = false;
            // Each parsed frame removes at most one sent unit: the first one whose IsMatchData
            // returns true. IsMatchData also sets that unit's isDone.
            List<ProtocolReceiveClass.DataAnalysisResult> dars = ProtocolReceiveClass.AnalysisByteArray(_data, ProtocolReceiveClass.FrameType.Frame645);//92数据均为645帧
            for (int j = 0; j < dars.Count; j++)
            {
                for (int i = 0; i < dataUnitListSend.Count; i++)
                {
                    if (dataUnitListSend[i].IsMatchData(dars[j].data, dars[j].fType))
                    {
                        dataUnitListSend.RemoveAt(i);
                        // In GDW mode a partial match leaves result false. Example: A and B were
                        // sent and only A matches, so [B] remains and the result is false. Outside
                        // GDW mode any match is enough.
                        result = !_isGDW;//南网一表可并发多个任务，本任务的数据单元收到即完整接收
                        break;
                    }
                }
            }

            // Once every sent unit has been matched, the request counts as fully received in
            // either mode.
            if (dataUnitListSend.Count == 0)//当发送单元全部冻结时，认为当前节点此轮采集完毕，可退出
            {
                result = true;
            }
            // Stored for the SetStopInfo that follows, where it decides whether RecvNum increases.
            isTotalReceive = result;
            AdjustFinishSign();
            return result;
        }
        //图元感知标记修改，兼容增减图元；
        private void AdjustFinishSign()
        {
            // dayFreezeCounter is counted but plays no part in the result; only counter is
            // compared.
            int dayFreezeCounter = 0, counter = 0;
            foreach (var item in dataUnitList)
            {
                if (item.IsDone)
                {
                    counter++;
                    if (item.IsDayFreezeUnit)
                    {
                        dayFreezeCounter++;
                    }
                }
            }
            // allFinish is only ever set here, never cleared, apart from the prime-meter branch
            // below and the round reset.
            if (counter >= dataFinishCounter)
            {
                allFinish = true;
            }
            // 宽带主节点具有自动侦听模式
            if (isPrimeMeter)
            {
                // A prime meter keeps rearming its units. Example with primeNum 3: the reset
                // happens while SendNum is 0, 1 or 2 and stops from 3 on. With primeNum 0 it never
                // stops.
                if (primeNum == 0 || statisticInfo.SendNum < primeNum)
                {
                    foreach (var item in dataUnitList)
                    {
                        item.ClearEveryRoundInfo();
                    }
                    allFinish = false;
                }
            }
        }
        /// <summary>
        /// 判断本节点是否需要当前时刻行读，并加入待抄列表
        /// </summary>
        /// <returns></returns>
        public byte[] IsNeedReadNow(bool _isDayFreezeTime, bool _isGDW = true)
        {
            Byte[] result = null;
            // A request already in flight or a pause blocks a new one; the caller receives null.
            if (isWorking || isPauseRead)
            {
                return result;
            }
            // A meter that has finished its round returns null rather than an empty array.
            if (!allFinish)
            {
                // This is equivalent to !dayFreezeFinish || !_isDayFreezeTime, so reading is
                // skipped only when the day freeze is finished and it is day-freeze time.
                if ((dayFreezeFinish && !_isDayFreezeTime) || !dayFreezeFinish)
                {
                    // GDW mode starts every request with an empty sent list, so matching considers
                    // only this request's units. Otherwise the sent list keeps growing across
                    // concurrent requests.
                    if (_isGDW) dataUnitListSend.Clear();
                    result = GetDataToRead();
                    if (_isGDW)
                    {
                        if (result != null && result.Length != 0)
                        {
                            // Only GDW mode marks the meter as working. An empty array leaves it
                            // free, so it can be polled again straight away.
                            isWorking = true;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// 赋值启动任务标记和统计开始时间操作
        /// </summary>
        public void SetStartInfo()
        {
            // Sets the same flag that IsNeedReadNow already sets in GDW mode; the lock shares one
            // object across all meters.
            lock (meterUseSign)
            {
                isWorking = true;
            }
        }
        /// <summary>
        /// 赋值层级信息操作
        /// </summary>
        public void SetRRCinfo(CommunicateType _cType = CommunicateType.Route, int _commLevelUp = 0, int _commLevelDown = 0)
        {
            // Defaults to Route with levels 0 when the arguments are omitted.
            commType = _cType;
            commLevelUp = _commLevelUp;
            commLevelDown = _commLevelDown;
        }
        /// <summary>
        /// 赋值结束任务标记和统计结束时间，错误次数操作。
        /// </summary>
        /// <param name="_timeElapsed">时间耗时</param>
        /// <param name="_stop">时间戳</param>
        /// <param name="_timeout">是否超时</param>
        /// <param name="_phaseInfo">相位信息</param>
        public void SetStopInfo(TimeSpan _timeElapsed, DateTime _stop, bool _timeout = false, int _phaseInfo = 0)
        {
            // isTotalReceive comes from the most recent ReturnFinishSignByReceiveData; on a
            // timeout SetStatisticValue ignores it.
            statisticInfo.SetStatisticValue(_timeElapsed, _stop, _phaseInfo, _timeout, isTotalReceive);
            UpdateDataGridViewRowFunction(statisticInfo);
            // Cleared only after the row is written, so IsNeedReadNow stays blocked during the
            // sheet update.
            isWorking = false;
        }
        #endregion

        #region Invoke function
        protected delegate void CreatDataGridViewRow(int _num);
        /// <summary>
        /// Virtual so derived meters can lay out their row differently. The base version registers
        /// the statistics object in STList by reference, so later updates show up there without
        /// re-adding it.
        /// </summary>
        protected virtual void CreatDataGridViewRowFunction(int _num)
        {
            statisticInfo.SerialNum = _num;
            statisticInfo.Address = address.byteToHexStringNoSpace();
            STList.Add(statisticInfo);
            excelData = new string[StatisticShow.ColumnCount];
            //填充Datagridview款的数据
            excelData[MeterShowInfo.serialNum.Index] = _num.ToString();

            excelData[MeterShowInfo.address.Index] = address.byteToHexStringNoSpace();
            // Starts at 2 because columns 0 and 1 (serial and address) were filled above; the
            // remaining columns show "_" until the first SetStopInfo.
            for (int i = 2; i < excelData.Length; i++)
            {
                excelData[i] = "_";
            }
            // The row is inserted straight into the shared sheet, without the excelUsedSign flag
            // that UpdateDataGridViewRowFunction uses.
            meterSheet.insertRowToExcelSheet(sheetName, title, excelData, false);
        }
        protected static void DataGridViewColumn_Init(DataGridViewCreatColumnType _data, string _name, DataGridViewCellStyle xDGVColumnCellStyle )
        {
            // Set again on every column creation; the last value applies to all rows.
            StatisticShow.RowTemplate.Height = 27;
            //设置列属性
            DataGridViewTextBoxColumn dataGridViewTextBoxColumn = new DataGridViewTextBoxColumn  ();
            // Column names combine the sheet name with the Index, for example Node0 to Node14.
            // Header text comes from the descriptor's Name.
            dataGridViewTextBoxColumn.Name = _name + _data.Index.ToString();
            dataGridViewTextBoxColumn.HeaderText = _data.Name;
            dataGridViewTextBoxColumn.ReadOnly = true;
            dataGridViewTextBoxColumn.DefaultCellStyle = xDGVColumnCellStyle;
            dataGridViewTextBoxColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.NotSet;
            dataGridViewTextBoxColumn.Frozen = _data.IsFrozen;
            dataGridViewTextBoxColumn.DividerWidth = _data.DividerWith;
            dataGridViewTextBoxColumn.Width = _data.ColumnLength;
            if (!string.IsNullOrEmpty(_data.DataPropertyName))
            {
                dataGridViewTextBoxColumn.DataPropertyName = _data.DataPropertyName;
            }
            StatisticShow.Columns.Add(dataGridViewTextBoxColumn);
        }
        //屏蔽异步方式，导致数据错乱；
        protected delegate void UpdateDataGridViewRow(StatisticInfo _info);
        /// <summary>
        /// Runs synchronously on the caller's thread and serializes every meter's writes to the
        /// shared sheet.
        /// </summary>
        private void UpdateDataGridViewRowFunction(StatisticInfo _info)
        {
            while (true)
            {
                // Exchange returns the previous value, so only the caller that sees 0 gets in;
                // everyone else retries after 10 ms.
                if (Interlocked.Exchange(ref excelUsedSign, 1) == 0)
                {
                    excelData[MeterShowInfo.sendNum.Index] = _info.SendNum.ToString();
                    excelData[MeterShowInfo.recvNum.Index] = _info.RecvNum.ToString();
                    excelData[MeterShowInfo.lastCommunicationTime.Index] = _info.LastReadTime;
                    excelData[MeterShowInfo.successRate.Index] =_info .successRate ;
                    excelData[MeterShowInfo.avgTime.Index] = _info.avgTime;
                    excelData[MeterShowInfo.usedMaxTime.Index] = _info.MaxTime ;
                    excelData[MeterShowInfo.usedMinTime.Index] = _info.MinTime;
                    excelData[MeterShowInfo.avgLvl.Index] = _info.Avglvl;
                    excelData[MeterShowInfo.maxLvl.Index] = _info.Maxlvl.ToString();
                    excelData[MeterShowInfo.minLvl.Index] = _info.Minlvl.ToString();
                    excelData[MeterShowInfo.eventCounter.Index] = _info.EventCounter.ToString();
                    excelData[MeterShowInfo.phaseInfo.Index] = _info.PhaseInfo.ToString();
                    excelData[MeterShowInfo.tei.Index] = _info.Tei.ToString();
                    // The row is located by this meter's serial number in the column named after
                    // the serial column's header text.
                    meterSheet.updateRowToExcel(sheetName, title, excelData, serialNum.ToString(), MeterShowInfo.serialNum.Name, false);
                    Interlocked.Exchange(ref excelUsedSign, 0);
                    needUpdate = true;
                    break;
                }
                else
                {
                    Thread.Sleep(10);
                }
            }
        }
        #endregion

        #region 定时更新exceln内容（屏蔽采用异步操作逻辑）
        /// <summary>
        /// Must run before UpdateTimerStart or UpdateTimerStop, which would otherwise hit a null
        /// timer. It also empties meterList.
        /// </summary>
        public static void InitUpdateTimerAndMeterList()//需要再开始测试前执行时钟赋值
        {
            meterList = new List<MeterOfConcentrator>();
            if (updateTimer != null)
            {
                updateTimer.Stop();
            }
            // A fresh timer is created each time; the old one is only stopped.
            updateTimer = new System.Timers.Timer();
            updateTimer.AutoReset = true;
            updateTimer.Elapsed += new ElapsedEventHandler(UpdateTimer_Elapsed);
            // Auto-resetting, so Elapsed fires on a pool thread every 200 ms once started.
            updateTimer.Interval = 200;
        }
        public static void UpdateTimerStart()
        {
            updateTimer.Start();
        }
        public static void UpdateTimerStop()
        {
            updateTimer.Stop();
        }
        protected static void UpdateTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (meterList != null)
            {
            }
        }
        #endregion

        #region Property
        /// <summary>
        /// 按列值查找显示行
        /// </summary>
        protected DataGridViewRow ReturnRowByColumnValue(int _columnIndex, int _value)
        {
            // Every cell in the column must hold a boxed int, since the cast throws on anything
            // else. Returns null when no row matches.
            DataGridViewRow result = null;
            foreach (DataGridViewRow row in StatisticShow.Rows)
            {
                if ((int)row.Cells[_columnIndex].Value == _value)
                {
                    result = row;
                    break;
                }
            }
            return result;
        }
        public bool DayFreezeFinish
        {
            get { return dayFreezeFinish; }
        }
        public bool AllFinish
        {
            get { return allFinish; }
        }
        public bool IsPauseRead
        {
            get { return isPauseRead; }
            set { isPauseRead = value; }
        }
        /// <summary>
        /// Separate from statisticInfo.Tei, which is set through SetTei; the row update reads only
        /// the latter.
        /// </summary>
        public int Tei { get; set; }
        public byte[] Address
        {
            get { return address; }
        }
        public int SerialNum
        {
            get { return serialNum; }
        }
        #endregion

        #region field
        /// <summary>
        /// 单个待采集数据单元
        /// </summary>
        public class DataNeedToRead
        {
            /// <summary>
            /// The complete request frame for this unit; it is concatenated into the request bytes
            /// by GetDataToRead.
            /// </summary>
            private byte[] dataRead;
            /// <summary>
            /// What replies are checked against: a data identifier byte array for 645 units, a byte
            /// for 97 units, and the raw request bytes for custom units.
            /// </summary>
            private object dataSign;
            private int tryReadNums;
            private ProtocolReceiveClass.FrameType dataUnitType;
            private bool isDone;
            /// <summary>
            /// When true, GetDataToRead skips the unit for the rest of the round.
            /// </summary>
            private bool isRoundFreezing;
            private int hadTryReadNums;
            private bool isPauseRead;
            private bool isDayFreezeUnit = false;
            /// <summary>
            /// Expects a string with at least two parts separated by '_', where the first part
            /// picks the protocol; an empty string or one with a single part throws on indexing.
            /// </summary>
            public DataNeedToRead(string _dataRead, int _tryReadNums, byte[] _address)
            {
                string[] parts = _dataRead.Split(new char[] { '_' }, StringSplitOptions.RemoveEmptyEntries);
                switch (parts[0])
                {
                    case "DT645":
                        Entity645.ControlArea controlArea = new Entity645.ControlArea(Entity645.ControlArea.FunctionCode.ReadData, false, false, false);
                        // The identifier parsed from the second part is wrapped into a 645
                        // read-data frame addressed to the meter.
                        dataSign = Entity645.GetDataSignFromString(parts[1]);
                        Entity645.DataArea dataArea = new Entity645.DataArea((byte[])dataSign, null, null, null);
                        Entity645 frame645 = new Entity645(controlArea, dataArea, _address, 0, false);
                        dataRead = frame645.Data;
                        dataUnitType = ProtocolReceiveClass.FrameType.Frame645;
                        break;
                    case "JQ97":
                        Entity97 frame97 = new Entity97(Entity97.TypeOf97.Read, _address, parts[1], null, false, 0);
                        // Convert.ToByte parses the second part as a decimal number and throws for
                        // values outside 0-255. IsMatchData later compares it with the reply
                        // payload length.
                        dataSign = Convert.ToByte(parts[1]);
                        dataRead = frame97.Data;
                        dataUnitType = ProtocolReceiveClass.FrameType.JQ97;
                        break;
                    default:
                        // Any other prefix treats the second part as a hex string and sends those
                        // bytes as they are.
                        dataRead = UsefullFuncClass.stringToHexByte(parts[1]);
                        dataSign = dataRead;
                        dataUnitType = ProtocolReceiveClass.FrameType.Custom;
                        break;
                }
                // Stored only after the frame is built; Init then zeroes all per-round state.
                tryReadNums = _tryReadNums;
                Init();
            }
            public byte[] DataRead
            {
                get { return dataRead; }
            }
            public object DataSign
            {
                get { return dataSign; }
            }
            public bool IsDayFreezeUnit
            {
                get { return isDayFreezeUnit; }
            }
            public int TryReadNums
            {
                get { return tryReadNums; }
            }
            public ProtocolReceiveClass.FrameType DataUnitType
            {
                get { return dataUnitType; }
                set { dataUnitType = value; }
            }
            public bool IsDone
            {
                get { return isDone; }
            }
            public bool IsRoundFreezing
            {
                get { return isRoundFreezing; }
            }
            /// <summary>
            /// 赋0清零，其他值为增量
            /// </summary>
            public int HadTryReadNums
            {
                get { return hadTryReadNums; }
                set
                {
                    // Zero is a hard reset. Any other value is a delta, so 1 means one more
                    // attempt and -1 means one attempt refunded.
                    if (value == 0)
                    {
                        hadTryReadNums = 0;
                        isRoundFreezing = false;
                    }
                    else
                    {
                        // Example with tryReadNums 2 and a count of 3: a -1 brings it to 2, which
                        // lifts the freeze, but the check below freezes the unit again.
                        if (dataUnitFailEn)
                        {
                            hadTryReadNums += value;
                            if (value < 0)
                            {
                                isRoundFreezing = false;
                            }
                        }
                        // If tryReadNums is 0 or less, the very first nonzero assignment freezes
                        // the unit, even when dataUnitFailEn is off.
                        if (hadTryReadNums >= tryReadNums && !isDayFreezeUnit)
                        {
                            isRoundFreezing = true;
                        }
                    }
                }
            }
            public bool IsPauseRead
            {
                get { return isPauseRead; }
                set { isPauseRead = value; }
            }
            /// <summary>
            /// Both this and ClearEveryRoundInfo reset the same four fields.
            /// </summary>
            public void Init()
            {
                isDone = false;
                isRoundFreezing = false;
                hadTryReadNums = 0;
                isPauseRead = false;
            }
            internal void ClearEveryRoundInfo()
            {
                isDone = false;
                isRoundFreezing = false;
                hadTryReadNums = 0;
                isPauseRead = false;
            }
            internal bool IsMatchData(byte[] _data, ProtocolReceiveClass.FrameType _dType)
            {
                // isDone is only assigned when the frame types agree; on a type mismatch the
                // earlier value is returned unchanged.
                if (dataUnitType == _dType)
                {
                    switch (dataUnitType)
                    {
                        case ProtocolReceiveClass.FrameType.JQ97:
                            Entity97 frame97 = new Entity97(_data);
                            // A 97 reply counts as done when its payload length equals the byte
                            // taken from the configuration string.
                            if ((byte)dataSign == frame97.Payload.Length)
                            {
                                isDone = true;
                            }
                            break;
                        case ProtocolReceiveClass.FrameType.Frame645:
                            Entity645 frame645 = new Entity645(_data);
                            // Any 645 reply with the slave-response bit set completes the unit,
                            // whatever data identifier it carries.
                            if (frame645.controlArea.slaveResponse)
                            {
                                isDone = true;
                            }
                            else
                            {
                                // Otherwise the unit is done only when its identifier is found in
                                // the reply's data identifier.
                                isDone = UsefullFuncClass.InquireByteArrayIsExsit((byte[])dataSign, frame645.dataArea.DataSign, 0, 0);
                            }
                            break;
                        default:
                            // A custom unit is done when its request bytes are found in the
                            // received data.
                            isDone = UsefullFuncClass.InquireByteArrayIsExsit(dataRead, _data, 0, 0);
                            break;
                    }
                }
                return isDone;
            }
            public enum DataType
            {
                DT645 = 0,
                JQ97 = 1,
                DT698 = 2,
                Custom = 3
            }
        }
        /// <summary>
        /// 单表统计信息
        /// </summary>
        public class StatisticInfo
        {
            /// <summary>
            /// Divisor for Avglvl, taken from the most recent SetLvl call.
            /// </summary>
            private int roundCounter;
            private TimeSpan maxTime;
            private TimeSpan minTime;
            private DateTime lastReadTime = dateTimeDefault;
            public StatisticInfo()
            {
                SendNum = 0;
                RecvNum = 0;
                // 10000 ticks is 1 ms and 600000000 ticks is 60 s. Before any non-timeout stop,
                // MaxTime therefore shows 0.001 and MinTime shows 60.000.
                maxTime = new TimeSpan(10000);
                minTime = new TimeSpan(600000000);
                All_Time = new TimeSpan(0);
                Maxlvl = 0;
                Minlvl = 255;
                PhaseInfo = 0;
                EventCounter = 0;
            }
            public void SetStatisticValue(TimeSpan _ts, DateTime _last, int _phaseInfo = 0, bool _timeout = false, bool _isTotalReceive = true)
            {
                // Every stop counts as a send, including timeouts.
                SendNum += 1;
                // A timeout changes nothing beyond SendNum, so the time, phase and extremes keep
                // their earlier values.
                if (!_timeout)
                {
                    // RecvNum counts only full receives, but the duration, phase and extremes
                    // below are also updated for partial ones.
                    if (_isTotalReceive)
                    {
                        RecvNum += 1;
                    }
                    lastReadTime = _last;
                    PhaseInfo = _phaseInfo;
                    All_Time += _ts;
                    if (_ts > maxTime)
                    {
                        maxTime = _ts;
                    }
                    if (_ts < minTime)
                    {
                        minTime = _ts;
                    }
                }
            }
            /// <summary>
            /// Maxlvl starts at 0 and Minlvl at 255, so the first call sets both.
            /// </summary>
            public void SetLvl(int lvl, int _roundCounter)
            {
                All_lvl += lvl;
                if (lvl > Maxlvl)
                {
                    Maxlvl = lvl;
                }
                if (lvl < Minlvl)
                {
                    Minlvl = lvl;
                }
                // Avglvl divides the level sum by this value. Example: levels 1 and 3 with
                // roundCounter 2 give "2.0".
                roundCounter = _roundCounter;
            }
            public void SetTei(int tei)
            {
                Tei = tei;
            }
            public int SendNum { get; private set; }
            public int RecvNum { get; private set; }
            public string successRate
            {
                get
                {
                    // P2 formatting multiplies by 100, so 3 of 4 gives 75.00 with a
                    // culture-specific percent sign.
                    if (SendNum != 0)
                    {
                        return ((double)RecvNum / SendNum).ToString("P2");
                    }
                    return "0%";
                }
            }
            public string MaxTime
            {
                // Seconds with three decimals; 1.5 s shows as 1.500.
                get { return maxTime.TotalSeconds.ToString("F3"); }
            }
            public string MinTime
            {
                get { return minTime.TotalSeconds.ToString("F3"); }
            }
            public string avgTime
            {
                get
                {
                    // Total non-timeout time divided by full receives. Example: stops of 1.5 s and
                    // 2.5 s with RecvNum 2 give 2.000.
                    if (RecvNum != 0)
                    {
                        return (All_Time.TotalSeconds / RecvNum).ToString("F3");
                    }
                    return "0";
                }
            }
            private TimeSpan All_Time { get; set; }
            public int Maxlvl { get; private set; }
            public int Minlvl { get; private set; }
            public string Avglvl
            {
                get
                {
                    // Stays "0" until RecvNum is nonzero, even if SetLvl has already been called.
                    if (RecvNum != 0)
                    {
                        return ((double)All_lvl / roundCounter).ToString("F1");
                    }
                    return "0";
                }
            }
            private int All_lvl { get; set; }
            public int EventCounter { get; set; }
            public int PhaseInfo { get; private set; }
            public string LastReadTime
            {
                get { return lastReadTime.ToString("yyyy-MM-dd HH:mm:ss"); }
            }
            public string Address { get; set; }
            public int SerialNum { get; set; }
            public int Tei { get; private set; }
        }
        /// <summary>
        /// Describes one grid column. Its Index must equal the column's position, because row
        /// buffers are indexed by it.
        /// </summary>
        protected struct DataGridViewCreatColumnType
        {
            /// <summary>
            /// Column position, which is also the index into excelData.
            /// </summary>
            private int index;
            private string name;
            private int columnLength;
            private int dividerWith;
            private bool isFrozen;
            private bool isReadOnly;
            public DataGridViewCreatColumnType(int _serialNum, string _name, int _columnLength, int _dividerWith = 0
                , bool _isFrozen = false, bool _isReadOnly = true, string _protertyName = null)
            {
                name = _name;
                columnLength = _columnLength;
                dividerWith = _dividerWith;
                isFrozen = _isFrozen;
                isReadOnly = _isReadOnly;
                index = _serialNum;
                DataPropertyName = _protertyName;
            }

            public string DataPropertyName { get; private set; }  //对应数据的名称,用于绑定

            public int Index//位置序号
            {
                get { return index; }
            }
            //列名
            public string Name
            {
                get { return name; }
            }
            //列长
            public int ColumnLength
            {
                get { return columnLength; }
            }
            //分隔线宽度
            public int DividerWith
            {
                get { return dividerWith; }
            }
            //是否冻结在前列
            public bool IsFrozen
            {
                get { return isFrozen; }
            }
            //是否为只读
            public bool IsReadOnly
            {
                get { return isReadOnly; }
            }
        }
        /// <summary>
        /// These descriptors stay at their default values, Index 0 and Name null, until
        /// SetMeterInfo fills them.
        /// </summary>
        protected struct MeterShowInfo //datagridview每列对象
        {
            public static DataGridViewCreatColumnType serialNum;//序列
            public static DataGridViewCreatColumnType address;//地址
            public static DataGridViewCreatColumnType sendNum;//发送次数
            public static DataGridViewCreatColumnType recvNum;//接收次数
            public static DataGridViewCreatColumnType lastCommunicationTime;//最后通信时间
            public static DataGridViewCreatColumnType successRate;//成功率
            public static DataGridViewCreatColumnType avgTime;//平均耗时
            public static DataGridViewCreatColumnType usedMaxTime;//最长耗时
            public static DataGridViewCreatColumnType usedMinTime;//最短耗时
            public static DataGridViewCreatColumnType avgLvl;//平均层级
            public static DataGridViewCreatColumnType maxLvl;//最大层级
            public static DataGridViewCreatColumnType minLvl;//最小层级
            public static DataGridViewCreatColumnType phaseInfo;// 相位信息
            public static DataGridViewCreatColumnType eventCounter;//事件计数器
            public static DataGridViewCreatColumnType tei;//TEI
        }
        /// <summary>
        /// A meter starts with None until SetRRCinfo is called, and that call defaults to Route.
        /// </summary>
        public enum CommunicateType
        {
            Route,
            Broadcast,
            None
        }
        #endregion
    }
}
