/*
 * Keeps one meter-reading task for a simulated concentrator: it picks a meter that needs reading,
 * builds the downlink frame for it, times the exchange and records the outcome on the meter. A
 * caller claims an idle task through IsIdleTask, which runs StartTaskByMeterList under a lock
 * shared by all tasks to choose a meter and its payload. Start then builds the frame through
 * ReadMeterByte and restarts the timer. Replies are matched back with CompareSequenceNum and
 * reported through SetReceive, while CancelTask abandons the read. The host address and the
 * round-robin meter pointer are static, so every task instance shares them; the subclasses change
 * the frame that is built, and the South variant also changes how a reply is matched and how a
 * task is cancelled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO.Ports;
using System.Threading;

namespace SimulatedConcentrator
{
    public class NetTestTask
    {
        protected MeterOfConcentrator meter;
        protected UniversalProject.MTimer mTimer;
        protected TimeSpan timeElapsed;
        /// <summary>
        /// Static, so the last non-null address given to any constructor is used by every task when
        /// it builds frames.
        /// </summary>
        protected static byte[] hostAddress;
        /// <summary>
        /// Payload chosen by StartTaskByMeterList for the current meter; ReadMeterByte wraps it in
        /// the outgoing frame.
        /// </summary>
        protected byte[] sendData;

        /// <summary>
        /// 集中器发送数据需要的固定值
        /// </summary>
        protected const int numIntInit = 61439;
        /// <summary>
        /// Sequence number every frame is built with; CancelTask restores sequenceNum to it.
        /// </summary>
        protected const int sequenceNumInit = 256;
        protected int sequenceNum = sequenceNumInit;
        /// <summary>
        /// Reply budget that GetWaiTimeInterval compares against the scaled timer value.
        /// </summary>
        public static int timeoutMax = 60500;
        protected int numInt = numIntInit;

        protected bool isTaskWorking = false;

        protected bool isGDW = true;
        /// <summary>
        /// Round-robin index into the meter list, shared by all tasks so that each start carries on
        /// from the meter after the last one chosen.
        /// </summary>
        protected static int meterPointer = 0;
        /// <summary>
        /// Static lock, so IsIdleTask calls on different tasks never interleave while they read and
        /// advance meterPointer.
        /// </summary>
        protected static readonly object StartTaskLock = new object();
        protected int commLevelUp = 0;
        protected int commLevelDown = 0;
        protected MeterOfConcentrator.CommunicateType communicateType = MeterOfConcentrator.CommunicateType.Route;

        /// <summary>
        /// The shared host address is replaced only when a non-null one is passed, so a task built
        /// with null keeps the value set earlier.
        /// </summary>
        public NetTestTask(int _num, byte[] _hostAddress)
        {
            mTimer = new UniversalProject.MTimer();
            if (_hostAddress != null) { hostAddress = _hostAddress; }
            numInt = _num;
        }

        public MeterOfConcentrator Meter
        {
            get { return meter; }
        }

        public int TimeoutInterval
        {
            get { return GetWaiTimeInterval(); }
        }
        public int SequenceNum
        {
            get { return sequenceNum; }
        }
        public bool IsTaskWorking
        {
            get { return isTaskWorking; }
            set { isTaskWorking = value; }
        }
        public int NumInt
        {
            get { return numInt; }
        }
        /// <summary>
        /// 自动回答日冻结有到系统主站才用上
        /// </summary>
        public string NumString
        {
            // One-based label: numInt 0 gives "T1".
            get { return "T" + (numInt + 1).ToString(); }
        }

        /// <summary>
        /// Time left before a reply counts as late: timeoutMax minus the timer value times 1000.
        /// With GetTime() at 2.5 this gives 60500 - 2500 = 58000; once the scaled value reaches
        /// 60500 or more it returns 1, never zero or a negative value.
        /// </summary>
        protected int GetWaiTimeInterval()
        {
            int elapsedMs = (int)(mTimer.GetTime() * 1000);
            return timeoutMax > elapsedMs ? (timeoutMax - elapsedMs) : 1;
        }
        public void TimerReset()
        {
            mTimer.Reset();
        }

        internal TimeSpan TimeElapsed
        {
            get { return timeElapsed; }
        }

        internal static int MeterPointer
        {
            get { return meterPointer; }
            // Assigning any value resets the shared pointer to 0; the assigned value is not
            // stored.
            set { meterPointer = 0; }
        }
        public MeterOfConcentrator.CommunicateType CommunicateType
        {
            get { return communicateType; }
        }

        /// <summary>
        /// Stores the link levels and mode that SetReceive hands to the meter on a reply that did
        /// not time out.
        /// </summary>
        public void SetMeterRRCinfo(int _commLevelUp, int _commLevelDown, MeterOfConcentrator.CommunicateType _ct)
        {
            commLevelUp = _commLevelUp;
            commLevelDown = _commLevelDown;
            communicateType = _ct;
        }

        /// <summary>
        /// Records the end of a read on the meter. With data, it first asks the meter whether
        /// reading is finished, and that answer is returned. A timeout stores zero elapsed time and
        /// skips the link info; otherwise the timer ticks since Start become the elapsed time. The
        /// meter must be set, because the method locks on it.
        /// </summary>
        public bool SetReceive(DateTime _dtTemp, bool _isTimeout, byte[] _data = null, int _phaseInfo = 0)
        {
            bool isReceiveExit = false;
            lock (meter)
            {
                if (_data != null) { isReceiveExit = meter.ReturnFinishSignByReceiveData(_data, isGDW); }

                if (_isTimeout)
                {
                    timeElapsed = new TimeSpan(0);
                }
                else
                {
                    timeElapsed = new TimeSpan(mTimer.GetTimeTicks());
                    meter.SetRRCinfo(communicateType, commLevelUp, commLevelDown);
                }
                meter.SetStopInfo(timeElapsed, _dtTemp, _isTimeout, _phaseInfo);
            }
            return isReceiveExit;
        }

        /// <summary>
        /// 是否任务空闲中
        /// </summary>
        /// <param name="_isDayFreezeTime">是否整点，日冻结要用</param>
        internal virtual bool IsIdleTask(List<MeterOfConcentrator> meterList, bool _isDayFreezeTime = true)
        {
            // Returns true only when this task was idle and a meter was found for it.
            // isTaskWorking is set before the search so the task is already claimed, and it is
            // cleared again if nothing needs reading; a busy task returns false without searching.
            lock (StartTaskLock)
            {
                bool isIn = false;
                if (isTaskWorking) { }
                else
                {
                    isTaskWorking = true;
                    if (StartTaskByMeterList(meterList, _isDayFreezeTime))
                        isIn = true;
                    else
                        isTaskWorking = false;

                }
                return isIn;
            }
        }
        protected virtual bool StartTaskByMeterList(List<MeterOfConcentrator> meterList, bool _isDayFreezeTime = true)
        {
            bool isIn = false;
            // With no current meter, scan at most one full pass starting from the shared pointer.
            // Example with three meters and the pointer at 2: meter 2 is tried, the pointer wraps
            // to 0, then meter 0 is tried. The first meter with a payload longer than 10 bytes is
            // taken, and the pointer is left on the meter after it.
            if (meter == null)
            {
                for (int i = 0; i < meterList.Count; i++)
                {
                    byte[] sData = meterList[meterPointer].IsNeedReadNow(_isDayFreezeTime, isGDW);
                    if (sData != null && sData.Length > 10)
                    {
                        meter = meterList[meterPointer];
                        sendData = sData;
                        isIn = true;
                    }
                    meterPointer++;
                    if (meterPointer >= meterList.Count)
                    {
                        meterPointer = 0;
                    }
                    if (isIn) { break; }
                }
            }
            else
            {
                // A current meter keeps the task while it still has a payload of at least 10
                // bytes; otherwise it is dropped and a fresh scan runs.
                byte[] sData = meter.IsNeedReadNow(_isDayFreezeTime, isGDW);
                if (sData == null || sData.Length < 10)
                {
                    meter = null;
                    isIn = StartTaskByMeterList(meterList, _isDayFreezeTime);
                }
                else { sendData = sData; isIn = true; }
                    
            }
            // When nothing is ready, meters that are paused but not fully read are released, and
            // the search runs again only if at least one was released.
            if (!isIn)
            {
                bool isUnpaused = false;
                foreach (MeterOfConcentrator meterItem in meterList)
                {
                    if (meterItem.IsPauseRead && !meterItem.AllFinish)
                    {
                        meterItem.IsPauseRead = false;
                        isUnpaused = true;
                    }
                }

                if (isUnpaused)
                    isIn = StartTaskByMeterList(meterList, _isDayFreezeTime);

            }
            return isIn;
        }

        /// <summary>
        /// Builds the frame first and restarts the timer after it, so elapsed time and
        /// TimeoutInterval count from when the frame is ready to send. The meter and sendData must
        /// already have been set by a successful IsIdleTask.
        /// </summary>
        internal byte[] Start(DateTime _dtTemp, NetTest.TestType _tType, bool _isDayFreezeTime = true)
        {
            byte[] sendBuffer = ReadMeterByte();
            mTimer.Reset();
            return sendBuffer;
        }

        /// <summary>
        /// Marks the read as started on the meter and wraps sendData in a broadband downlink
        /// Entity3762 frame of type AFNF1H_F1, addressed from the shared host address to the meter.
        /// The sequence number taken from the info area is kept so that the reply can be matched.
        /// </summary>
        protected virtual byte[] ReadMeterByte()
        {
            meter.SetStartInfo();
            Model.Entity3762.ControlArea cArea = new Model.Entity3762.ControlArea(Model.Entity3762.ControlArea.ControlAreaType.DownStart, Model.Entity3762.ControlArea.CommunicationMode.Broadband);
            Model.Entity3762.InfoArea iArea = new Model.Entity3762.InfoAreaDown(true,
                sequenceNumInit, false, 0, 0, true, false, false, 0, 0, false, 0);
            sequenceNum = iArea.SequenceNum;
            Model.Entity3762.AddressArea aArea = new Model.Entity3762.AddressArea(hostAddress, meter.Address, null);
            Model.Entity3762.ApplicationArea apArea = new Model.Entity3762.ApplicationArea(Model.Entity3762.ApplicationArea.AFNType.AFNF1H_F1, sendData, Model.Entity3762.ApplicationArea.StandardYear.Y2005, Model.Entity3762.ApplicationArea.ProtocolType.CJT188, false);
            Model.Entity3762 master = new Model.Entity3762(iArea, apArea, aArea, cArea, 0);
            return master.Data;
        }
        /// <summary>
        /// When the reply's number equals sequenceNum, sequenceNum is atomically replaced by 512
        /// and true is returned. The value 512 stays until CancelTask or the next ReadMeterByte
        /// resets it, so repeated calls keep returning true.
        /// </summary>
        internal virtual bool CompareSequenceNum(int _seq)
        {
            Interlocked.CompareExchange(ref sequenceNum, 512, _seq);
            return sequenceNum == 512 ? true : false;
        }
        /// <summary>
        /// Cancels the meter's read without handing back data and returns sequenceNum to its
        /// initial value; isTaskWorking is left as it is.
        /// </summary>
        internal virtual void CancelTask(bool _isTimeout = false)
        {
            meter.CancelRead(null, _isTimeout);
            sequenceNum = sequenceNumInit;
        }
    }

    /// <summary>
    /// Same flow as the base task, but the frame carries AFN13H_F1, whose replies NetTest_GDW_READ
    /// matches in HandleReceive.
    /// </summary>
    class NetTestTask_read : NetTestTask
    {
        public NetTestTask_read(int _num, byte[] _hostAddress)
            : base(_num, _hostAddress)
        {
        }

        protected override byte[] ReadMeterByte()
        {
            meter.SetStartInfo();
            Model.Entity3762.ControlArea cArea = new Model.Entity3762.ControlArea(Model.Entity3762.ControlArea.ControlAreaType.DownStart, Model.Entity3762.ControlArea.CommunicationMode.Broadband);
            Model.Entity3762.InfoArea iArea = new Model.Entity3762.InfoAreaDown(true,
                sequenceNumInit, false, 0, 0, true, false, false, 0, 0, false, 0);
            sequenceNum = iArea.SequenceNum;
            Model.Entity3762.AddressArea aArea = new Model.Entity3762.AddressArea(hostAddress, meter.Address, null);
            Model.Entity3762.ApplicationArea apArea = new Model.Entity3762.ApplicationArea(Model.Entity3762.ApplicationArea.AFNType.AFN13H_F1, sendData, Model.Entity3762.ApplicationArea.StandardYear.Y2005, Model.Entity3762.ApplicationArea.ProtocolType.CJT188, false);
            Model.Entity3762 master = new Model.Entity3762(iArea, apArea, aArea, cArea, 0);
            return master.Data;
        }

    }

    public class NetTestTask_South : NetTestTask
    {

        /// <summary>
        /// Repeats the base setup and clears isGDW, so the meter is asked for payloads and finish
        /// signs in the non-GDW form.
        /// </summary>
        public NetTestTask_South(int _num, byte[] _hostAddress)
            : base(_num, _hostAddress)
        {
            this.mTimer = new UniversalProject.MTimer();
            if (_hostAddress != null) { hostAddress = _hostAddress; }
            this.numInt = _num;
            this.isGDW = false;
        }

        /// <summary>
        /// Matches on the task number rather than the sequence number. A copy of numInt is compared
        /// with _id, so the result is true when numInt equals _id (or already equals 61166); numInt
        /// itself is never changed.
        /// </summary>
        internal override bool CompareSequenceNum(int _id)
        {
            int taskNum = numInt;
            Interlocked.CompareExchange(ref taskNum, 61166, _id);
            return taskNum == 61166 ? true : false;
        }

        /// <summary>
        /// Builds an Entity3762_SouthNew AFN02H_F1 frame carrying numInt, the fixed values 3, 1 and
        /// 60, the payload length and the payload. Unlike the base version, it does not call
        /// meter.SetStartInfo.
        /// </summary>
        protected override byte[] ReadMeterByte()
        {
            Model.Entity3762_SouthNew.ApplicationArea apArea = new Model.Entity3762_SouthNew.ApplicationArea(Model.Entity3762_SouthNew.ApplicationArea.DiType.AFN02H_F1, new object[] { numInt, 3, 1, 60, sendData.Length, sendData }, sequenceNumInit, true);
            sequenceNum = apArea.SequenceNum;
            Model.Entity3762_SouthNew.AddressArea aArea = new Model.Entity3762_SouthNew.AddressArea(hostAddress, meter.Address);
            Model.Entity3762_SouthNew master = new Model.Entity3762_SouthNew(apArea, null, aArea, sequenceNumInit);
            return master.Data;
        }

        /// <summary>
        /// Hands the pending payload back to the meter, frees the task for IsIdleTask and resets
        /// the sequence number.
        /// </summary>
        internal override void CancelTask(bool _isTimeout = false)
        {
            meter.CancelRead(sendData, _isTimeout);
            isTaskWorking = false;
            sequenceNum = sequenceNumInit;//修改该数，如果主站帧上来无序列号，就说明是超时帧了

        }
    }

}
