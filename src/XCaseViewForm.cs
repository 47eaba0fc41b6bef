/*
 * Shows a tree of test cases read through File_TreeXCase, lets the user tick cases in that tree to
 * build a grid of cases, and shows progress while they run. Tree nodes map to XNode objects
 * through m_DicXNode, and grid rows map to XCase objects through m_DicXCase. A tree click toggles
 * a node's image between 0 (unticked) and 1 (ticked) over its whole subtree and records the cases
 * added or removed in two queues, which UpdateSelectedNode then applies to the grid. The run-time
 * methods post their control updates through Invoke, so they can be called from a non-UI thread.
 * Init must run before the tree shows real cases.
 */
using BLL;
using Model;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace SimulatedConcentrator
{
    class XCaseViewForm : Form
    {
        /// <summary>
        /// Each member is its own bit, so the values can be OR-ed together. CreateTreeNode tests
        /// nodes named "CCO", "STA" and "CCO/STA" against the matching bit, at any depth in the
        /// tree.
        /// </summary>
        [Flags]
        public enum DisplayFlags
        { 
            CCO = 1,
            STA = 2,
            CCO_STA = 4,
        }
        //默认显示全部用例
        public DisplayFlags m_DisplayTargetFlags = 
            DisplayFlags.CCO|
            DisplayFlags.STA|
            DisplayFlags.CCO_STA;

        /// <summary>
        /// Shared by every instance. While true, tree clicks are ignored, UpdateExecInfo computes
        /// statistics, and the executing row's time counts up live. This class only reads it.
        /// </summary>
        public static bool s_Executing = false;
        /// <summary>
        /// Base time for the elapsed-time label that UpdateExecInfo writes.
        /// </summary>
        public static DateTime s_StartTime = DateTime.Now;
        public static readonly string s_AppStartupPath = Application.StartupPath;
        public static readonly string s_ReportFolder = s_AppStartupPath + "\\测试报告";

        /// <summary>
        /// Grid row of the case running now. It gets the highlight colours, and its time cell is
        /// measured from now rather than from its end time.
        /// </summary>
        private DataGridViewRow m_ExecutingRow;

        //XNode树
        Dictionary<TreeNode, XNode> m_DicXNode = new Dictionary<TreeNode, XNode>();
        //全部选中的用例节点的集合
        List<XNode> m_AllSelectedXNodeList = new List<XNode>();
        //一次选中添加
        List<XNode> m_AddSelectedNodeList = new List<XNode>();
        //一次选中删除
        List<XNode> m_DelSelectedNodeList = new List<XNode>();
        //用例结构树
        List<XNode> m_XNodeList = new List<XNode>();

        /// <summary>
        /// One XCase per grid row. Rows are added and removed only together with their entry, so
        /// GetAllXCase can index the map for every row.
        /// </summary>
        Dictionary<DataGridViewRow, XCase> m_DicXCase = new Dictionary<DataGridViewRow, XCase>();

        public XCaseViewForm()
        {
            // The designer fills the tree with placeholder nodes; UpdateCaseTree clears them when
            // Init runs.
            InitializeComponent();

            //防止设计视图错乱
            this.SetTopLevel(false);
        }
        /// <summary>
        /// 初始化控件 有读取用例操作
        /// </summary>
        public void Init()
        {
            //读取用例树
            m_XNodeList = File_TreeXCase.GetInstance().ReadTreeXCase();

            //更新控件
            UpdateCaseTree();
        }
        /// <summary>
        /// Rebuilds the tree, for example after m_DisplayTargetFlags has changed. Rebuilt nodes
        /// start at image 0, while the selection list and the grid rows are left as they are.
        /// </summary>
        public void UpdateCaseTreeForSelect()
        {
            UpdateCaseTree();
        }
        /// <summary>
        /// 目前用例执行界面的‘停止执行’使用
        /// </summary>
        public void UpdateComponent()
        {
        }

        /// <summary>
        /// Walks the grid rows rather than the map, so the list follows on-screen order. A row with
        /// no map entry would throw KeyNotFoundException.
        /// </summary>
        public List<XCase> GetAllXCase()
        {

            List<XCase> xclist = new List<XCase>();

            foreach (DataGridViewRow row in DataGridCase.Rows)
            {
                xclist.Add(m_DicXCase[row]);
            }
            return xclist;
        }

        /// <summary>
        /// 执行之前先清空标志再执行 否则执行上面的不执行下面的也会显示之前的执行状态，
        /// 比较混乱，难以区分
        /// </summary>
        public void ClearAllXCase()
        {
            //全部清除
            foreach (KeyValuePair<TreeNode, XNode> item in m_DicXNode)
            {
                // Image 0 is the unticked state that the click handler toggles from.
                item.Key.ImageIndex = 0;
                item.Key.SelectedImageIndex = 0;
            }
            // The selection lists, the row map and the grid are cleared together so the three stay
            // in step.
            m_AllSelectedXNodeList.Clear();
            m_AddSelectedNodeList.Clear();
            m_DelSelectedNodeList.Clear();
            m_DicXCase.Clear();
            DataGridCase.Rows.Clear();
        }

        /// <summary>
        /// Linear search by reference. A null argument, or a case that is not in the grid, leaves
        /// the previous m_ExecutingRow in place.
        /// </summary>
        public void SetCurExecutingXCase(XCase xc)
        {
            if (xc != null)
            {
                foreach (KeyValuePair<DataGridViewRow, XCase> item in m_DicXCase)
                {
                    if (item.Value == xc)
                    {
                        m_ExecutingRow = item.Key;
                    }
                }
            }
        }

        public void StartExecutingXCase()
        {
            // Invoke runs the block on the UI thread and blocks the caller until it finishes.
            this.Invoke(new EventHandler(delegate
            {
                Label_Statistics.Text = "正在执行用例：";
                Label_Time.Text = "";
                // Maximum and Value both at 0 leave the bar empty until UpdateExecInfo sets the
                // real totals.
                ProgressBar_1.Maximum = 0;
                ProgressBar_1.Value = 0;
                //设置所有用例状态为Null
                SetAllXCaseStatus(ExecResult.ResultType.Null);
            }));
        }
        /// <summary>
        /// 需要考虑字符长度变化
        /// </summary>
        public void UpdateStaticLabels()
        {
            // The text is built on the calling thread. It is assigned only when it differs, which
            // avoids relayout of the auto-sized label on every call.
            string lableInfo = string.Format("待测模块：{0}  当前测试频段: {1}",
                GlobalArgs.TestModule, GlobalArgs.CurTestBand);
            this.Invoke(new EventHandler(delegate
            {
                if (lableInfo != Label_DUT.Text)
                {
                    Label_DUT.Text = lableInfo;
                }
            }));
        }

        ////更新用标控件
        public void StopExecutingXCase()
        {
            this.Invoke(new EventHandler(delegate
            {
                // The index is read before m_ExecutingRow is cleared, so the restyle below draws
                // the normal stripe colours. If the row is null or already gone, IndexOf gives -1
                // and the range check in UpdateDataGridCellStyle skips it.
                int selectedRow = DataGridCase.Rows.IndexOf(m_ExecutingRow);
                m_ExecutingRow = null;
                //恢复该行样式
                UpdateDataGridCellStyle(selectedRow);
                //将部分等待执行的Waiting状态用例置为Null
                ClearAllXCaseWaiting();
            }));
        }

        /// <summary>
        /// Keeps the counts after the first ASCII colon and swaps only the leading phrase for a
        /// stopped or finished wording. For example, "X: 3/10  Y: 2 " splits into three parts, part
        /// 0 is replaced, and the parts are rejoined with ':'. The text set by StartExecutingXCase
        /// uses a full-width colon, so before any UpdateExecInfo tick the split gives one part and
        /// nothing changes.
        /// </summary>
        public void StopOfUpdateTitleInf(bool isUsrStop)
        {
            this.Invoke(new EventHandler(delegate
            {
                if (string.IsNullOrEmpty(Label_Statistics.Text))
                    return;
                string[] text = Label_Statistics.Text.Split(':');
                if (text == null || text.Length < 2)
                    return;
                if (isUsrStop)
                {
                    text[0] = "用户停止用例";
                }
                else
                {
                    text[0] = "用例执行完成";
                }
                string info = text[0];
                for (int i = 1; i < text.Length; ++i)
                    info = info + ":" + text[i];
                Label_Statistics.Text = info;

                ProgressBar_1.Maximum = 0;
                ProgressBar_1.Value = 0;
            }));
        }

        /// <summary>
        /// Called on a timer. PASS and Skip count as succeeded, Error counts separately, and Null,
        /// Waiting and Executing are not counted. Every other result counts as failed.
        /// </summary>
        public void UpdateExecInfo()/*timer*/
        {
            if (s_Executing)
            {
                int total = 0;
                int succeed = 0;
                int failed = 0;
                int error = 0;
                var ts = DateTime.Now - s_StartTime;
                foreach (KeyValuePair<DataGridViewRow, XCase> item in m_DicXCase)
                {
                    ++total;
                    switch (item.Value.result)
                    {
                        case ExecResult.ResultType.PASS:
                        case ExecResult.ResultType.Skip:
                            ++succeed;
                            break;
                        case ExecResult.ResultType.Null:
                        case ExecResult.ResultType.Waiting:
                            {
                                //nothing to do
                            }
                            break;
                        case ExecResult.ResultType.Executing:
                            {
                                //nothing to do
                            }
                            break;
                        case ExecResult.ResultType.Error:
                            ++error;
                            break;
                        default:
                            ++failed;
                            break;
                    }
                }
                //当前正执行索引
                int cur = succeed + failed + error + 1;
                // The running index is finished cases plus one, capped at the total. With 5 cases,
                // 2 passed and 1 failed, cur is 4, the label reads 4/5 with both counts, and the
                // bar shows 3 of 5. Once all 5 are done, 6 is capped to 5. With an empty grid, cur
                // becomes 0 and the bar maximum becomes 0.
                if (cur > total)
                    cur = total;
                string info = string.Format("正在执行用例: {0}/{1}  ",
                    cur, total);
                if (succeed > 0)
                    info += string.Format("通过: {0} ", succeed);
                if (failed > 0)
                    info += string.Format("失败: {0} ", failed);
                if (error > 0)
                    info += string.Format("错误: {0}", error);
                this.Invoke(new EventHandler(delegate
                {
                    Label_Statistics.Text = info;
                    // Backslashes escape the unit characters as literals in the custom TimeSpan
                    // format. dd shows whole days, so runs over 24 hours still read correctly.
                    Label_Time.Text = string.Format("{0}", ts.ToString(@"dd\天hh\时mm\分ss\秒"));
                    ProgressBar_1.Maximum = total;
                    ProgressBar_1.Value = succeed + failed + error;
                }));
            }
            // This refresh runs whether or not s_Executing is set, and it runs on the caller's
            // thread rather than inside Invoke.
            if (m_ExecutingRow != null)
            {
                UpdateRowData(m_ExecutingRow, m_DicXCase[m_ExecutingRow]);
            }
        }

        //根据m_XNodeList，更新TreeView
        private void UpdateCaseTree()
        {
            //清除
            m_DicXNode.Clear();
            TreeXCase.Nodes.Clear();
            // A null list, for example when reading failed to produce one, leaves the tree empty.
            if (m_XNodeList == null)
                return;
            //依次绘制
            foreach (XNode xn in m_XNodeList)
            {
                TreeNode node = CreateTreeNode(xn);
                if(node !=null)
                    TreeXCase.Nodes.Add(node);
            }
        }

        /// <summary>
        /// Builds the node and its subtree recursively. A node filtered out by the display flags
        /// returns null and drops its whole subtree. A non-case node shows its case count in
        /// brackets, such as "CCO(12)".
        /// </summary>
        private TreeNode CreateTreeNode(XNode xn)
        {
            if (xn.name == "CCO")
            {
                if ((m_DisplayTargetFlags & DisplayFlags.CCO) != DisplayFlags.CCO)
                    return null;

            }
            else if(xn.name == "STA")
            {
                if ((m_DisplayTargetFlags & DisplayFlags.STA) != DisplayFlags.STA)
                    return null;

            }
            else if(xn.name == "CCO/STA")
            {
                if ((m_DisplayTargetFlags & DisplayFlags.CCO_STA) != DisplayFlags.CCO_STA)
                    return null;
            }

            TreeNode node = new TreeNode();
            //名称，用例显示
            node.Text = xn.name;
            if (!xn.isCase)
                node.Text += string.Format("({0})", xn.childCaseCnt);
            //节点图片
            node.ImageIndex = 0;
            //映射，用于再次查找
            m_DicXNode.Add(node, xn);

            // Each child is added only if it was not filtered, so m_DicXNode holds only the nodes
            // that are shown.
            for (int i = 0; i < xn.children.Count; ++i)
            {
                XNode xnn = xn.children[i];
                TreeNode subNode = CreateTreeNode(xnn);
                if (subNode != null)
                    node.Nodes.Add(subNode);
            }
            return node;
        }

        /// <summary>
        /// track选中用例的集合 记录增加/取消 才用此事件的
        /// </summary>
        private void TreeCase_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            //正常执行情况 TreeeCode禁止选择用例
            if (s_Executing)
                return;
            // Clicks well left of the node's text, such as on the expand glyph, are ignored. The
            // slack is 22 pixels plus 2 per level. At level 1 with text starting at X=60, a click
            // at X=35 gives 35+22+2=59, which is not past 60, so it is ignored; a click at X=36 is
            // handled.
            TreeNode node = e.Node;

            //位置超过文本则返回
            if (node.Bounds.X > e.Location.X + 22 + node.Level * 2)
                return;
            //清空操作队列
            //处理选中节点及其子节点
            m_AddSelectedNodeList.Clear();
            // Emptied first so that UpdateSelectedNode sees only the changes from this click.
            m_DelSelectedNodeList.Clear();

            // Other image indices do nothing, so only the 0/1 states toggle.
            switch (node.ImageIndex)
            {
                case 0:
                    SetNodeState(node, 1);
                    break;
                case 1:
                    SetNodeState(node, 0);
                    break;
            }

            UpdateSelectedNode();

            //清空操作队列
            m_AddSelectedNodeList.Clear();
            // Emptied again so that no later caller applies this click's changes twice.
            m_DelSelectedNodeList.Clear();
        }
        /// <summary>
        /// 递归选中节点及其子节点 以及记录操作信息
        /// </summary>
        private void SetNodeState(TreeNode node, int index)
        {
            // Applies the index to the whole subtree, but only case nodes are tracked. The
            // Contains checks stop duplicates: ticking a folder of 3 cases where one is already
            // ticked queues just the other 2 for adding.
            node.ImageIndex = index;
            node.SelectedImageIndex = index;
            //设置tracker
            if (m_DicXNode[node].isCase)
            {
                if (index == 0)
                {
                    if (m_AllSelectedXNodeList.Contains(m_DicXNode[node]))
                    {
                        //已选中
                        m_AllSelectedXNodeList.Remove(m_DicXNode[node]);
                        m_DelSelectedNodeList.Add(m_DicXNode[node]);
                    }
                }
                else if (index == 1)
                {
                    if (!m_AllSelectedXNodeList.Contains(m_DicXNode[node]))
                    {
                        //未选中
                        m_AllSelectedXNodeList.Add(m_DicXNode[node]);
                        m_AddSelectedNodeList.Add(m_DicXNode[node]);
                    }
                }
            }
            //对子节点递归
            foreach (TreeNode subNode in node.Nodes)
            {
                SetNodeState(subNode, index);
            }
        }
        /// <summary>
        /// 将部分等待执行的Waiting状态用例置为Null
        /// </summary>
        private void ClearAllXCaseWaiting()
        {
            // SetXCaseStatus changes only the XCase fields, not the map, so changing results while
            // enumerating here does not break the foreach.
            foreach (KeyValuePair<DataGridViewRow, XCase> item in m_DicXCase)
            {
                if (item.Value.result == ExecResult.ResultType.Waiting)
                {
                    SetXCaseStatus(item.Key, item.Value, ExecResult.ResultType.Null);
                }
            }
        }
        private void SetAllXCaseStatus(ExecResult.ResultType result)
        {
            foreach (KeyValuePair<DataGridViewRow, XCase> item in m_DicXCase)
            {
                SetXCaseStatus(item.Key, item.Value, result);
            }
        }
        /// <summary>
        /// Waiting and Null clear the comment. Executing stamps the start and end times with the
        /// same moment, so the elapsed time is zero until the run ends. Other results keep their
        /// times. The row is redrawn in every case.
        /// </summary>
        private void SetXCaseStatus(DataGridViewRow row, XCase xc, ExecResult.ResultType result)
        {
            if (result == ExecResult.ResultType.Waiting || result == ExecResult.ResultType.Null)
            {
                xc.comment = "";
            }
            else if (result == ExecResult.ResultType.Executing)
            {
                xc.startTime = DateTime.Now;
                xc.endTime = DateTime.Now;
            }
            xc.result = result;
            UpdateRowData(row, xc);
        }
        /// <summary>
        /// 处理操作队列 更新DataGridCase
        /// </summary>
        private void UpdateSelectedNode()
        {
            //先处理添加队列
            if (m_AddSelectedNodeList.Count > 0)
            {
                // One click fills only one queue, because SetNodeState receives a single index for
                // the whole subtree; this is why the delete branch is an else.
                foreach (XNode xn in m_AddSelectedNodeList)
                {
                    //创建新行
                    DataGridViewRow row = new DataGridViewRow();
                    XCase xc = new XCase();
                    xc.node = xn;
                    //保存行和对应用例对象
                    m_DicXCase.Add(row, xc);
                    //构建初始界面无数据的行
                    CreateRowCell(row, xc);

                    //用例界面展示
                    try
                    {
                        // The map entry is added before the grid row, so the row already has its
                        // XCase when the grid first formats it.
                        DataGridCase.Rows.Add(row);
                    }
                    catch
                    {
                    }
                }
            }
            else if (m_DelSelectedNodeList.Count > 0)
            {
                //再处理删除队列
                foreach (XNode xn in m_DelSelectedNodeList)
                {
                    // The break is required. Removing from m_DicXCase while it is being enumerated
                    // would throw on the next step, and each XNode has at most one row because of
                    // the Contains checks in SetNodeState.
                    foreach (KeyValuePair<DataGridViewRow, XCase> item in m_DicXCase)
                    {
                        if (item.Value.node == xn)
                        {
                            m_DicXCase.Remove(item.Key);
                            if (DataGridCase.Rows.Contains(item.Key))
                            {
                                try
                                {
                                    DataGridCase.Rows.Remove(item.Key);
                                }
                                catch
                                {
                                }
                            }
                            break;
                        }
                    }
                }
            }

        }
        /// <summary>
        /// 创建初始界面数据
        /// </summary>
        private void CreateRowCell(DataGridViewRow row, XCase xcase)
        {
            //DataGridView初始的集合
            DataGridViewTextBoxCell name = new DataGridViewTextBoxCell();
            // The cells are added in column order (name, time, result, comment), which matches the
            // fixed indexes 0 to 3 used by UpdateRowData and UpdateDataGridCellStyle.
            DataGridViewTextBoxCell time = new DataGridViewTextBoxCell();
            DataGridViewTextBoxCell result = new DataGridViewTextBoxCell();
            DataGridViewTextBoxCell comment = new DataGridViewTextBoxCell();

            row.Cells.Add(name);
            row.Cells.Add(time);
            row.Cells.Add(result);
            row.Cells.Add(comment);
            //创建展示数据
            UpdateRowData(row, xcase);
        }
        private void UpdateRowData(DataGridViewRow row, XCase xcase)
        {
            row.Cells[0].Value = xcase.node.name;
            TimeSpan ts = TimeSpan.FromSeconds(0);
            // The executing row shows live time since its start; other rows show their stored
            // duration.
            if (s_Executing && m_ExecutingRow == row)
            {
                ts = DateTime.Now - xcase.startTime;
            }
            else
            {
                ts = xcase.endTime - xcase.startTime;
            }

            // In a TimeSpan format, hh is the hours part (0 to 23), so whole days are not shown in
            // this cell.
            row.Cells[1].Value = ts.ToString(@"hh\时mm\分ss\秒");
            switch (xcase.result)   
            {
                case ExecResult.ResultType.Null:
                    // A Null result shows as an empty cell. Other results show the enum name,
                    // which UpdateDataGridCellStyle compares against the names Failed and Error.
                    row.Cells[2].Value = "";;
                    break;
                default:
                    {
                        row.Cells[2].Value = xcase.result.ToString();
                    }
                    break;
            }
            row.Cells[3].Value = xcase.comment;
        }

        /// <summary>
        /// 设置用例界面属性等 比如字体，样式 方便显示
        /// </summary>
        private void DataGridCase_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            // This handler fires for each cell being formatted. It numbers the row header from 1
            // and reapplies the row's colours, so the highlight and stripes follow any change of
            // row.
            string strRowIndex = (e.RowIndex + 1).ToString();
            DataGridViewRow row = DataGridCase.Rows[e.RowIndex];
            row.HeaderCell.Value = strRowIndex;

            UpdateDataGridCellStyle(e.RowIndex);
        }
        /// <summary>
        /// 更新行结果
        /// </summary>
        private void UpdateDataGridCellStyle(int rowIndex)
        {
            // Guards against -1 from IndexOf and against stale indexes after rows are removed.
            if (rowIndex < 0 || rowIndex >= DataGridCase.Rows.Count)
                return;
            DataGridViewRow row = DataGridCase.Rows[rowIndex];

            //设置行颜色
            if (row == m_ExecutingRow)
            {
                row.DefaultCellStyle.BackColor = Color.YellowGreen;
                row.DefaultCellStyle.ForeColor = Color.White;
                row.DefaultCellStyle.SelectionBackColor = Color.YellowGreen;
                row.DefaultCellStyle.SelectionForeColor = Color.White;
            }
            else
            {
                // Stripes alternate by index: row 0 gets LightCyan, row 1 gets LightBlue, and so
                // on.
                if (rowIndex % 2 == 0)
                {
                    row.DefaultCellStyle.BackColor = Color.LightCyan;
                    row.DefaultCellStyle.ForeColor = Color.Black;
                    row.DefaultCellStyle.SelectionBackColor = Color.Blue;
                    row.DefaultCellStyle.SelectionForeColor = Color.White;
                }
                else
                {
                    row.DefaultCellStyle.BackColor = Color.LightBlue;
                    row.DefaultCellStyle.ForeColor = Color.Black;
                    row.DefaultCellStyle.SelectionBackColor = Color.Blue;
                    row.DefaultCellStyle.SelectionForeColor = Color.White;
                }
            }

            //设置行内的颜色
            if (row.Cells[2].Value.ToString() == ExecResult.ResultType.Failed.ToString() ||
                row.Cells[2].Value.ToString() == ExecResult.ResultType.Error.ToString())
            {
                row.Cells[2].Style.ForeColor = Color.Red;
                row.Cells[2].Style.SelectionForeColor = Color.Red;
            }
            else
            {
                row.Cells[2].Style.ForeColor = Color.Empty;
                row.Cells[2].Style.SelectionForeColor = Color.Empty;
            }
        }

        //界面控件
        private TableLayoutPanel tableLayoutPanel2;
        private Label Label_Statistics;
        private Label Label_Time;
        private Label Label_DUT;
        private ProgressBar ProgressBar_1;
        private TableLayoutPanel tableLayoutPanel1;
        private ImageList imageList1;
        private SplitContainer splitContainer1;
        private TreeView TreeXCase;
        private DataGridView DataGridCase;
        private DataGridViewTextBoxColumn Column_CaseName;
        private DataGridViewTextBoxColumn Column_Time;
        private DataGridViewTextBoxColumn Column_Result;
        private DataGridViewTextBoxColumn Column_Comment;

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Disposes the designer container, which owns the image list.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The designer-built layout: a status row of three labels, a progress bar, and a split
        /// panel holding the case tree on the left and the result grid on the right.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            TreeNode treeNode1 = new TreeNode("节点4");
            TreeNode treeNode2 = new TreeNode("节点5");
            TreeNode treeNode3 = new TreeNode("节点0", new TreeNode[] { treeNode1, treeNode2 });
            TreeNode treeNode4 = new TreeNode("节点6");
            TreeNode treeNode5 = new TreeNode("节点7");
            TreeNode treeNode6 = new TreeNode("节点1", new TreeNode[] { treeNode4, treeNode5 });
            TreeNode treeNode7 = new TreeNode("节点8");
            TreeNode treeNode8 = new TreeNode("节点9");
            TreeNode treeNode9 = new TreeNode("节点2", new TreeNode[] { treeNode7, treeNode8 });
            TreeNode treeNode10 = new TreeNode("节点10");
            TreeNode treeNode11 = new TreeNode("节点11");
            TreeNode treeNode12 = new TreeNode("节点12");
            TreeNode treeNode13 = new TreeNode("节点3", new TreeNode[] { treeNode10, treeNode11, treeNode12 });
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(XCaseViewForm));
            DataGridViewCellStyle dataGridViewCellStyle1 = new DataGridViewCellStyle();
            DataGridViewCellStyle dataGridViewCellStyle2 = new DataGridViewCellStyle();
            DataGridViewCellStyle dataGridViewCellStyle3 = new DataGridViewCellStyle();
            DataGridViewCellStyle dataGridViewCellStyle4 = new DataGridViewCellStyle();
            DataGridViewCellStyle dataGridViewCellStyle5 = new DataGridViewCellStyle();
            this.tableLayoutPanel2 = new TableLayoutPanel();
            this.Label_Statistics = new Label();
            this.Label_Time = new Label();
            this.Label_DUT = new Label();
            this.ProgressBar_1 = new ProgressBar();
            this.tableLayoutPanel1 = new TableLayoutPanel();
            this.splitContainer1 = new SplitContainer();
            this.TreeXCase = new TreeView();
            this.imageList1 = new ImageList(this.components);
            this.DataGridCase = new DataGridView();
            this.Column_CaseName = new DataGridViewTextBoxColumn();
            this.Column_Time = new DataGridViewTextBoxColumn();
            this.Column_Result = new DataGridViewTextBoxColumn();
            this.Column_Comment = new DataGridViewTextBoxColumn();
            this.tableLayoutPanel2.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.DataGridCase)).BeginInit();
            this.SuspendLayout();
            // 
            // tableLayoutPanel2
            // 
            this.tableLayoutPanel2.BackColor = Color.Honeydew;
            this.tableLayoutPanel2.CellBorderStyle = TableLayoutPanelCellBorderStyle.Single;
            this.tableLayoutPanel2.ColumnCount = 3;
            this.tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            this.tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 20F));
            this.tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 30F));
            this.tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 20F));
            this.tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 20F));
            this.tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 20F));
            this.tableLayoutPanel2.Controls.Add(this.Label_Time, 1, 0);
            this.tableLayoutPanel2.Controls.Add(this.Label_DUT, 2, 0);
            this.tableLayoutPanel2.Controls.Add(this.Label_Statistics, 0, 0);
            this.tableLayoutPanel2.Dock = DockStyle.Fill;
            this.tableLayoutPanel2.Location = new Point(0, 0);
            this.tableLayoutPanel2.Margin = new Padding(0);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            this.tableLayoutPanel2.RowCount = 1;
            this.tableLayoutPanel2.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel2.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
            this.tableLayoutPanel2.Size = new Size(999, 40);
            this.tableLayoutPanel2.TabIndex = 1;
            // 
            // Label_Statistics
            // 
            this.Label_Statistics.AutoSize = true;
            this.Label_Statistics.Dock = DockStyle.Fill;
            this.Label_Statistics.Font = new Font("宋体", 16F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(134)));
            this.Label_Statistics.Location = new Point(2, 2);
            this.Label_Statistics.Margin = new Padding(1);
            this.Label_Statistics.Name = "Label_Statistics";
            this.Label_Statistics.Size = new Size(495, 36);
            this.Label_Statistics.TabIndex = 0;
            this.Label_Statistics.Text = "正在执行用例：0/0";
            this.Label_Statistics.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // Label_Time
            // 
            this.Label_Time.AutoSize = true;
            this.Label_Time.Dock = DockStyle.Fill;
            this.Label_Time.Font = new Font("宋体", 16F, FontStyle.Bold);
            this.Label_Time.Location = new Point(500, 2);
            this.Label_Time.Margin = new Padding(1);
            this.Label_Time.Name = "Label_Time";
            this.Label_Time.Size = new Size(197, 36);
            this.Label_Time.TabIndex = 1;
            this.Label_Time.Text = "0天00时00分00秒";
            this.Label_Time.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // Label_DUT
            // 
            this.Label_DUT.AutoSize = true;
            this.Label_DUT.Dock = DockStyle.Fill;
            this.Label_DUT.Font = new Font("宋体", 15.75F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(134)));
            this.Label_DUT.Location = new Point(700, 2);
            this.Label_DUT.Margin = new Padding(1);
            this.Label_DUT.Name = "Label_DUT";
            this.Label_DUT.Size = new Size(297, 36);
            this.Label_DUT.TabIndex = 2;
            this.Label_DUT.Text = "DUT：CCO模块";
            this.Label_DUT.TextAlign = ContentAlignment.MiddleRight;
            // 
            // ProgressBar_1
            // 
            this.ProgressBar_1.Dock = DockStyle.Fill;
            this.ProgressBar_1.Location = new Point(1, 41);
            this.ProgressBar_1.Margin = new Padding(1);
            this.ProgressBar_1.Name = "ProgressBar_1";
            this.ProgressBar_1.Size = new Size(997, 28);
            this.ProgressBar_1.TabIndex = 0;
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.BackColor = SystemColors.Control;
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.ProgressBar_1, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanel2, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.splitContainer1, 0, 2);
            this.tableLayoutPanel1.Dock = DockStyle.Fill;
            this.tableLayoutPanel1.Location = new Point(0, 0);
            this.tableLayoutPanel1.Margin = new Padding(0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 3;
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 40F));
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 30F));
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
            this.tableLayoutPanel1.Size = new Size(999, 529);
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // splitContainer1
            // 
            this.splitContainer1.BackColor = Color.Yellow;
            this.splitContainer1.Dock = DockStyle.Fill;
            this.splitContainer1.Location = new Point(0, 70);
            this.splitContainer1.Margin = new Padding(0);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Panel1.Controls.Add(this.TreeXCase);
            this.splitContainer1.Panel1MinSize = 200;
            this.splitContainer1.Panel2.Controls.Add(this.DataGridCase);
            this.splitContainer1.Panel2MinSize = 600;
            this.splitContainer1.Size = new Size(999, 459);
            this.splitContainer1.SplitterDistance = 243;
            this.splitContainer1.TabIndex = 2;
            // 
            // TreeXCase
            // 
            this.TreeXCase.Dock = DockStyle.Fill;
            this.TreeXCase.Font = new Font("宋体", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            this.TreeXCase.ImageIndex = 0;
            this.TreeXCase.ImageList = this.imageList1;
            this.TreeXCase.Location = new Point(0, 0);
            this.TreeXCase.Margin = new Padding(1);
            this.TreeXCase.Name = "TreeXCase";
            treeNode1.Name = "节点4";
            treeNode1.Text = "节点4";
            treeNode2.Name = "节点5";
            treeNode2.Text = "节点5";
            treeNode3.Name = "节点0";
            treeNode3.Text = "节点0";
            treeNode4.Name = "节点6";
            treeNode4.Text = "节点6";
            treeNode5.Name = "节点7";
            treeNode5.Text = "节点7";
            treeNode6.Name = "节点1";
            treeNode6.Text = "节点1";
            treeNode7.Name = "节点8";
            treeNode7.Text = "节点8";
            treeNode8.Name = "节点9";
            treeNode8.Text = "节点9";
            treeNode9.Name = "节点2";
            treeNode9.Text = "节点2";
            treeNode10.Name = "节点10";
            treeNode10.Text = "节点10";
            treeNode11.Name = "节点11";
            treeNode11.Text = "节点11";
            treeNode12.Name = "节点12";
            treeNode12.Text = "节点12";
            treeNode13.Name = "节点3";
            treeNode13.Text = "节点3";
            this.TreeXCase.Nodes.AddRange(new TreeNode[] { treeNode3, treeNode6, treeNode9, treeNode13 });
            this.TreeXCase.SelectedImageIndex = 0;
            this.TreeXCase.Size = new Size(243, 459);
            this.TreeXCase.TabIndex = 0;
            this.TreeXCase.NodeMouseClick += new TreeNodeMouseClickEventHandler(this.TreeCase_NodeMouseClick);
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = Color.Transparent;
            this.imageList1.Images.SetKeyName(0, "未选中.jpg");
            this.imageList1.Images.SetKeyName(1, "选中.jpg");
            // 
            // DataGridCase
            // 
            this.DataGridCase.AllowUserToAddRows = false;
            this.DataGridCase.AllowUserToDeleteRows = false;
            this.DataGridCase.AllowUserToResizeRows = false;
            this.DataGridCase.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            dataGridViewCellStyle1.Alignment = DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle1.BackColor = SystemColors.Control;
            dataGridViewCellStyle1.Font = new Font("宋体", 16F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(134)));
            dataGridViewCellStyle1.ForeColor = SystemColors.WindowText;
            dataGridViewCellStyle1.SelectionBackColor = SystemColors.Highlight;
            dataGridViewCellStyle1.SelectionForeColor = SystemColors.HighlightText;
            dataGridViewCellStyle1.WrapMode = DataGridViewTriState.True;
            this.DataGridCase.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
            this.DataGridCase.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.DataGridCase.Columns.AddRange(new DataGridViewColumn[] {
                this.Column_CaseName,
                this.Column_Time,
                this.Column_Result,
                this.Column_Comment});
            dataGridViewCellStyle2.Alignment = DataGridViewContentAlignment.BottomLeft;
            dataGridViewCellStyle2.BackColor = SystemColors.Window;
            dataGridViewCellStyle2.Font = new Font("宋体", 12F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(134)));
            dataGridViewCellStyle2.ForeColor = SystemColors.ControlText;
            dataGridViewCellStyle2.SelectionBackColor = SystemColors.Highlight;
            dataGridViewCellStyle2.SelectionForeColor = SystemColors.HighlightText;
            dataGridViewCellStyle2.WrapMode = DataGridViewTriState.False;
            this.DataGridCase.DefaultCellStyle = dataGridViewCellStyle2;
            this.DataGridCase.Dock = DockStyle.Fill;
            this.DataGridCase.Location = new Point(0, 0);
            this.DataGridCase.Margin = new Padding(1);
            this.DataGridCase.MultiSelect = false;
            this.DataGridCase.Name = "DataGridCase";
            this.DataGridCase.ReadOnly = true;
            dataGridViewCellStyle3.Alignment = DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle3.BackColor = SystemColors.Control;
            dataGridViewCellStyle3.Font = new Font("宋体", 12F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(134)));
            dataGridViewCellStyle3.ForeColor = SystemColors.WindowText;
            dataGridViewCellStyle3.SelectionBackColor = SystemColors.Highlight;
            dataGridViewCellStyle3.SelectionForeColor = SystemColors.HighlightText;
            dataGridViewCellStyle3.WrapMode = DataGridViewTriState.True;
            this.DataGridCase.RowHeadersDefaultCellStyle = dataGridViewCellStyle3;
            this.DataGridCase.RowHeadersWidth = 60;
            this.DataGridCase.RowHeadersWidthSizeMode = DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            dataGridViewCellStyle4.Alignment = DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle4.Font = new Font("宋体", 14F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(134)));
            this.DataGridCase.RowsDefaultCellStyle = dataGridViewCellStyle4;
            this.DataGridCase.RowTemplate.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            this.DataGridCase.RowTemplate.DefaultCellStyle.Font = new Font("宋体", 12F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(134)));
            this.DataGridCase.RowTemplate.Height = 100;
            this.DataGridCase.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            this.DataGridCase.Size = new Size(752, 459);
            this.DataGridCase.TabIndex = 0;
            this.DataGridCase.CellFormatting += new DataGridViewCellFormattingEventHandler(this.DataGridCase_CellFormatting);
            // 
            // Column_CaseName
            // 
            dataGridViewCellStyle5.Alignment = DataGridViewContentAlignment.MiddleLeft;
            this.Column_CaseName.DefaultCellStyle = dataGridViewCellStyle5;
            this.Column_CaseName.FillWeight = 81.21828F;
            this.Column_CaseName.HeaderText = "用例名称";
            this.Column_CaseName.Name = "Column_CaseName";
            this.Column_CaseName.ReadOnly = true;
            this.Column_CaseName.SortMode = DataGridViewColumnSortMode.NotSortable;
            // 
            // Column_Time
            // 
            this.Column_Time.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
            this.Column_Time.FillWeight = 77.54591F;
            this.Column_Time.HeaderText = "执行时间";
            this.Column_Time.Name = "Column_Time";
            this.Column_Time.ReadOnly = true;
            this.Column_Time.SortMode = DataGridViewColumnSortMode.NotSortable;
            this.Column_Time.Width = 56;
            // 
            // Column_Result
            // 
            this.Column_Result.AutoSizeMode = DataGridViewAutoSizeColumnMode.ColumnHeader;
            this.Column_Result.FillWeight = 148.7658F;
            this.Column_Result.HeaderText = "执行结果";
            this.Column_Result.MinimumWidth = 20;
            this.Column_Result.Name = "Column_Result";
            this.Column_Result.ReadOnly = true;
            this.Column_Result.SortMode = DataGridViewColumnSortMode.NotSortable;
            this.Column_Result.Width = 108;
            // 
            // Column_Comment
            // 
            this.Column_Comment.FillWeight = 92.47002F;
            this.Column_Comment.HeaderText = "备注";
            this.Column_Comment.Name = "Column_Comment";
            this.Column_Comment.ReadOnly = true;
            this.Column_Comment.SortMode = DataGridViewColumnSortMode.NotSortable;
            // 
            // XCaseViewForm
            // 
            this.AutoScaleMode = AutoScaleMode.None;
            this.BackColor = Color.Lime;
            this.ClientSize = new Size(999, 529);
            this.Controls.Add(this.tableLayoutPanel1);
            this.FormBorderStyle = FormBorderStyle.None;
            this.Name = "XCaseViewForm";
            this.Text = "CaseViewForm";
            this.tableLayoutPanel2.ResumeLayout(false);
            this.tableLayoutPanel2.PerformLayout();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.DataGridCase)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
