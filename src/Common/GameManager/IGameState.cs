namespace Common.GameManager
{
    /////////////////////////////////////////////////////////////////////////
    public class IGameState
	{
		//=== BEGIN OF LIFE CYCLE ====//========================//
		//初始化数据
		//===========================>
		//初始化视图
		//===========================>
		//管理视图
		//---------------------------
		//||数据更改
		//\/数据更改
		//`````````````````````````->	:Suspend	<--|
		//Enter ==>	|											||||	Data Change Awake
		//`````````````````````````->	:Resume		---|
		//===========================>
		//清理视图
		//===========================>
		//清理数据
		//===================== END OF LIFE CYCLE ====//==========//


		//=== STATE INTERFACE ======================================//
        public virtual void    OnLoad()           { }
        /// <summary>
        /// Called on scene exit for every state on either stack, including states that were never
        /// entered.
        /// </summary>
        public virtual void    OnRelease()        { }
        /// <summary>
        /// Called once, when the state first reaches the top of the stack.
        /// </summary>
        public virtual void    OnEnter(StateCue cue)      { }
        public virtual void    OnSuspend(StateCue cue)    { }
        public virtual void    OnResume(StateCue cue)     { }
		/// <summary>
		/// Only called for states that got past New.
		/// </summary>
		public virtual void    OnLeave(StateCue cue)      { }
        //=== STATE LIFE END =======================================//

		//=== UPDATE INTERFACE =====================================//
		// returns FALSE to request the state to transition out.
        public virtual bool    OnUpdate(float deltaTime) { return true; }
        public virtual bool    OnRender() { return true; }
		// returns TRUE when the transition has finished.
		public virtual bool    OnTransitionIn(float dt) { return true; }
		/// <summary>
		/// Returning false keeps the state on the stack, and the call is retried next frame with
		/// that frame's delta.
		/// </summary>
		public virtual bool    OnTransitionOut(float dt) { return true; }
		//=== UPDATE INTERFACE END =================================//
    }
}
