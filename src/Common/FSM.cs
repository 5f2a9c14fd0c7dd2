/*
 * Gives a finite state machine over struct IDs that is itself a state, so machines can nest. It
 * keeps its child states sorted by ID so that lookups can use a binary search. The caller drives
 * it by calling Update each frame. TransTo only queues a goal state; the next Update exits the
 * current state, enters the goal and then asks the new state, through CheckTrans, whether to move
 * on. One static comparer and hash delegate order and match IDs for every machine that shares the
 * same ID type.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
//--------------------------------------------------------------------------------------------------
namespace Common
{
    //////////////////////////////////////////////////////////////////////////
    //----------------------- FSM class -----------------------
    public class FSM<ID> : FSMState<ID> where ID : struct
    {
        /// <summary>
        /// Returns negative, zero or positive like Comparer.Compare; zero means the two IDs name
        /// the same state.
        /// </summary>
        public delegate int IDComparerImp(ID left, ID right);

        public delegate int IDGetHashCode(ID id);

        /// <summary>
        /// Used when the constructor gets a capacity of zero or less.
        /// </summary>
        private const int DefaultCapacity = 4;
        //////////////////////////////////////////////////////////////////////////
        //--------------- static member ---------------

        //为了在HashMap中可以省略GC，添加静态方法，用于免ID新建实例。
        public class IDComparerObj : IEqualityComparer<ID>
        {
            private static IDComparerObj _instance;

            public static IDComparerObj sharedInstance
            {
                get
                {
                    if (_instance == null)
                    {
                        _instance = new IDComparerObj();
                    }
                    return _instance;
                }
            }

            /// <summary>
            /// Equality is built on the same IDComparer that orders the state list, so dictionaries
            /// and the sorted list agree on which IDs are the same.
            /// </summary>
            public bool Equals(ID x, ID y)
            {
                return IDComparer(x, y) == 0;
            }

            /// <summary>
            /// If IDComparer is replaced, IDHashCode must give equal hashes for IDs that compare as
            /// 0, or hash lookups through this comparer miss entries.
            /// </summary>
            public int GetHashCode(ID obj)
            {
                return IDHashCode(obj);
            }
        }

        // ID 比较方法，提供外部自定义
        public static IDComparerImp IDComparer = (ID l, ID r) => { return Comparer<ID>.Default.Compare(l, r); };

        // ID GetHashCode 哈希方法，提供内部ID哈希计算，外部自定义时需保证
        public static IDGetHashCode IDHashCode = (ID id) => { return id.GetHashCode(); };

        public static int CompareID(ID left, ID right)
        {
            return IDComparer(left, right);
        }
        //--------------- member ---------------
        protected FSMState<ID> m_lastState;
        protected FSMState<ID> m_currentState;
        protected FSMState<ID> m_defaultState;
        /// <summary>
        /// Holds a state queued by TransTo; the next Update applies it and then clears it to null.
        /// </summary>
        protected FSMState<ID> m_goalState;

        protected bool m_updating;

        /// <summary>
        /// The argument given to TransTo. GetEnterParam exposes it while the goal state's Enter
        /// runs, and Update clears it right after Enter.
        /// </summary>
        protected object m_goalStateParam;

        protected List<FSMState<ID>> m_states;
        /// <summary>
        /// Starts false. EnsureSorted sets it, and AddState keeps the order by inserting at the
        /// LowerBound position.
        /// </summary>
        protected bool m_statesSorted;

        protected object m_userData;

        /// <summary>
        /// A capacity of zero or less becomes DefaultCapacity, 4.
        /// </summary>
        public FSM(ID _id, int capacity = 0) : base(_id)
        {
            if (capacity <= 0)
            {
                capacity = DefaultCapacity;
            }
            m_states = new List<FSMState<ID>>(capacity);
        }

        public void Dispose()
        {
            _Destroy();
        }

        private void SetDefaultState(FSMState<ID> _state)
        {
            m_defaultState = _state;
        }

        public FSMState<ID> GetDefaultState()
        {
            return m_defaultState;
        }

        public FSMState<ID> GetCurrentState()
        {
            return m_currentState;
        }

        public FSMState<ID> GetGoalState()
        {
            return m_goalState;
        }

        public FSMState<ID> GetLastState()
        {
            return m_lastState;
        }

        public object GetUserData()
        {
            return m_userData;
        }

        public void SetUserData(object obj)
        {
            m_userData = obj;
        }

        public bool IsUpdating()
        {
            return m_updating;
        }

        //////////////////////////////////////////////////////////////////////////

        // 确保按ID顺序排序，按需排序
        private void EnsureSorted(bool force = false)
        {
            if (!m_statesSorted || force)
            {
                // Sorts in place with the shared IDComparer, which LowerBound and the ID checks
                // after it depend on.
                m_states.Sort((FSMState<ID> l, FSMState<ID> r) =>
                {
                    return IDComparer(l.GetId(), r.GetId());
                });

                m_statesSorted = true;
            }
        }

        // 根据ID查询在数组中的index，二分搜索,ids必须已经按ID顺序排序
        private int LowerBound(ID key)
        {
            int first = 0;           //区间左边界
            int middle;
            int half;
            int len = m_states.Count;     //区间长度

            while (len > 0)
            {
                // Halving by shift: for len 5, half is 2 and middle is first + 2.
                half = len >> 1;     //取长度的中间值
                middle = first + half;
                if (IDComparer(m_states[middle].GetId(), key) < 0)
                {
                    first = middle + 1; //更新区间左边界
                    len = len - half - 1;   //更新区间长度
                }
                else
                {
                    len = half;         //更新区间长度
                }
            }
            // Returns the index of the first ID not less than key, or Count if every ID is
            // smaller. For IDs [1,3,5] and key 4: middle 1 (3 < 4) gives first 2 and len 1, then
            // middle 2 (5 ≥ 4) gives len 0, so the result is 2.
            return first;
        }

        #region State
        public bool AddState(FSMState<ID> state)
        {
            // Rejects a duplicate ID and returns false, without binding the rejected state.
            int idx = LowerBound(state.GetId());
            if (idx != m_states.Count && IDComparer(m_states[idx].GetId(), state.GetId()) == 0)
            {
                return false;
            }

            m_states.Insert(idx, state);
            state.BindParent(this);
            return true;
        }

        /// <summary>
        /// Skips null entries and appends the rest with no ID check, then re-sorts the whole list
        /// once. Returns true for any non-empty list, even when every entry was null; returns false
        /// only for a null or empty list.
        /// </summary>
        public bool AddStates(IList<FSMState<ID>> states)
        {
            if (null != states)
            {
                int count = states.Count;
                if (count > 0)
                {
                    int validCount = 0;
                    for (int i = 0; i < count; ++i)
                    {
                        if (null != states[i])
                        {
                            m_states.Add(states[i]);
                            states[i].BindParent(this);
                            ++validCount;
                        }
                    }
                    if (validCount > 0)
                    {
                        EnsureSorted(true);
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns false and leaves the default unchanged when no state has the ID.
        /// </summary>
        public bool SetDefaultStateId(ID _id)
        {
            int idx = LowerBound(_id);
            if (idx != m_states.Count && IDComparer(m_states[idx].GetId(), _id) == 0)
            {
                m_defaultState = m_states[idx];
                return true;
            }
            return false;
        }

        public object GetEnterParam()
        {
            return m_goalStateParam;
        }

        /// <summary>
        /// Keeps the last and default states. The next Update, with no goal and no current state,
        /// re-enters the default state.
        /// </summary>
        public void Reset()
        {
            m_currentState = null;
            m_goalState = null;
            m_goalStateParam = null;
        }

        //返回：状态机执行错误返回false，正常返回true
        //需要调用者每帧调用Update
        public override bool Update(float _dt)
        {
            try
            {
                // Set for the whole call so that IsUpdating reports true while child states run;
                // the finally block clears it on every exit path.
                m_updating = true;

                //正常情况返回true
                if (!OnUpdate(_dt))
                {
                    return false;
                }

                //找不到状态列表返回false
                if (null == m_states || m_states.Count == 0)
                {
                    return false;
                }

                // A pending goal takes priority: exit the old state, record it as last, then enter
                // the new one.
                if (null != m_goalState)
                {
                    if (null != m_currentState)
                    {
                        m_currentState.Exit();
                    }

                    m_lastState = m_currentState;
                    m_currentState = m_goalState;
                    m_goalState = null;

                    bool entered = m_currentState.Enter();
                    // Cleared after Enter, so the TransTo argument is readable only during Enter.
                    m_goalStateParam = null;
                    //entered为true正确，update返回什么都不影响
                    if (entered)
                    {
                        m_currentState.Update(_dt);
                    }
                }
                else if (null != m_currentState)
                {
                    m_currentState.Update(_dt);
                }
                else
                {
                    // First Update after construction or Reset: falls back to the default state,
                    // which OnInit sets to the lowest ID if none was chosen.
                    m_currentState = m_defaultState;

                    bool entered = m_currentState.Enter();
                    m_goalStateParam = null;
                    //entered为true正确，update返回什么都不影响
                    if (entered)
                    {
                        m_currentState.Update(_dt);
                    }
                }

                //判断是否需要转向下一状态。
                ID transId = m_currentState.CheckTrans(_dt);
                if (CompareID(transId, m_currentState.GetId()) != 0)
                {
                    TransTo(transId, m_goalStateParam);
                }
                return true;
            }
            finally
            {
                m_updating = false;
            }
        }

        /// <summary>
        /// If a goal is already pending, Update(0f) applies it first, so queued requests each get
        /// their Exit and Enter instead of overwriting one another. Returns false for an unknown
        /// ID.
        /// </summary>
        public bool TransTo(ID goalId, object arg = null)
        {
            if (null != m_goalState)
            {
                Update(0f);
            }

            int idx = LowerBound(goalId);
            if (idx != m_states.Count && IDComparer(m_states[idx].GetId(), goalId) == 0)
            {
                m_goalState = m_states[idx];
                m_goalStateParam = arg;
                return true;
            }
            return false;
        }

        public void FinishTransition()
        {
            // Loops because a state entered during the flush can request another transition
            // through CheckTrans. Stops when Update fails, since the goal is then never applied.
            while (null != m_goalState)
            {
                if (!Update(0f))
                    break;
            }
        }

        /// <summary>
        /// Sorts once, then binds and initialises each state in ID order. It stops at the first
        /// state whose Init fails.
        /// </summary>
        protected override bool OnInit(object param)
        {
            EnsureSorted();
            for (int i = 0, count = m_states.Count; i < count; i++)
            {
                FSMState<ID> state = m_states[i];
                state.BindParent(this);
                if (!state.Init(param))
                {
                    return false;
                }
            }

            // With no explicit default, the state with the lowest ID becomes the default.
            if (m_defaultState == null && m_states.Count > 0)
            {
                m_defaultState = m_states[0];
            }
            return true;
        }

        protected override void OnDestroy()
        {
            // Destroys each child and then sets m_states to null, so a later _Destroy finds
            // nothing left to destroy.
            if (m_states != null)
            {
                for (int i = 0, count = m_states.Count; i < count; i++)
                {
                    FSMState<ID> state = m_states[i];
                    state.Destroy();
                }
                m_states = null;
            }
        }

        #endregion 

        protected void _Destroy()
        {
            // m_states is already null after OnDestroy or a second Dispose.
            if (m_states != null && m_states.Count > 0)
            {
                for (int i = 0; i < m_states.Count; ++i)
                {
                    FSMState<ID> state = m_states[i];
                    state.Destroy();
                }
                m_states.Clear();
            }

            // Drops every state reference so that GetCurrentState and the other getters return
            // null after Dispose.
            m_userData = null;
            m_states = null;

            m_lastState = null;
            m_currentState = null;
            m_defaultState = null;
            m_goalState = null;
            m_goalStateParam = null;
        }
    }
    //----------------------- FSM class -----------------------
}
//--------------------------------------------------------------------------------------------------
//----------------------- FSM class -----------------------
