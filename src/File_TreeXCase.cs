/*
 * Loads a tree of test cases from an XML file in the working directory into XNode objects, and
 * writes a sample file first when none exists. ReadTreeXCase numbers each top-level element and
 * hands it to ParseXcaseBranch. That method recurses through element children, turning qualifying
 * leaves into case nodes and everything else into branch nodes, whose case counts add up into
 * their parents. One shared instance comes from GetInstance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.IO;
using System.Windows.Forms;

namespace SimulatedConcentrator
{
    class File_TreeXCase
    {
        /// <summary>
        /// The path is resolved once, when the instance is built, against whatever the working
        /// directory is at that moment.
        /// </summary>
        private string m_XmlFilePath = Path.Combine(Environment.CurrentDirectory, "TestCases.xml");
        private static File_TreeXCase m_FileTreeCase = null;
        /// <summary>
        /// Creates the shared instance on the first call and returns that same object afterwards.
        /// </summary>
        public static File_TreeXCase GetInstance()
        {
            if (m_FileTreeCase == null)
            {
                m_FileTreeCase = new File_TreeXCase();
            }
            return m_FileTreeCase;
        }

        /// <summary>
        /// Returns null when the file was missing, after writing the sample file, which is only
        /// parsed on a later call. Also returns null when the root element is not HT_TreeCase.
        /// Returns an empty list when loading throws, after showing the error. Callers must handle
        /// both outcomes.
        /// </summary>
        public List<XNode> ReadTreeXCase()
        {
            var result = new List<XNode>();
            if (!File.Exists(m_XmlFilePath))
            {
                XmlCreate();
                return null;
            }

            var XMLDoc = new XmlDocument();
            // With no resolver, Load does not fetch external resources referenced from the file.
            XMLDoc.XmlResolver = null;
            XmlElement rootElement;
            try
            {
                XMLDoc.Load(m_XmlFilePath);
            }
            catch (Exception ex)
            {
                MessageBox.Show("用例文件读取失败：" + ex.Message);
                return result;
            }
            
            rootElement = XMLDoc.DocumentElement;
            if (rootElement.Name != "HT_TreeCase")
            {
                return null;
            }

            // Top-level elements are numbered from 1 in document order, and that number starts
            // every case ID beneath them.
            int chapterOrder = 1;
            foreach (XmlElement node in rootElement.ChildNodes.OfType<XmlElement>())
            {
                bool IsBeijingCases = false;
                // The flag depends only on whether the top-level element's name attribute contains
                // a fixed marker substring, and it is passed unchanged to every case in that
                // subtree.
                if (node.GetAttribute("name").Contains(@"北京电科院送检"))
                {
                    IsBeijingCases = true;
                }

                var caseID = chapterOrder++;
                ParseXcaseBranch(node, null, ref result, caseID.ToString(), IsBeijingCases);
            }
            return result;
        }

        void ParseXcaseBranch(XmlElement node, XNode parent, ref List<XNode> xnodeList, string caseID, bool isBeijingCases)
        {
            string nodeName = node.GetAttribute("name");
            // Lowercased so the target-name check matches CCO, Sta and so on in any letter case,
            // while display names reread the attribute unchanged.
            nodeName = nodeName.ToLower();
            ///
            /// 属于Case节点
            ///
            if (parent != null && nodeName != "cco" && nodeName != "sta" && nodeName != "cco/sta" && node.ChildNodes.OfType<XmlElement>().Count() < 1)
            {
                // A leaf counts as a case only when it has a parent and is not named cco, sta or
                // cco/sta. A childless target therefore becomes an empty branch, and a childless
                // top-level element becomes a branch too.
                parent.childCaseCnt++;
                // tagName comes from the XML parent's name attribute, e.g. CCO or STA for the
                // sample cases.
                var caseNode = new XNode
                {
                    isCase = true,
                    name = caseID + " " + node.GetAttribute("name"),
                    handler = node.GetAttribute("Handler"),
                    tagName = ((XmlElement)node.ParentNode).GetAttribute("name"),
                    isBeijingCases = isBeijingCases
                };
                parent.children.Add(caseNode);
            }
            else
            {
                var branchNode = new XNode();
                branchNode.isCase = false;
                branchNode.name = node.GetAttribute("name");

                // The counter runs over all element children, branches and cases alike.
                int caseOrdor = 1;
                foreach (XmlElement childNode in node.ChildNodes.OfType<XmlElement>())
                {
                    ParseXcaseBranch(childNode, branchNode, ref xnodeList, caseID + "." + caseOrdor++, isBeijingCases);
                }
                if (parent != null)
                {
                    parent.children.Add(branchNode);
                    // Added after the recursion ends, so the branch's count already includes every
                    // case in its subtree.
                    parent.childCaseCnt += branchNode.childCaseCnt;
                }
                else
                {
                    // Only top-level branches go into the returned list; deeper nodes are reached
                    // through children.
                    xnodeList.Add(branchNode);
                }
            }

        }
        
        /// <summary>
        /// Builds a sample root, Branch, Chapter, Target, Case hierarchy. Each Case's Handler
        /// attribute becomes XNode.handler when parsed.
        /// </summary>
        void XmlCreate()
        {
            XmlDocument XMLDoc = new XmlDocument();
            XMLDoc.AppendChild(XMLDoc.CreateXmlDeclaration("1.0", "UTF-8", "yes"));
            XmlElement rootElement = XMLDoc.CreateElement("HT_TreeCase");
            XMLDoc.AppendChild(rootElement);


            ///
            /// 数据链路层
            /// 
            XmlElement branchElement1 = XMLDoc.CreateElement("Branch");
            branchElement1.SetAttribute("name", "数据链路层");
            rootElement.AppendChild(branchElement1);

            XmlElement chapterElement1 = XMLDoc.CreateElement("Chapter");
            chapterElement1.SetAttribute("name", "一、Demo");
            branchElement1.AppendChild(chapterElement1);

            XmlElement targetElement1 = XMLDoc.CreateElement("Target");
            targetElement1.SetAttribute("name", "CCO");
            chapterElement1.AppendChild(targetElement1);

            XmlElement targetElement2 = XMLDoc.CreateElement("Target");
            targetElement2.SetAttribute("name", "STA");
            chapterElement1.AppendChild(targetElement2);

            //
            //case
            //
            XmlElement caseElement = XMLDoc.CreateElement("Case");
            caseElement.SetAttribute("name", "CCO发送中央信标的合法性和周期性测试");
            caseElement.SetAttribute("Handler", "demo_TestCase_CCO_DLL_SendBeaconOnABC");
            targetElement1.AppendChild(caseElement);

            //
            //case
            //
            caseElement = XMLDoc.CreateElement("Case");
            caseElement.SetAttribute("name", "STA一级站点入网测试");
            caseElement.SetAttribute("Handler", "demo_TestCase_STA_DLL_SendDiscoverBeacon");
            targetElement2.AppendChild(caseElement);

            ///
            /// 应用层
            ///
            XmlElement branchElement = XMLDoc.CreateElement("Branch");
            branchElement.SetAttribute("name", "应用层");
            rootElement.AppendChild(branchElement);

            XmlElement chapterElement = XMLDoc.CreateElement("Chapter");
            chapterElement.SetAttribute("name", "一、Demo");
            branchElement.AppendChild(chapterElement);

            XmlElement targetElement3 = XMLDoc.CreateElement("Target");
            targetElement3.SetAttribute("name", "CCO");
            chapterElement.AppendChild(targetElement3);

            XmlElement targetElement4 = XMLDoc.CreateElement("Target");
            targetElement4.SetAttribute("name", "STA");
            chapterElement.AppendChild(targetElement4);

            //
            //case
            //
            caseElement = XMLDoc.CreateElement("Case");
            caseElement.SetAttribute("name", "CCO抄表电表测试");
            caseElement.SetAttribute("Handler", "demo_TestCase_CCO_App_ReadMeter");
            targetElement3.AppendChild(caseElement);

            //
            //case
            //
            caseElement = XMLDoc.CreateElement("Case");
            caseElement.SetAttribute("name", "CCO支持最大档案测试");
            caseElement.SetAttribute("Handler", "demo_TestCase_CCO_App_CheckArchivesMax");
            targetElement3.AppendChild(caseElement);

            //
            //case
            //
            caseElement = XMLDoc.CreateElement("Case");
            caseElement.SetAttribute("name", "STA抄表电表测试");
            caseElement.SetAttribute("Handler", "demo_TestCase_STA_App_ReadMeter");
            targetElement4.AppendChild(caseElement);


            // Saves to the path ReadTreeXCase checks, so the next read finds this file.
            XMLDoc.Save(m_XmlFilePath);
        }

    }
}
