/*
 * Runs the network and meter-reading test for the Entity3762_SouthNew frame variant over a serial
 * port, with a receiver that accepts both 376.2 and 645 frames. CreatSendData builds the outgoing
 * frame for each state. Handle3762Frame parses replies, advances netTestState on confirmations and
 * matches read results to working tasks in taskList. Once the network check passes, the test
 * enters ReadMeter, and confirmations then alternate it with ReStart, which sends the start-task
 * frame.
 */
using System;
using System.Linq;
using System.Threading;
using System.IO.Ports;

using BLL;
using Model;
using UniversalProject;
using LogShowAndSave;

namespace SimulatedConcentrator
{
    class NetTest_NDW : NetTest
    {
        /// <summary>
        /// Opens the port, sets the South test type and adds three states to loopControl.
        /// </summary>
        public NetTest_NDW(SerialPort _sp, ShowAndSave _recordLog)
            : base(_recordLog)
        {
            testType = TestType.South;
            receiveByProtocol = new ProtocolReceiveClass(2000, ProtocolReceiveClass.FrameType.Frame3762, ProtocolReceiveClass.FrameType.Frame645);
            spConnect = new SerialPortConnect(receiveByProtocol);
            spConnect.Open(_sp); 
            // ReStart maps to StartTaskFunction; ReadMeter and ClearTask map to inherited members.
            loopControl.Add(NetTestState.ReadMeter, ReadMeterFunction);
            loopControl.Add(NetTestState.ClearTask, ClearTaskFunction);
            loopControl.Add(NetTestState.ReStart, StartTaskFunction);
        }

        /// <summary>
        /// Maps a state to the bytes of its frame. startRRC and any state without a case leave
        /// endata null, so null is returned. A_MeterAddr sends _data as the address payload, and
        /// Confirm reads _data[0], so _data must hold at least one byte in that case.
        /// </summary>
        protected override byte[] CreatSendData(NetTestState _nts, byte[] _data = null)
        {
            Entity3762_SouthNew endata = null;
            switch (_nts)
            {
                case NetTestState.Pause:
                    endata = new Entity3762_SouthNew(Entity3762_SouthNew.ApplicationArea.DiType.AFN02H_F9, null, null,false,0x100,0x100);
                    break;
                case NetTestState.ClearArchives:
                    endata = new Entity3762_SouthNew(Entity3762_SouthNew.ApplicationArea.DiType.AFN01H_F2, null, null, false,0x100, 0x100);
                    break;
                case NetTestState.ClearTask:
                    endata = new Entity3762_SouthNew(Entity3762_SouthNew.ApplicationArea.DiType.AFN01H_F3, null, null, false, 0x100, 0x100);
                    break;
                case NetTestState.Reset:
                    endata = new Entity3762_SouthNew(Entity3762_SouthNew.ApplicationArea.DiType.AFN01H_F1, null, null, false, 0x100, 0x100);
                    break;
                case NetTestState.ReStart:
                    endata = new Entity3762_SouthNew(Entity3762_SouthNew.ApplicationArea.DiType.AFN02H_F8, null, null, false, 0x100, 0x100);
                    break;
                case NetTestState.startRRC:                    
                    break;
                case NetTestState.A_CCOAddr:
                    endata = new Entity3762_SouthNew(Entity3762_SouthNew.ApplicationArea.DiType.AFN04H_F1, hostAddress, null, false, 0x100, 0x100);
                    break;
                case NetTestState.A_MeterAddr:
                    endata = new Entity3762_SouthNew(Entity3762_SouthNew.ApplicationArea.DiType.AFN04H_F2, _data, null, false, 0x100, 0x100);
                    break;
                case NetTestState.Confirm:
                    endata = new Entity3762_SouthNew(Entity3762_SouthNew.ApplicationArea.DiType.AFN00H_F1, null, null, false, _data[0], 0x100);
                    break;
                case NetTestState.Timer:
                    endata = new Entity3762_SouthNew(Entity3762_SouthNew.ApplicationArea.DiType.AFN06H, null, null, false, 0x100, 0x100);
                    break;
            }
            if (endata != null)
            {
                return endata.Data;
            }
            return null;
        }

        /// <summary>
        /// Parses each frame as Entity3762_SouthNew and dispatches on its DI type. Confirmations
        /// drive the state machine, denials pick a recovery step, and 05H frames complete tasks.
        /// Frames that fail this parse go to the else branch.
        /// </summary>
        protected override void Handle3762Frame(byte[] _data)
        {
            DateTime dt = DateTime.Now;

            Entity3762_SouthNew e = new Entity3762_SouthNew(_data);
            if (e.IsRightPacket)
            {
                Interlocked.Increment(ref receiveCount);
                // Echoed in the timer reply and passed along with read results.
                byte sequenceNum = e.AppArea.SequenceNum;
                string title = e.AppArea.DIType.ToString();

                switch(e.AppArea.DIType)
                { 
                    case  Entity3762_SouthNew.ApplicationArea.DiType.AFN00H_F1:
                        timeout = false;
                        recordLog.ShowSave(_data, title +netTestState.ToString()+ receiveCount, ShowAndSave.Option.SaveAndShow, dt.Ticks);
                        // Confirmation transitions: ClearArchives leads to ClearTask and then
                        // RoundInit, Reset to Wait_03H_F10, ReStart to ReadMeter and ReadMeter to
                        // ReStart, so each accepted read task is followed by a start-task frame.
                        // Pause resumes nextTestState, and A_MeterAddr stays to send the next
                        // batch.
                        switch (netTestState)
                        {
                            case NetTestState.Pause:                               
                                netTestState = nextTestState;
                                break;
                            case NetTestState.ClearArchives:
                                netTestState = NetTestState.ClearTask;                               
                                break;
                            case NetTestState.ClearTask:
                                netTestState = NetTestState.RoundInit;                                
                                break;
                            case NetTestState.A_CCOAddr:
                                netTestState = NetTestState.A_MeterAddr;                               
                                break;
                            case NetTestState.A_MeterAddr:                               
                                netTestState = NetTestState.A_MeterAddr;                               
                                break;
                            case NetTestState.ReStart:
                                netTestState = NetTestState.ReadMeter;                                
                                break;
                            case NetTestState.ReadMeter:
                                netTestState = NetTestState.ReStart;                                
                                break;
                            case NetTestState.Reset:
                                netTestState = NetTestState.Wait_03H_F10;                                
                                break;
                                    
                        }

                        // Waits 20 s for the module after a reset; every other confirmation
                        // triggers the next step after 1 ms.
                        if (netTestState == NetTestState.Wait_03H_F10)
                        {
                            ControlTimerStart(interval_20s);
                        }
                        else
                        {
                            ControlTimerStart(interval_1ms);
                        }                      
                        break;

                    case Entity3762_SouthNew.ApplicationArea.DiType.AFN00H_F2:
                        // The first content byte is the deny reason; a value with no named
                        // DenyFrame member prints as its number.
                        string str = ((Entity3762_SouthNew.ApplicationArea.DenyFrame)(e.AppArea.DiContent[0])).ToString();
                        switch ((Entity3762_SouthNew.ApplicationArea.DenyFrame)(e.AppArea.DiContent[0]))
                        {
                            case Entity3762_SouthNew.ApplicationArea.DenyFrame.F0A0_NotSupport:
                                // Not-supported re-runs the current state's handler at once.
                                ControlTimerStart(interval_1ms);
                                break;
                            case Entity3762_SouthNew.ApplicationArea.DenyFrame.F0A0_TaskFull:
                                // Task-full and overrun denials report the sequence number through
                                // TaskAddFail.
                                TaskAddFail(e.AppArea.SequenceNum);
                                break;
                            case Entity3762_SouthNew.ApplicationArea.DenyFrame.F0A0_Busy:
                                timeout = false;
                                // Busy clears timeout before calling AddMeterAddressFunction, so
                                // the last address batch stays counted.
                                AddMeterAddressFunction();                               
                                break;
                            case Entity3762_SouthNew.ApplicationArea.DenyFrame.REPAPTER_REC_OVERRUN:
                                TaskAddFail(e.AppArea.SequenceNum);
                                break;
                        }
                        recordLog.ShowSave(_data, title + str, ShowAndSave.Option.SaveAndShow, dt.Ticks);
                        break;
                   
                    case Entity3762_SouthNew.ApplicationArea.DiType.AFN05H_F1:
                        bool find= false;
                        // A read reply that arrives while no tasks exist is only logged.
                        if (taskList == null  || taskList.Count < 1)
                        {
                            recordLog.ShowSave(_data, title+" No Task", ShowAndSave.Option.SaveAndShow, dt.Ticks); 
                        }
                        else
                        {
                            // Task id is read low byte first, so bytes 0x34 and 0x12 give 0x1234.
                            // A task matches when it is working, its sequence number matches, and
                            // its meter address matches the frame's source address.
                            int taskId = e.AppArea.DiContent[0] + (e.AppArea.DiContent[1] << 8);
                            foreach (NetTestTask_South nt in taskList)
                            {
                                if (nt == null || !nt.IsTaskWorking) continue;//没被执行且没开始
                                if (nt.CompareSequenceNum(taskId)
                                    && UsefullFuncClass.InquireByteArrayIsExsit(e.AddrArea.OriAddress, nt.Meter.Address, 0, 0)
                                    )
                                {
                                    find = true;
                                    string sRecv = UsefullFuncClass.byteToHexString(_data);
                                    // Replies with fewer than 17 content bytes are passed on with
                                    // no payload and a true flag. Longer replies carry a payload
                                    // whose length is byte 2, copied from byte 3; for example,
                                    // byte 2 = 20 copies content bytes 3 through 22.
                                    if (e.AppArea.DiContent.Length < 17)//回码16位
                                    {
                                        HandleReceiveTask(nt, dt, true, null, sRecv);
                                    }                                    
                                    else
                                    {
                                        byte[] okArray = new byte[e.AppArea.DiContent[2]];
                                        Array.Copy(e.AppArea.DiContent, 3, okArray, 0, okArray.Length);
                                        HandleReceiveTask(nt, dt, false, okArray, sRecv, sequenceNum);
                                    }
                                    break;
                                }  
                            }
                            if (!find)
                            {
                                recordLog.ShowSave(_data, title + " Task Not Match", ShowAndSave.Option.SaveAndShow, dt.Ticks); 
                            }
               
                        }
                        break;

                    case Entity3762_SouthNew.ApplicationArea.DiType.AFN05H_F5:
                        // Report layout: bytes 0–1 are the task id (low byte first), bytes 2–7 the
                        // node address, and byte 8 the state.
                        int stateTaskId = e.AppArea.DiContent[0] + (e.AppArea.DiContent[1] << 8);
                        byte[] nodeAddr = new byte[6];

                        for (int i = 0; i < nodeAddr.Length; i++)
                        {
                            // Address bytes are reversed: nodeAddr[0] takes DiContent[7] and
                            // nodeAddr[5] takes DiContent[2].
                            nodeAddr[i] = e.AppArea.DiContent[7 - i];
                        }
                        
                        bool regState=e.AppArea.DiContent[8] != 0;
                        // Only a non-zero state completes the matching task, handled like a short
                        // read reply; a zero state is ignored.
                        if (regState) 
                        {
                            foreach (NetTestTask_South nt in taskList)
                            {
                                if (nt == null || !nt.IsTaskWorking) continue;//没被执行且没开始
                          
                                if (nt.CompareSequenceNum(stateTaskId) && UsefullFuncClass.InquireByteArrayIsExsit(nodeAddr, nt.Meter.Address, 0, 0))
                                {
                                    find = true;
                                    string sRecv = UsefullFuncClass.byteToHexString(_data);
                                    HandleReceiveTask(nt, dt, true, null, sRecv);
                                    break;
                                }
                            }
                        }
                        break;
                 
                    case Entity3762_SouthNew.ApplicationArea.DiType.AFN06H:

                        recordLog.ShowSave(_data, title+" Timer", ShowAndSave.Option.SaveAndShow, dt.Ticks);

                        // The reply echoes the timer request's sequence number.
                        Entity3762_SouthNew endata = new Entity3762_SouthNew(Entity3762_SouthNew.ApplicationArea.DiType.AFN06H, null, null, false, sequenceNum, 0x100);
                        Send(endata.Data, 0, "r_Timer", ShowAndSave.Option.Send);                        
                        break;

                    case Entity3762_SouthNew.ApplicationArea.DiType.AFN03H_F2:
                       recordLog.ShowSave(_data, title, ShowAndSave.Option.SaveAndShow, dt.Ticks);
                        // Acts only while the state is still Reset, continuing the round by
                        // clearing archives.
                        if (netTestState == NetTestState.Reset)
                        {
                            ClearArchivesFunction();
                        }
                        break;
                       
                    default:
                         recordLog.ShowSave(_data, title, ShowAndSave.Option.SaveAndShow, dt.Ticks);
                        break;

                }
            }
            else
            {
                //公共入网检查用国网 10H F21，其回复按国网帧交给 Handle10HF21
                Entity3762 _e3762 = new Entity3762(_data);
                // Only 10H F21 replies are handled in this branch; any other frame that fails the
                // South parse is dropped without logging.
                if (_e3762.IsRightPacket && _e3762.appArea.Type == Entity3762.ApplicationArea.AFNType.AFN10H_F21)
                {
                    Handle10HF21(_e3762);
                }
            }

        }

      

        /// <summary>
        /// 添加任务得到确认后启动任务（02H F8），其确认使状态回到抄表
        /// </summary>
        protected int StartTaskFunction()
        {
            // Sent with a 5-second interval.
            Send(CreatSendData(NetTestState.ReStart), interval_5s, "Start Task", ShowAndSave.Option.SaveAndShow);
            return 0;
        }

        /// <summary>
        /// When the base network check returns 0, the test goes straight to ReadMeter after 1 s
        /// instead of using nextTestState. Other results pass through unchanged.
        /// </summary>
        protected override int CheckNetFunction()
        {
            int result=base.CheckNetFunction();
            if(result==0)
            {
                netTestState= NetTestState.ReadMeter;
                ControlTimerStart(interval_1s);
            }

            return result;
        }
        
 

    }
}
