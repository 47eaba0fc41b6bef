/*
 * Holds one execution outcome: a result kind, a stop flag, an end time taken at creation, and
 * failure and report text.
 */
using System;

namespace SimulatedConcentrator
{
    public class ExecResult
    {
        // PASS Fail For Case
        public enum ResultType { 
            /// <summary>
            /// Members after PASS take 1 to 7 in order; new results default to Null.
            /// </summary>
            PASS = 0,
            Failed,
            Error,
            Stop,
            Null,
            Waiting,
            Executing,
            Skip
        }

        // 执行结果
        public ExecResult.ResultType result = ResultType.Null;
        // 是否停止执行标志
        public bool stopExec = false;
        // 结束时间
        public DateTime endTime = System.DateTime.Now;
        // 执行失败原因说明
        public string comment = "";
        // 报告描述
        public string report = "";
    }
}
