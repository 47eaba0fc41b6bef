using System;
using System.Collections.Generic;

namespace SimulatedConcentrator
{
    // test case tree node
    public class XNode
    {
        // data children
        public bool isCase = false;
        public string name = "";
        public string handler = "";
        public string tagName = "";
        public List<XNode> children = new List<XNode>();
        public uint childCaseCnt = 0;
        public bool isBeijingCases = false;
     
        public XNode()
        { 
        }
    }

    public  enum TestModule
    {
        CCO = 0,
        STA = 1,
        CCO_STA = 2
    }

    // test case execution result
    public class XCase
    {
        public DateTime startTime = System.DateTime.Now;
        public DateTime endTime = System.DateTime.Now;
        public ExecResult.ResultType result = ExecResult.ResultType.Null;
        public string comment = "";
        public XNode node = new XNode();

        public bool hasPreproccess = false; // preprocesse have been done ?
        public int hasTryCntWhenFailed = 0; // retry count now ?
        public List<TestModule> execCaseList = new List<TestModule>();// test module list which wait to depend on this node test
        public XCase()
        { 
        }
    }
}
