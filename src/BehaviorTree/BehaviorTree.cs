/*
 * Builds behavior trees out of Node subclasses, each optionally guarded by a Precondition that can
 * be combined with NOT, AND, OR, XOR or a delegate. Evaluate checks a node's precondition and then
 * its DoEvaluate, which on selectors, sequences and loops also decides which child runs, so on
 * those nodes Evaluate must come before Tick. Tick runs that child and returns a RunningStatus:
 * Executing means the node wants more ticks, Finish means it is done, and negative values are
 * treated as errors. Transition is pushed down to the child in progress when a parent switches
 * away from it, letting leaves run their exit step and clearing saved indices. NodeTerminal leaves
 * report themselves as the active node to every ancestor, and BTDebugger gathers a per-frame text
 * trace while enabled.
 */
using CalraBex;
using System;
using System.Collections.Generic;
using System.Text;

namespace BehaviorTree
{
    /// <summary>
    /// Static, so one trace buffer is shared by every tree; nodes append to it only while enabled
    /// is true.
    /// </summary>
    public static class BTDebugger
    {
        public static bool enabled = false;
        /// <summary>
        /// Nodes write one line here for each select, enter, execute and exit step.
        /// </summary>
        public static StringBuilder frameRecord = new StringBuilder();

        public static void BeginSample()
        {
            // Clears the buffer whether or not tracing is enabled.
            frameRecord.Length = 0;
        }

        public static String EndSample()
        {
            // When tracing is off, the buffer is left as it is and an empty string is returned.
            if (enabled)
            {
                var s = frameRecord.ToString();
                // Cleared after reading so the next sample starts empty.
                frameRecord.Length = 0;
                return s;
            }
            return String.Empty;
        }
    }

    /// <summary>
    /// 行为条件基类
    /// </summary>
    public abstract class Precondition
    {
        //////////////////////////////////////////////////////////////////////////
        /// Behavior API
        //////////////////////////////////////////////////////////////////////////

        /// <summary>
        /// 检查条件状态是否为真
        /// </summary>
        /// <param name="context">检查条件状态用的输入数据</param>
        /// <returns>条件状态检查结果</returns>
        public abstract bool Evaluate(object context);
    }

    /// <summary>
    /// Always passes; together with PreconditionFALSE it gives a constant operand for the
    /// combinators below.
    /// </summary>
    public class PreconditionTRUE : Precondition
    {
        public override bool Evaluate(object context)
        {
            return true;
        }
    }
    public class PreconditionFALSE : Precondition
    {
        public override bool Evaluate(object context)
        {
            return false;
        }
    }

    /// <summary>
    /// 取反条件
    /// </summary>
    public class PreconditionNOT : Precondition
    {
        //////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// 条件基类子类: 取反条件
        /// Evalue取反lhs条件的Evalue结果返回
        /// </summary>
        public PreconditionNOT(Precondition lhs)
        {
            m_lhs = lhs;
        }

        public override bool Evaluate(object context)
        {
            return !m_lhs.Evaluate(context);
        }

        private Precondition m_lhs;
    }

    /// <summary>
    /// And Condition
    /// </summary>
    public class PreconditionAND : Precondition
    {
        //////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// 条件基类子类: AND条件
        /// lhs 左边条件
        /// rhs 右边条件
        /// If the left side hand condition if false, the right side will
        /// be skiped all together
        /// </summary>
        public PreconditionAND(Precondition lhs, Precondition rhs)
        {
            m_lhs = lhs;
            m_rhs = rhs;
        }

        public override bool Evaluate(object context)
        {
            // C# && short-circuits, so m_rhs is not evaluated when m_lhs is false, which matters
            // if a condition has side effects.
            return m_lhs.Evaluate(context) && m_rhs.Evaluate(context);
        }

        private Precondition m_lhs;
        private Precondition m_rhs;
    }

    /// <summary>
    /// OR Condition
    /// </summary>
    public class PreconditionOR : Precondition
    {
        //////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// 条件基类子类: OR条件
        /// lhs 左边条件
        /// rhs 右边条件
        /// If the left side hand condition is true, the right side will
        /// be skiped all together
        /// </summary>
        public PreconditionOR(Precondition lhs, Precondition rhs)
        {
            m_lhs = lhs;
            m_rhs = rhs;
        }

        public override bool Evaluate(object context)
        {
            // Short-circuits: m_rhs is evaluated only when m_lhs is false.
            return m_lhs.Evaluate(context) || m_rhs.Evaluate(context);
        }

        private Precondition m_lhs;
        private Precondition m_rhs;
    }

    /// <summary>
    /// XOR Condition
    /// </summary>
    public class PreconditionXOR : Precondition
    {
        //////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// 条件基类子类: XOR条件
        /// lhs 左边条件
        /// rhs 右边条件
        /// </summary>
        public PreconditionXOR(Precondition lhs, Precondition rhs)
        {
            m_lhs = lhs;
            m_rhs = rhs;
        }

        public override bool Evaluate(object context)
        {
            // Unlike AND and OR, both sides are always evaluated; the result is true when exactly
            // one of them passes.
            return m_lhs.Evaluate(context) ^ m_rhs.Evaluate(context);
        }

        private Precondition m_lhs;
        private Precondition m_rhs;
    }

    /// <summary>
    /// 用户定义的条件
    /// </summary>
    public class TPrecondition : Precondition
    {
        //////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// 条件基类子类: 用户自定义条件
        /// func 条件，用户自定义输入
        /// </summary>
        public TPrecondition(Func<object, bool> func)
        {
            m_evaluator = func;
        }

        public override bool Evaluate(object context)
        {
            // A null delegate counts as a passing condition.
            if (m_evaluator != null)
                return m_evaluator(context);
            return true;
        }

        private Func<object, bool> m_evaluator;
    }

    /// <summary>
    /// Base tree node that owns a children list, a parent link and an optional precondition; its
    /// public Evaluate, Tick and Transition forward to protected Do* hooks that subclasses
    /// override.
    /// </summary>
    public class Node
    {
        //////////////////////////////////////////////////////////////////////////
        /// Node Geometry  
        //////////////////////////////////////////////////////////////////////////
        private string m_name = string.Empty;
        /// <summary>
        /// Stays null until the first AddChild, so code reading it has to check for null, as
        /// CheckIndex does.
        /// </summary>
        protected List<Node> m_children;
        protected Node m_parent;

        /// <summary>
        /// Set through SetActiveNode: a running leaf writes itself here on every ancestor, and the
        /// previous value moves to m_lastActiveNode.
        /// </summary>
        protected Node m_activeNode;
        protected Node m_lastActiveNode;

        public Node(Precondition pred = null, string name = null, params Node[] children)
        {
            // A null name becomes empty, so name starts out non-null.
            m_name = name ?? string.Empty;
            m_parent = parent;
            m_precondition = pred;
            if (children != null)
            {
                for (int i = 0; i < children.Length; i++)
                {
                    // AddChild also points each child's parent at this node, so children get their
                    // parent link here.
                    AddChild(children[i]);
                }
            }
        }

        public Node parent
        {
            get { return m_parent; }
            set { m_parent = value; }
        }

        public string name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        public void SetActiveNode(Node n)
        {
            // Recurses up the parent chain, so for a leaf three levels deep the leaf and each
            // ancestor all end up with the same m_activeNode; passing null clears it the same way.
            m_lastActiveNode = m_activeNode;
            m_activeNode = n;
            if (m_parent != null)
            {
                m_parent.SetActiveNode(n);
            }
        }

        public Node SetPrecondition(Precondition p)
        {
            if (m_precondition != p)
            {
                if (m_precondition != null)
                {
                    m_precondition = null;
                }
                m_precondition = p;
            }
            return this;
        }

        public Node AddChild(Node n)
        {
            if (m_children == null)
            {
                m_children = new List<Node>();
            }
            // Nothing checks for duplicates or an existing parent; a node added under two parents
            // keeps only the last one as its parent.
            m_children.Add(n);
            n.parent = this;
            // Returns this, not n, so calls can be chained to add siblings.
            return this;
        }

        //////////////////////////////////////////////////////////////////////////
        /// Behavior API
        //////////////////////////////////////////////////////////////////////////

        protected Precondition m_precondition;

        public bool Evaluate(object input)
        {
            // If the precondition fails, DoEvaluate is skipped, so any selection state a composite
            // keeps from an earlier Evaluate stays as it was.
            return (m_precondition == null || m_precondition.Evaluate(input)) && DoEvaluate(input);
        }

        public void Transition(object input)
        {
            DoTransition(input);
        }
        public RunningStatus Tick(object input, object output)
        {
            return DoTick(input, output);
        }

        protected virtual bool DoEvaluate(object input)
        {
            return true;
        }

        protected virtual void DoTransition(object input) { }
        protected virtual RunningStatus DoTick(object input, object output)
        {
            // A plain Node does nothing and finishes at once.
            return RunningStatus.Finish;
        }

        protected bool CheckIndex(int index)
        {
            // False when there are no children, which lets callers use -1 as a no-child index.
            return (m_children != null && (index >= 0 && index < m_children.Count));
        }
    }

    /// <summary>
    /// Picks the first child, in list order, whose Evaluate passes, so earlier children take
    /// priority over later ones on every evaluation.
    /// </summary>
    public class PrioritySelector : Node
    {
        public PrioritySelector(Precondition pred = null, string name = null, params Node[] children) : base(pred, name, children)
        {

        }

        /// <summary>
        /// m_curSelectedIndex is the child chosen by the latest DoEvaluate; m_lastSelectedIndex is
        /// the child currently being ticked; -1 means none.
        /// </summary>
        protected int m_curSelectedIndex = -1;
        protected int m_lastSelectedIndex = -1;

        protected override bool DoEvaluate(object input)
        {
            // Reset first so a scan that finds nothing leaves -1 and Tick has no new child to
            // switch to.
            m_curSelectedIndex = -1;
            if (m_children != null)
            {
                for (int i = 0; i < m_children.Count; i++)
                {
                    var child = m_children[i];
                    // Example: with children A, B, C where A fails and B and C pass, the scan
                    // stops at B and stores index 1; C is never evaluated.
                    if (child.Evaluate(input))
                    {
                        m_curSelectedIndex = i;
                        if (BTDebugger.enabled)
                        {
                            var c = m_children[m_curSelectedIndex];
                            BTDebugger.frameRecord.AppendFormat("PrioritySelector[{0}] select {1}\n", this.name, c.name);
                        }
                        return true;
                    }
                }
            }

            return false;
        }

        protected override void DoTransition(object input)
        {
            if (CheckIndex(m_lastSelectedIndex))
            {
                m_children[m_lastSelectedIndex].Transition(input);
            }
            // The running child is told to transition and then forgotten, so the next Tick starts
            // from the fresh selection.
            m_lastSelectedIndex = -1;
        }

        protected override RunningStatus DoTick(object input, object output)
        {
            var status = RunningStatus.Finish;

            // A switch happens only when a valid new choice differs from the child already
            // running.
            if (CheckIndex(m_curSelectedIndex)
                && m_lastSelectedIndex != m_curSelectedIndex)
            {
                if (CheckIndex(m_lastSelectedIndex))
                {
                    var lastSelectedNode = m_children[m_lastSelectedIndex];
                    // The old child gets Transition before the new one is ticked, so a leaf in
                    // progress runs its exit step first.
                    lastSelectedNode.Transition(input);
                }
                m_lastSelectedIndex = m_curSelectedIndex;
            }

            // Ticks the running child, which after the block above is the new selection, or the
            // earlier one if the latest evaluation chose nothing.
            if (CheckIndex(m_lastSelectedIndex))
            {
                var child = m_children[m_lastSelectedIndex];
                status = child.Tick(input, output);

                if (status != RunningStatus.Executing)
                {
                    // Finish or an error ends this child's run, so a later Tick selects again
                    // instead of continuing it.
                    m_lastSelectedIndex = -1;
                }
            }

            return status;
        }
    }

    /// <summary>
    /// Keeps the child chosen last time as long as it still evaluates true, and only then falls
    /// back to the priority scan.
    /// </summary>
    public class NonePrioritySelector : PrioritySelector
    {
        public NonePrioritySelector(Precondition pred = null, string name = null, params Node[] children) : base(pred, name, children)
        {

        }

        protected override bool DoEvaluate(object input)
        {
            // Example: with children A and B and B selected, B is kept even if A would now pass;
            // only when B fails does the scan from A run again.
            if (CheckIndex(m_curSelectedIndex))
            {
                var child = m_children[m_curSelectedIndex];
                if (child.Evaluate(input))
                    return true;
            }

            ///Check others using base.DoEvaluate(input)
            return base.DoEvaluate(input);
        }
    }

    /// <summary>
    /// Runs its children one after another, ticking only the current one and moving on each time it
    /// finishes.
    /// </summary>
    public class Sequence : Node
    {
        public Sequence(Precondition pred = null, string name = null, params Node[] children) : base(pred, name, children)
        {
            m_currentNodeIndex = -1;
        }

        /// <summary>
        /// Index of the child in progress; -1 means no run is under way and the next Tick starts
        /// from child 0.
        /// </summary>
        private int m_currentNodeIndex;

        protected override bool DoEvaluate(object input)
        {
            // Only the child that would run next is evaluated, which is the first one before a run
            // starts.
            var index = (m_currentNodeIndex != -1) ? (m_currentNodeIndex) : 0;
            if (CheckIndex(index))
            {
                var child = m_children[index];
                if (child.Evaluate(input))
                    return true;
            }

            return false;
        }

        protected override void DoTransition(object input)
        {
            if (CheckIndex(m_currentNodeIndex))
            {
                var child = m_children[m_currentNodeIndex];
                child.Transition(input);
            }

            // After a transition the sequence starts again from the first child.
            m_currentNodeIndex = -1;
        }

        protected override RunningStatus DoTick(object input, object output)
        {
            RunningStatus status = RunningStatus.Finish;

            if (m_currentNodeIndex == -1)
            {//new serias start executing
                m_currentNodeIndex = 0;
            }

            if (m_children != null)
            {
                var child = m_children[m_currentNodeIndex];

                status = child.Tick(input, output);

                // Example with three children: child 0 finishing moves the index to 1 and
                // Executing is reported; child 1 finishing moves it to 2; child 2 finishing makes
                // it 3, equal to the count, so it returns to -1 and Finish is returned.
                if (status == RunningStatus.Finish)
                {//Node puery,no  jmp next node
                    m_currentNodeIndex += 1;
                    if (m_currentNodeIndex == m_children.Count)
                    {//no more child node


                        m_currentNodeIndex = -1;
                    }
                    else
                    {
                        // Reporting Executing keeps the parent ticking this sequence, so the next
                        // child runs on the next Tick.
                        status = RunningStatus.Executing;
                    }
                }
            }

            // Negative statuses are errors; the sequence drops its place so the next run starts
            // from the first child.
            if (status < 0)
            {//Error Status
                m_currentNodeIndex = -1;
            }

            return status;
        }
    }

    /// <summary>
    /// Leaf node that wraps DoExecute in a DoEnter and DoExit pair, tracked by a Ready, Running,
    /// Finish state.
    /// </summary>
    public class NodeTerminal : Node
    {
        public NodeTerminal(Precondition pred = null, string name = null, params Node[] children) : base(pred, name, children) { }

        /// <summary>
        /// True between DoEnter and DoExit, so DoExit only runs for a node that was entered.
        /// </summary>
        private bool m_needExit = false;
        private TerminalNodeStatus m_status = TerminalNodeStatus.Ready;

        protected override void DoTransition(object input)
        {
            if (m_needExit)
            {
                if (BTDebugger.enabled)
                {
                    BTDebugger.frameRecord.AppendFormat("Node [{0}] DoExit {1}\n",
                        this.name, RunningStatus.ERROR_Transition);
                }
                // Being switched away from mid-run still calls DoExit, with ERROR_Transition as
                // the reason.
                DoExit(input, RunningStatus.ERROR_Transition);
            }
            SetActiveNode(null);
            m_status = TerminalNodeStatus.Ready;
            m_needExit = false;
        }

        protected override RunningStatus DoTick(object input, object output)
        {
            var status = RunningStatus.Finish;
            // The three ifs fall through, so one Tick can enter, execute and, if DoExecute returns
            // Finish at once, exit as well.
            if (m_status == TerminalNodeStatus.Ready)
            {
                if (BTDebugger.enabled)
                {
                    BTDebugger.frameRecord.AppendFormat("Node [{0}] DoEnter\n",
                        this.name);
                }
                DoEnter(input);
                m_needExit = true;
                m_status = TerminalNodeStatus.Running;
                SetActiveNode(this);
            }

            if (m_status == TerminalNodeStatus.Running)
            {
                if (BTDebugger.enabled)
                {
                    BTDebugger.frameRecord.AppendFormat("Node [{0}] DoExecute\n",
                        this.name);
                }
                status = DoExecute(input, output);
                SetActiveNode(this);

                // Finish or any negative status moves the node to the exit step; other statuses
                // keep it Running for the next Tick.
                if (status == RunningStatus.Finish || status < 0)
                    m_status = TerminalNodeStatus.Finish;

            }

            if (m_status == TerminalNodeStatus.Finish)
            {
                if (m_needExit)
                {
                    if (BTDebugger.enabled)
                    {
                        BTDebugger.frameRecord.AppendFormat("Node [{0}] DoExit {1}\n",
                            this.name, status);
                    }
                    // DoExit receives the same status that Tick then returns, Finish or the error
                    // code.
                    DoExit(input, status);
                }

                // Back to Ready, so the next Tick calls DoEnter again.
                m_status = TerminalNodeStatus.Ready;
                m_needExit = false;
                SetActiveNode(null);
                return status;
            }

            return status;
        }

        protected virtual void DoEnter(object input)
        {

        }

        /// <summary>
        /// The default finishes on the first call, so a plain NodeTerminal enters, executes and
        /// exits in one Tick.
        /// </summary>
        protected virtual RunningStatus DoExecute(object input, object output)
        {
            return RunningStatus.Finish;
        }

        protected virtual void DoExit(object input, RunningStatus exitId) { }
    }

    /// <summary>
    /// Ticks all its children in the same Tick and finishes either when one of them stops (Or, the
    /// default) or when all of them have (And).
    /// </summary>
    public class NodeParallel : Node
    {
        public NodeParallel(Precondition pred = null, string name = null, params Node[] children) : base(pred, name, children) { }

        /// <summary>
        /// One entry per child; a child whose entry is not Executing is not ticked again until the
        /// entries are reset.
        /// </summary>
        private List<RunningStatus> m_childNodeStatus;
        private void ResizeStatus(int count)
        {
            // Grows the list with Executing entries or trims it to the child count; the callers
            // here only pass a positive count.
            if (count > 0)
            {
                if (m_childNodeStatus == null)
                {
                    m_childNodeStatus = new List<RunningStatus>();
                }
                if (count < m_childNodeStatus.Count)
                {
                    m_childNodeStatus.RemoveRange(count, m_childNodeStatus.Count - count);
                }
                else if (count > m_childNodeStatus.Count)
                {
                    for (int i = m_childNodeStatus.Count; i < count; i++)
                    {
                        m_childNodeStatus.Add(RunningStatus.Executing);
                    }
                }
            }
            else
            {
                m_children = null;
            }
        }

        private ParallelFinishCondition m_finishCondition = ParallelFinishCondition.Or;

        /// <summary>
        /// Passes only when every child passes; with no children it passes.
        /// </summary>
        protected override bool DoEvaluate(object input)
        {
            if (m_children != null)
            {
                for (int i = 0; i < m_children.Count; i++)
                {
                    var child = m_children[i];
                    if (!child.Evaluate(input))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        protected override void DoTransition(object input)
        {
            // Every entry is reset to Executing and each child gets Transition, whether it was
            // running or already done.
            if (m_children != null && m_children.Count > 0)
            {
                ResizeStatus(m_children.Count);
                for (int i = 0; i < m_childNodeStatus.Count; i++)
                {
                    m_childNodeStatus[i] = RunningStatus.Executing;
                    m_children[i].Transition(input);
                }
            }
        }

        protected override RunningStatus DoTick(object input, object output)
        {
            int finishedCounter = 0;
            if (m_children != null && m_children.Count > 0)
            {
                ResizeStatus(m_children.Count);
                for (int i = 0; i < m_children.Count; i++)
                {
                    var child = m_children[i];
                    // In Or mode the first child whose status leaves Executing ends the node with
                    // Finish, even when that status is an error; children later in the list are
                    // not ticked in that call.
                    if (m_finishCondition == ParallelFinishCondition.Or)
                    {
                        if (m_childNodeStatus[i] == RunningStatus.Executing)
                        {
                            m_childNodeStatus[i] = child.Tick(input, output);
                        }

                        if (m_childNodeStatus[i] != RunningStatus.Executing)
                        {
                            for (int j = 0; j < m_childNodeStatus.Count; j++)
                            {
                                // Resetting every entry lets all children run again from the next
                                // Tick.
                                m_childNodeStatus[j] = RunningStatus.Executing;
                            }
                            return RunningStatus.Finish;
                        }
                    }
                    else if (m_finishCondition == ParallelFinishCondition.And)
                    {
                        // In And mode a finished child is skipped on later Ticks but still
                        // counted. Example with three children: on the first Tick A finishes while
                        // B and C keep executing, count 1, so Executing; on the second B and C
                        // finish, count 3, so Finish and all entries reset.
                        if (m_childNodeStatus[i] == RunningStatus.Executing)
                        {
                            m_childNodeStatus[i] = child.Tick(input, output);
                        }

                        if (m_childNodeStatus[i] != RunningStatus.Executing)
                        {
                            finishedCounter++;
                        }
                    }
                }

                // finishedCounter only grows in And mode, so in Or mode this point is reached only
                // when no child stopped, and Executing is returned.
                if (finishedCounter == m_children.Count)
                {//All finished
                    for (int i = 0; i < m_children.Count; i++)
                    {
                        m_childNodeStatus[i] = RunningStatus.Executing;
                    }

                    return RunningStatus.Finish;
                }

                return RunningStatus.Executing;
            }

            // With no children the node finishes at once.
            return RunningStatus.Finish;
        }

        /// <summary>
        /// Protected, so only a subclass can switch to And.
        /// </summary>
        protected NodeParallel SetFinishCondition(ParallelFinishCondition cond)
        {
            m_finishCondition = cond;
            return this;
        }
    }

    /// <summary>
    /// Repeats its first child a set number of times, or without end when given InfiniteLoop; any
    /// other children are never used.
    /// </summary>
    public class NodeLoop : Node
    {
        public NodeLoop(Precondition pred = null, string name = null, int loopCount = InfiniteLoop, params Node[] children)
            : base(pred, name, children)
        {
            m_loopCount = loopCount;
            m_curCount = 0;
        }

        public const int InfiniteLoop = -1; //无限循环

        /// <summary>
        /// m_curCount counts finished runs of the child in the current loop and is reset when the
        /// loop ends, fails or transitions.
        /// </summary>
        private int m_loopCount = 0; //循环次数
        private int m_curCount = 0; //当前执行次数

        protected override bool DoEvaluate(object input)
        {
            bool infinite = m_loopCount == InfiniteLoop;
            // Once the count is reached the loop refuses to be selected, even if its child would
            // pass.
            bool canExec = infinite || m_curCount < m_loopCount;
            if (!canExec)
                return false;

            if (CheckIndex(0))
            {
                var child = m_children[0];
                if (child.Evaluate(input))
                    return true;
            }

            return false;
        }

        protected override void DoTransition(object input)
        {
            if (CheckIndex(0))
            {
                var child = m_children[0];
                child.Transition(input);
            }
            m_curCount = 0;
        }

        protected override RunningStatus DoTick(object input, object output)
        {
            var status = RunningStatus.Finish;

            if (CheckIndex(0))
            {
                var child = m_children[0];
                status = child.Tick(input, output);

                // Example with loopCount 3: the child's first two Finish results raise m_curCount
                // to 1 and 2 and are turned into Executing; the third makes it 3, Finish is
                // returned and the count goes back to 0.
                if (status == RunningStatus.Finish)
                {
                    if (m_loopCount != InfiniteLoop)
                    {//return down side we are goes back
                        m_curCount++;
                        if (m_curCount != m_loopCount)
                        {//below the max repeat count, run again
                            status = RunningStatus.Executing;
                        }
                    }
                    else
                    {
                        // With InfiniteLoop a finished child is always restarted, so a finishing
                        // child never makes the loop report Finish.
                        status = RunningStatus.Executing;
                    }
                }
            }

            if (status != RunningStatus.Executing)
            {//Loop finished or status error
                // Executing from the child keeps the count; any other returned status ends this
                // round of the loop.
                m_curCount = 0;
            }

            return status;
        }
    }
}
