/*
 * Runs a firmware-file upgrade test against a concentrator over a serial port using Entity3762
 * frames. It works as a state machine driven by the base class's loopControl table and control
 * timer. AddMeterAddressFunction registers addresses in batches and builds the MeterIAP records,
 * then hands over to the network check and IAP_CheckVer, where CheckVerFunction queries node
 * versions and Handle10HF112 stores the pre-upgrade versions. SendIMGfileToCCO then sends the
 * image block by block, and each acknowledgement advances curIndex. A second version pass marks
 * nodes whose version changed until all report or maxTime passes, and RoundEndFunction reports the
 * rest.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Threading;
using System.IO;
using System.IO.Ports;

using BLL;
using Model;
using UniversalForm;
using UniversalProject;
using LogShowAndSave;

namespace SimulatedConcentrator
{
    class NetTest_IAP : NetTest
    {
        /// <summary>
        /// Batch size shared by two steps: at most 15 addresses go into one add frame and at most
        /// 15 nodes into one 10H F112 query.
        /// </summary>
        const int CheckNum = 15;
      
        /// <summary>
        /// Measures the upgrade. It is reset when the network check passes and read for per-node
        /// update times, the maxTime limit and the final duration log.
        /// </summary>
        MTimer timeRorMeter;
        string imgPath;
        /// <summary>
        /// Image blocks built by CreateList; each entry is the payload of one 15H F1 frame, sent in
        /// list order.
        /// </summary>
        List<byte[]> imgDataList;
        /// <summary>
        /// Cursor with two meanings. In IAP_TxFile it is the image block to send next; in
        /// IAP_CheckVer it is the first node number of the next version query, counted from 1.
        /// </summary>
        int curIndex;

        /// <summary>
        /// File identifier sent in every 15H F1 frame. It is also compared against the "本地通信模块"
        /// entry to decide whether only hostAddress is tracked.
        /// </summary>
        byte fileSign;
        /// <summary>
        /// Limit in seconds for the version passes; the constructor receives minutes and multiplies
        /// by 60.
        /// </summary>
        int maxTime;
        /// <summary>
        /// Static, so all instances share it, and each constructor call replaces it with a new
        /// dictionary.
        /// </summary>
        static Dictionary<string, byte> fileSignDic;

        /// <summary>
        /// Last node number queried by CheckVerFunction, set to meterList.Count + 1 when
        /// registration ends.
        /// </summary>
        int totalNum;

     
        /// <summary>
        /// _fileSign must be one of the four dictionary keys, otherwise the lookup throws
        /// KeyNotFoundException after the port is already open. _maxTime is in minutes.
        /// </summary>
        public NetTest_IAP(SerialPort _sp, ShowAndSave _recordLog,string _imgPath,string _fileSign,int _maxTime) : base(_recordLog)
        {
          
            testType = TestType.GDW;
            receiveByProtocol = new ProtocolReceiveClass(2000, ProtocolReceiveClass.FrameType.Frame3762);
            spConnect = new SerialPortConnect(receiveByProtocol);
            spConnect.Open(_sp);          

            timeRorMeter = new MTimer();
            imgPath = _imgPath;
            curIndex = 0;
            // The whole image is read here, so a missing file makes the constructor throw before
            // any frame is sent.
            CreateList(_imgPath);

            fileSignDic = new Dictionary<string, byte>();
            fileSignDic.Add("清除下装文件", 0x00);
            fileSignDic.Add("本地通信模块", 0x03);
            fileSignDic.Add("主节点和子节点模块", 0x07);
            fileSignDic.Add("子节点模块", 0x08);
           
            fileSign = fileSignDic[_fileSign];

            // The base loop calls these handlers when netTestState reaches the matching state;
            // both return 0.
            loopControl.Add(NetTestState.IAP_TxFile, SendIMGfileToCCO);
            loopControl.Add(NetTestState.IAP_CheckVer, CheckVerFunction);
            
            // Example: 30 minutes becomes 1800 seconds.
            maxTime=_maxTime*60;

        }
      

        /// <summary>
        /// Splits the file into 1024-byte blocks plus one shorter tail block. A 2500-byte file
        /// gives blockCount 2, and 2500 % 1024 = 452 adds a third block of 452 bytes. A 2048-byte
        /// file gives two blocks and no tail. An empty file gives an empty list, so
        /// SendIMGfileToCCO goes straight to the version check.
        /// </summary>
        private void CreateList(string _path)
        {
            imgDataList = new List<byte[]>();

            using (FileStream stream = new FileStream(_path, FileMode.Open, FileAccess.Read))
            using (BinaryReader reader = new BinaryReader(stream))
            {
                int fileDataLength = 1024;
                int blockCount = (int)stream.Length / fileDataLength;
                for (int i = 0; i < blockCount; i++)
                {
                    byte[] data = reader.ReadBytes(fileDataLength);
                    imgDataList.Add(data);
                }

                if (stream.Length % fileDataLength != 0)
                {
                    // Tail length is the file length minus the bytes already read as full blocks.
                    byte[] data = reader.ReadBytes((int)stream.Length - blockCount * fileDataLength);
                    imgDataList.Add(data);
                }
            }
        }


        /// <summary>
        /// Parses each received frame, logs it and dispatches on its AFN type. Confirmations change
        /// netTestState and rearm the control timer, which is how the loop moves to its next step.
        /// Exceptions are caught and logged here instead of reaching the receive path.
        /// </summary>
        protected override void Handle3762Frame(byte[] _data)
        {
            DateTime dt = DateTime.Now;

            // Stays 0xff only when the frame does not parse; the timer reply below echoes this
            // value.
            byte sequenceNum = 0xff;

            Entity3762 e = null;

            try
            {
                e = new Entity3762(_data);

                if (e != null && e.IsRightPacket)
                {
                    sequenceNum = e.infoArea.SequenceNum;
                    string seqString = sequenceNum.ToString("X2");
                    // Counts only frames that pass IsRightPacket; the count is appended to the
                    // confirmation log title.
                    Interlocked.Increment(ref receiveCount);

                    string title = e.appArea.Type.ToString();

                    switch (e.appArea.Type)
                    {
                        case Entity3762.ApplicationArea.AFNType.AFN00H_F1: 
                            {
                                timeout = false; 
                                
                                recordLog.ShowSave(_data, netTestState.ToString() + receiveCount, ShowAndSave.Option.SaveAndShow, dt.Ticks);
                                // Confirmation transitions: ClearArchives goes to RoundInit,
                                // A_CCOAddr to A_MeterAddr, Reset to Wait_03H_F10, and Pause
                                // resumes nextTestState. A_MeterAddr stays put so the loop sends
                                // the next address batch. Other states are left unchanged.
                                switch (netTestState)
                                {                                           
                                    case NetTestState.Pause:
                                        netTestState = nextTestState;
                                        break;
                                    case NetTestState.ClearArchives:
                                        netTestState = NetTestState.RoundInit;
                                        break;                                                                          
                                    case NetTestState.A_CCOAddr:
                                        netTestState = NetTestState.A_MeterAddr;
                                        break;
                                    case NetTestState.A_MeterAddr:                                                                       
                                        netTestState = NetTestState.A_MeterAddr;                                       
                                        break;
                                    case NetTestState.Reset:
                                        netTestState = NetTestState.Wait_03H_F10;
                                        break;
                                }

                                // After a reset the module gets 20 seconds to report 03H F10;
                                // every other confirmation triggers the next step after 1 ms.
                                if (netTestState == NetTestState.Wait_03H_F10)
                                {
                                    ControlTimerStart(interval_20s);
                                }
                                else
                                {
                                    ControlTimerStart(interval_1ms);
                                }
                            }
                            break;
                        case Entity3762.ApplicationArea.AFNType.AFN00H_F2: 
                            {
                                string str = string.Empty;
                                // The first data byte is the deny reason. Reasons not listed leave
                                // str empty and are only logged.
                                switch (e.appArea.DataUnit[0])
                                {
                                    case 0:
                                        str = " timeout";
                                        // Reason 0 re-runs the current state's handler at once.
                                        ControlTimerStart(interval_1ms);
                                        
                                        break;
                                    case 1:
                                        str = " invalid DT";
                                        break;
                                    case 6:
                                        timeout = false; 
                                        // Reason 6 is handled like a confirmation for address
                                        // adding. timeout is cleared first so
                                        // AddMeterAddressFunction keeps the last batch counted and
                                        // moves on.
                                        AddMeterAddressFunction();                                      
                                        break;
                                    case 9:
                                        str = "busy";
                                        break;
                                    case 0x0A:
                                        str = "not support";
                                        break;
                                    case 0x6D: str = "task full";
                                        // A task-full denial reports the frame's sequence number
                                        // through TaskAddFail.
                                        TaskAddFail(e.infoArea.SequenceNum);
                                        break;
                                }
                                recordLog.ShowSave(_data, title + str, ShowAndSave.Option.SaveAndShow, dt.Ticks);
                            }
                            break;                    
                        case Entity3762.ApplicationArea.AFNType.AFN10H_F21:

                            recordLog.ShowSave(_data, "check Net", ShowAndSave.Option.SaveAndShow, dt.Ticks);
                            Handle10HF21(e);
                            break;

                        case Entity3762.ApplicationArea.AFNType.AFN10H_F112:
                            
                            recordLog.ShowSave(_data, "check Ver", ShowAndSave.Option.SaveAndShow, dt.Ticks);
                            Handle10HF112(e);
                            break;

                        case Entity3762.ApplicationArea.AFNType.AFN14H_F2:

                            recordLog.ShowSave(_data, title + " Timer", ShowAndSave.Option.SaveAndShow, dt.Ticks);

                            // Timer request: the answer is a reply-type 14H F2 with the same
                            // sequence number and no data unit.
                            Entity3762.InfoArea info = new Entity3762.InfoAreaDown(false, sequenceNum);
                            Entity3762.ApplicationArea appl = new Entity3762.ApplicationArea(Entity3762.ApplicationArea.AFNType.AFN14H_F2);
                            Entity3762 endata = new Entity3762(info, appl, null, new Entity3762.ControlArea(Entity3762.ControlArea.ControlAreaType.Reply, Entity3762.ControlArea.CommunicationMode.Broadband), 0x00);
                            Send(endata.Data, 0, title + "r_Timer", ShowAndSave.Option.Send);

                            break;

                        case Entity3762.ApplicationArea.AFNType.AFN03H_F10:

                            recordLog.ShowSave(_data, title, ShowAndSave.Option.SaveAndShow, dt.Ticks);                    
                            
                            // 03H F10 while waiting after a reset continues the round by clearing
                            // archives. At any other time it causes a 05H F1 carrying hostAddress
                            // to be sent, logged as a CCO reset.
                            if (netTestState == NetTestState.Wait_03H_F10)
                            {
                                ClearArchivesFunction();
                            }
                            else
                            {
                                info = new Entity3762.InfoAreaDown(false, 0x100, false, 0, 0, true, false, false);
                                Entity3762.ControlArea ca = new Entity3762.ControlArea(Entity3762.ControlArea.ControlAreaType.DownStart, Entity3762.ControlArea.CommunicationMode.Broadband);
                                appl = new Entity3762.ApplicationArea(Entity3762.ApplicationArea.AFNType.AFN05H_F1, hostAddress);
                                endata = new Entity3762(info, appl, null, ca, 0x00);
                                Send(endata.Data, 0, endata.appArea.Type.ToString() + "CCO Reset", ShowAndSave.Option.Send);

                            }
                            break;

                        case Entity3762.ApplicationArea.AFNType.AFN13H_F2:                           
                           recordLog.ShowSave(_data, title + "_" +seqString, ShowAndSave.Option.SaveAndShow, dt.Ticks);
                            break;

                        case Entity3762.ApplicationArea.AFNType.AFN15H_F1:
                            recordLog.ShowSave(_data, "15H-F1", ShowAndSave.Option.SaveAndShow, dt.Ticks);
                            // Block acknowledgements drive the file transfer.
                            Handle15HF1(e);
                            break;

                        default:
                             recordLog.ShowSave(_data, title, ShowAndSave.Option.SaveAndShow, dt.Ticks);
                            break;
                    }
                }

            }
            catch (Exception ex)
            {
                // Writes the message, inner exception, source, stack trace and target method as
                // separate "Err" entries.
                recordLog.ShowSave(ex.Message, "Err", ShowAndSave.Option.ERROR);
                if (ex.InnerException != null)
                {
                    recordLog.ShowSave(ex.InnerException.ToString(), "Err", ShowAndSave.Option.ERROR);
                }
                recordLog.ShowSave(ex.Source,"Err",ShowAndSave.Option.ERROR);
                recordLog.ShowSave(ex.StackTrace, "Err", ShowAndSave.Option.ERROR);
                recordLog.ShowSave(ex.TargetSite.ToString(), "Err", ShowAndSave.Option.ERROR);
            }
        }

        /// <summary>
        /// Advances the transfer to the next block when the acknowledgement's Numofparagraph is not
        /// 0xffffffff. For that value, curIndex stays unchanged and no timer is started here.
        /// </summary>
        private void Handle15HF1(Entity3762 _e3762)
        {
            Entity3762.DT15H_F1 dtUnit=_e3762.appArea.DataUnitObj as Entity3762.DT15H_F1;
            if (dtUnit.Numofparagraph!=0xffffffff)
            {
                curIndex++;
                ControlTimerStart(interval_1ms);
            }
        }

        /// <summary>
        /// Stores versions from a 10H F112 reply. Each node is matched against meterList by
        /// address, and meterList and IapInfos are read with the same index i, so both lists must
        /// stay in the same order. In the first pass (nextTestState IAP_TxFile) the first version
        /// seen becomes BeforeVer. In the second pass (RoundEnd) a version counts only if it
        /// differs from BeforeVer; the node is then marked upgraded with its elapsed time.
        /// </summary>
        private void Handle10HF112(Entity3762 _e3762)
        {
            Entity3762.DT10H_F112 dtUnit = _e3762.appArea.DataUnitObj as Entity3762.DT10H_F112;

            foreach (Entity3762.NodeInfo10F112 nfn in dtUnit.nodeInfo10F112s)
            {
                for (int i = 0; i < MeterIAP.meterList.Count; i++)
                {
                    if (nextTestState == NetTestState.IAP_TxFile && !MeterIAP.meterList[i].haveBeforeVer && UsefullFuncClass.InquireByteArrayIsExsit(nfn.Address, MeterIAP.meterList[i].Address, 0, 0))
                    {
                            MeterIAP.meterList[i].haveBeforeVer = true;
                            // Versions are kept as four hex digits, for example 0x0123 becomes
                            // "0123", so before and after values compare as strings.
                            MeterIAP.IapInfos[i].BeforeVer = nfn.SwVersion.ToString("X4");
                            break;                      
                    }
                    else if (nextTestState == NetTestState.RoundEnd && !MeterIAP.meterList[i].haveAfterVer && UsefullFuncClass.InquireByteArrayIsExsit(nfn.Address, MeterIAP.meterList[i].Address, 0, 0))
                    {
                       
                        // An unchanged version leaves haveAfterVer false, so CheckVerFunction
                        // keeps polling the node until the version changes or maxTime runs out.
                        if(!MeterIAP.IapInfos[i].BeforeVer.Equals(nfn.SwVersion.ToString("X4")))
                        {
                            MeterIAP.meterList[i].haveAfterVer = true;
                            MeterIAP.IapInfos[i].AfterVer = nfn.SwVersion.ToString("X4");
                            MeterIAP.IapInfos[i].Success = true;
                            // Seconds since timeRorMeter was last reset in CheckNetFunction.
                            MeterIAP.IapInfos[i].UpdateTime=new TimeSpan( timeRorMeter.GetTimeTicks()).TotalSeconds.ToString();
                            break;
                        }
                    }
                }
            }

            // Schedules the next batch query right away, whether or not any node matched.
            ControlTimerStart(interval_1ms);
        }   

        /// <summary>
        /// Sends the block at curIndex as 15H F1 with the total block count, the block index and an
        /// end flag; Handle15HF1 advances curIndex once the block is acknowledged. When curIndex
        /// has passed the last block, it switches to the second version pass.
        /// </summary>
        private int SendIMGfileToCCO()
        {
            if (curIndex < imgDataList.Count)
            {
                // Example: with 3 blocks, isEnd is true only for index 2.
                bool isEnd = curIndex == imgDataList.Count - 1;

                Entity3762.DT15H_F1 dataUnit = new Entity3762.DT15H_F1(fileSign, imgDataList.Count, curIndex, imgDataList[curIndex], isEnd);
                Entity3762.ApplicationArea appl = new Entity3762.ApplicationArea(Entity3762.ApplicationArea.AFNType.AFN15H_F1, dataUnit);
                Entity3762.InfoArea info = new Entity3762.InfoAreaDown(false, 0x100, false, 0, 0, true, false, false);

                Entity3762 endata = new Entity3762(info, appl, null, null, 0x00);
                // Sent with a 5-second interval, and the block index is used as the log label.
                Send(endata.Data, interval_5s, curIndex.ToString());
            }
            else
            {
                netTestState = NetTestState.IAP_CheckVer;
                // RoundEnd in nextTestState tells Handle10HF112 and CheckVerFunction that this
                // pass checks post-upgrade versions.
                nextTestState = NetTestState.RoundEnd;

                // Version queries number nodes from 1.
                curIndex = 1;

                // Waits 5 s before the first post-upgrade query.
                ControlTimerStart(interval_5s);           
            
                foreach (MeterIAP mi in MeterIAP.meterList)
                {
                    // Clears isAlive on every node once the transfer ends.
                    mi.isAlive = false;
                }
 
            }

            return 0;
        }

        /// <summary>
        /// When the base network check returns 0, enters the state kept in nextTestState
        /// (IAP_CheckVer, set by AddMeterAddressFunction). It also sets nextTestState to
        /// IAP_TxFile, which marks the coming version pass as pre-upgrade. Non-zero results pass
        /// through with no state change.
        /// </summary>
        protected override int CheckNetFunction()
        {
            int result=base.CheckNetFunction();

            if (result == 0)
            {
                netTestState = nextTestState;
                nextTestState = NetTestState.IAP_TxFile;
                ControlTimerStart(interval_1s);
                // Timing starts here, so UpdateTime, the maxTime limit and the final duration all
                // include the first version pass.
                timeRorMeter.Reset();
            }

            return result;
        }

        /// <summary>
        /// Queries versions with 10H F112 in batches of up to CheckNum nodes, from curIndex up to
        /// totalNum. When nothing is left, it decides the next state. In the data unit, bytes 0–1
        /// hold the start number (low byte first) and byte 2 holds the count.
        /// </summary>
        private int CheckVerFunction()
        {       
            Entity3762.InfoArea info = new Entity3762.InfoAreaDown(false, 0x100, false,0,0,true,false,false);
        
            byte[] dataUnit = new byte[3];
            dataUnit[0] = (byte)(curIndex & 255);//本次发送起始ID
            dataUnit[1] = (byte)((curIndex >> 8) & 255);

            // The count is the number of nodes left, capped at 15. Example with totalNum 40:
            // curIndex 1 gives 15, 16 gives 15, 31 gives 10 (nodes 31 to 40). Then curIndex 41
            // gives 0 and the pass is evaluated.
            if (totalNum - curIndex + 1 >= CheckNum)
            {
                dataUnit[2] = CheckNum;
            }
            else if (totalNum-curIndex + 1 > 0)
            {
                dataUnit[2] = (byte)(totalNum-curIndex + 1);
            }
            else
            {
                dataUnit[2] = 0x00;
            }

            // curIndex advances before sending, so the log label shows the next start number;
            // replies are handled by Handle10HF112.
            curIndex+=dataUnit[2];

            if (dataUnit[2] != 0)
            {
                Entity3762.ApplicationArea appl = new Entity3762.ApplicationArea(Entity3762.ApplicationArea.AFNType.AFN10H_F112, dataUnit);
                Entity3762 endata = new Entity3762(info, appl, null);
                Send(endata.Data, interval_5s, curIndex.ToString());
            }
            else
            {
                bool check = true;
                TimeSpan tp = new TimeSpan(timeRorMeter.GetTimeTicks());
                // Checked in both passes, so exceeding maxTime ends the round even when versions
                // are missing.
                bool isTimeOut=tp.TotalSeconds>maxTime;


                // check stays true only if every node has the version needed for the current pass.
                foreach (MeterIAP mi in MeterIAP.meterList)
                {
                    if (nextTestState == NetTestState.IAP_TxFile && !mi.haveBeforeVer)
                    {
                        check = false;
                        break;
                    }
                    else if (nextTestState == NetTestState.RoundEnd && !mi.haveAfterVer)
                    {
                        check = false;
                        break;
                    }                    
                }

                if (check&&nextTestState == NetTestState.IAP_TxFile)
                {
                    // First pass complete: the transfer starts from block 0 after 1 s.
                    netTestState = nextTestState;
                    nextTestState = NetTestState.IAP_CheckVer;
                    curIndex = 0;
                    ControlTimerStart(interval_1s);
                }                   
                else if ((check &&nextTestState == NetTestState.RoundEnd)|| isTimeOut )
                {
                    // Second pass complete, or the time limit is reached: the round ends.
                    netTestState = NetTestState.RoundEnd;
                    ControlTimerStart(interval_1s);
                }
                else                
                {
                    // Otherwise the pass restarts from node 1 after 5 s, so nodes that have not
                    // answered are asked again.
                    curIndex = 1;
                    ControlTimerStart(interval_5s);
                }

            }

            return 0;                    
        }
      

        /// <summary>
        /// Registers addresses with the module in batches of up to CheckNum and builds the MeterIAP
        /// list. If timeout is set, the previous batch was not acknowledged, so meterNumCount is
        /// rolled back by addMeterLast and that batch is sent again. When the file sign is the
        /// "本地通信模块" value, only hostAddress is tracked and no meter addresses are sent.
        /// </summary>
        protected override int AddMeterAddressFunction()
        {
            bool end = false;

            List<byte> addrList = new List<byte>();

            if (timeout)
            {
                meterNumCount -= addMeterLast;
                addMeterLast = 0;
            }
            else
            {
                addMeterLast = 0;
            }

            if (fileSign == fileSignDic["本地通信模块"])
            {
                MeterIAP mIap = new MeterIAP(hostAddress,meterNumCount+1);
                
                MeterIAP.meterList.Add(mIap);
                netTestState = NetTestState.CheckNet;
                nextTestState = NetTestState.IAP_CheckVer;
                curIndex = 1;

                // CheckVerFunction queries node numbers 1 through totalNum, one more number than
                // there are entries in meterList.
                totalNum = MeterIAP.meterList.Count+1;

                // DataSource is set through Invoke so that it runs on the grid's UI thread.
                MeterOfConcentrator.StatisticShow.Invoke(new MethodInvoker(delegate { MeterOfConcentrator.StatisticShow.DataSource = MeterIAP.IapInfos; }));

                ControlTimerStart(interval_1s);
                                
                ResumeDGVlayout();
                return 0;
            }
            else
            { 
                // All addresses are sent: registration ends, meterNumCount goes back to 1, and
                // isFirstRound is cleared so later rounds do not create MeterIAP entries again.
                if (meterNumCount >= meterArray.Count)
                {
                    end = true;
                    meterNumCount = 1;
                    if (isFirstRound)
                    {
                        isFirstRound = false;
                    }
                }
                else
                {

                   
                    int addCount;
                    // Example: 40 addresses starting from meterNumCount 0 go out as batches of 15,
                    // 15 and 10. The next call finds meterNumCount at 40 and ends.
                    if (meterArray.Count-meterNumCount >= CheckNum)
                    {
                        addCount = CheckNum;
                    }
                    else
                    {
                        addCount = meterArray.Count - meterNumCount;
                    }
                    for (int i = 0; i < addCount; i++)
                    {
                        // MeterIAP entries are created only on the first attempt at a batch in the
                        // first round. A batch retried after a timeout reuses the entries already
                        // added.
                        if (isFirstRound && !timeout)
                        {
                            MeterIAP mIap = new MeterIAP(meterArray[meterNumCount],meterNumCount+1);
                            
                            MeterIAP.meterList.Add(mIap);
                        }
                        addrList.AddRange(meterArray[meterNumCount]);
                        
                        meterNumCount++;
                        // addMeterLast counts this batch so that a timeout can roll it back.
                        addMeterLast++;
                    }
                }

                if (end)
                {
                    netTestState = NetTestState.CheckNet;
                    nextTestState = NetTestState.IAP_CheckVer;
                    curIndex = 1;

                    totalNum = MeterIAP.meterList.Count + 1;

                    MeterOfConcentrator.StatisticShow.Invoke(new MethodInvoker(delegate { MeterOfConcentrator.StatisticShow.DataSource = MeterIAP.IapInfos; }));

                    ControlTimerStart(interval_1s);
                    ResumeDGVlayout();


                }
                else
                {
                    netTestState = NetTestState.A_MeterAddr;
                    // The log label divides the byte count by 6, counting 6-byte addresses.
                    // Confirmations keep the state at A_MeterAddr, so the next batch follows.
                    Send(CreatSendData(NetTestState.A_MeterAddr, addrList.ToArray()), interval_5s, "Add " + (addrList.Count / 6) + " address", ShowAndSave.Option.Send);
                }
                return 0;
            }
        }

        /// <summary>
        /// Logs the elapsed upgrade time and the addresses whose IapInfo is not marked Success,
        /// then stops the test.
        /// </summary>
        protected override int RoundEndFunction()
        {
            TimeSpan tp = new TimeSpan(timeRorMeter.GetTimeTicks());
            recordLog.ShowSave("文件升级用时：" + tp.TotalSeconds, "END",ShowAndSave.Option.SaveAndShow);


            // Each line is indented by headLength spaces to line up with the log header. A line
            // break follows every fourth failed address.
            string not_success = "未升级成功的节点：\n" + string.Empty.PadLeft(ShowAndSave.headLength, ' ');
            int index=0;
            foreach (MeterIAP.IapInfo info in MeterIAP.IapInfos)
            {
                if (!info.Success)
                {                   
                    not_success += (info.Address + " ");
                    index++;
                    if (index % 4 == 0)
                    {
                        not_success = not_success + "\n" + string.Empty.PadLeft(ShowAndSave.headLength, ' ');
                    }
                }

            }
            recordLog.ShowSave(not_success, "END", ShowAndSave.Option.SaveAndShow);
                Stop(false);

            
            return 0;
        }

    }
}
