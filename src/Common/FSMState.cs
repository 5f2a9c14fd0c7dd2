namespace Common
{
    /// <summary>
    /// One state of an FSM&lt;ID&gt;. Subclasses override the On* hooks; a state reaches its FSM,
    /// for example its GetEnterParam, through m_parent.
    /// </summary>
    public class FSMState<ID> where ID : struct
    {
        protected ID m_id;
        protected FSM<ID> m_parent;

        public FSMState(ID id)
        {
            m_id = id;
        }

        public ID GetId()
        {
            return m_id;
        }

        public void BindParent(FSM<ID> parent)
        {
            m_parent = parent;
        }

        public bool Init(object param)
        {
            return OnInit(param);
        }

        public void Destroy()
        {
            OnDestroy();
        }

        /// <summary>
        /// False keeps the state from being updated in the frame it is entered.
        /// </summary>
        public bool Enter()
        {
            return OnEnter();
        }

        public void Exit()
        {
            OnExit();
        }

        public virtual bool Update(float dt)
        {
            return OnUpdate(dt);
        }

        /// <summary>
        /// The id of the state to go to next; the state's own id means stay.
        /// </summary>
        public ID CheckTrans(float dt)
        {
            return OnCheckTrans(dt);
        }

        protected virtual bool OnInit(object param)
        {
            return true;
        }

        protected virtual void OnDestroy() { }

        protected virtual bool OnEnter()
        {
            return true;
        }

        protected virtual void OnExit() { }

        protected virtual bool OnUpdate(float dt)
        {
            return true;
        }

        protected virtual ID OnCheckTrans(float dt)
        {
            return m_id;
        }
    }
}
