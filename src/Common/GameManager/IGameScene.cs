/*
 * Runs a stack of game states for one scene. Push and change requests wait in m_newSceneStack and
 * are applied only during the update passes. There each new cue goes on top, and the cues beneath
 * it are suspended, resumed or terminated according to the new cue's reserved action. Pops only
 * mark cues TransOut; later passes call OnTransitionOut and OnLeave, remove the cue, and undo the
 * state and action each cue below had pushed. _Update_Internal runs the scene's OnUpdate, those
 * passes, then enters or transitions the top state and ticks the running cues whose action allows
 * it, while the counters in m_lock mark stack walks and refuse new pushes.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace Common.GameManager
{
    /////////////////////////////////////////////////////////////////////////
    public class IGameScene
	{
		/// <summary>
		/// Active states with the bottom at First and the top at Last; the top is what
		/// GetCurrentState returns.
		/// </summary>
		private LinkedList<StateCue> m_stateStack      = new LinkedList<StateCue>();
        /// <summary>
        /// Requests waiting for _Update_EnterNewState, kept in request order; PushState refuses to
        /// add here while lockNewStack is nonzero.
        /// </summary>
        private LinkedList<StateCue> m_newSceneStack   = new LinkedList<StateCue>();

        /// <summary>
        /// Scoped guard for use with using: it raises lockStack when built and lowers it in
        /// Dispose, so the count drops even if the scope ends with an exception. Being a struct
        /// does no harm, because it only holds a reference to the shared StackLock.
        /// </summary>
        private struct SLockStack : IDisposable
        {
            private StackLock m_lock;
            public SLockStack(StackLock locker)
            {
                m_lock = locker;
                m_lock.lockStack++;
            }
            public void Dispose()
            {
                m_lock.lockStack--;
            }
        };

        /// <summary>
        /// The same scoped guard for lockNewStack; while any is held, PushState(IGameState) returns
        /// false.
        /// </summary>
        private struct NSLockStack : IDisposable
        {
            private StackLock m_lock;
            public NSLockStack(StackLock locker)
            {
                m_lock = locker;
                m_lock.lockNewStack++;
            }
            public void Dispose()
            {
                m_lock.lockNewStack--;
            }
        };

        /// <summary>
        /// Counters rather than flags, so guards can nest and the lock stays held until the
        /// outermost scope disposes.
        /// </summary>
        private class StackLock
        {
            public int lockStack = 0;
            public int lockNewStack = 0;

            public bool locked()      { return lockStack != 0; }
            public bool newLocked()   { return lockNewStack != 0; }

            private void Lock()       { lockStack++; lockNewStack++; }
            private void Unlock()     { lockStack--; lockNewStack--; }
        };

        /// <summary>
        /// Shared by both guards and by _Exit_Internal; locked() is true while the update passes or
        /// the tick loop walk m_stateStack.
        /// </summary>
        StackLock m_lock = new StackLock();

        /// <summary>
        /// States pushed with isDynamicState; DeleteState drops each one as its cue leaves, and
        /// exit clears whatever remains.
        /// </summary>
        private LinkedList<IGameState> m_dynamicStateContainer = new LinkedList<IGameState>();

        /// <summary>
        /// The id is only stored here and read back by GetId; -1 is the default.
        /// </summary>
        public IGameScene(int id = -1)
        {
            m_Id = id;
        }

        /// <summary>
        /// Clears the exit flag before OnEnterScene, so WantExit reads false during and after
        /// entry.
        /// </summary>
        public void _Enter_Internal()
        {
			m_isExited = false;
            OnEnterScene();
        }

        /// <summary>
        /// Marks the scene exited, then tears down both stacks. If both are already empty it
        /// returns before OnExitScene, so that hook runs only when there were cues to release. Each
        /// non-New cue gets OnLeave, every cue gets OnRelease, and dynamic states are dropped from
        /// their container.
        /// </summary>
        public void _Exit_Internal()
		{
			m_isExited = true;
			bool isEmpty = (m_stateStack.Count == 0 && m_newSceneStack.Count == 0);
			if( isEmpty )
			    return;

            // Pushes from OnLeave or OnRelease are refused while the stacks are released.
            bool lockNew = !m_lock.locked();
            // Raised only when no stack walk holds the lock, and lowered below only if it was
            // raised here, so the counter stays balanced.
            if (lockNew)
                m_lock.lockNewStack++;

            for (int id = 0; id < m_stateStack.Count; ++id)
            {
                StateCue cue = m_stateStack.ElementAt(id);
                if (cue.GetState() != StateType.New)
                    cue.state.OnLeave(cue);
                cue.state.OnRelease();

                if (cue.isDynamicState)
                    DeleteState(cue.state);
            }

            // Queued requests get the same leave, release and delete handling as active cues.
            for (int id = 0; id < m_newSceneStack.Count; ++id)
            {
                StateCue cue = m_newSceneStack.ElementAt(id);
                if (cue.GetState() != StateType.New)
                    cue.state.OnLeave(cue);
                cue.state.OnRelease();

                if (cue.isDynamicState)
                    DeleteState(cue.state);
            }

			// Both lists are cleared only after the loops, so the indices used with ElementAt stay
			// valid while iterating.
			m_stateStack.Clear();
            m_newSceneStack.Clear();

            m_dynamicStateContainer.Clear();
            if (lockNew)
                m_lock.lockNewStack--;

            // Runs after the stacks are emptied, so GetCurrentState returns null inside
            // OnExitScene.
            OnExitScene();
        }

        // Part I: Pop out those quitting states on stack
        private bool _Update_PopExitedStates()
        {
            bool HasStateChangedFlag = false;
            StateCue removingStateCue = null;

            using (SLockStack l = new SLockStack(m_lock))
            {
                // Walks upward from the bottom and removes cues already marked Exited, such as New
                // cues that PopAll marks Exited without entering them. For example, A(Exited),
                // B(Running), C(Exited) loses only A. An empty or one-cue stack is left untouched.
                LinkedListNode<StateCue> iter = m_stateStack.First;
                // the topmost state is not popped out here
                while (iter != m_stateStack.Last)
                {
                    removingStateCue = iter.Value;
                    if (removingStateCue.GetState() == StateType.Exited)
                    {
                        if (removingStateCue.isDynamicState)
                            DeleteState(removingStateCue.state);

                        // The next node is read before Remove, because LinkedList clears a removed
                        // node's links.
                        LinkedListNode<StateCue> nextNode = iter.Next;
                        m_stateStack.Remove(iter);
                        iter = nextNode;

                        HasStateChangedFlag = true;
                    }
                    else iter = iter.Next;
                }
            }

            // True makes _Update_Finished run another round.
            return HasStateChangedFlag;
        }

        // Part II: trying to transition out the topper state (changed to Exited state when succeeded)
        private bool _Update_TransitionOutStates(float deltaTime)
        {
            bool HasStateChangedFlag = false;
			StateCue removingStateCue = null;

			// Repeats while the top cue is TransOut and reports its transition done, so several
			// finished exits in a row are removed in one call; the first unfinished or
			// non-TransOut top stops it.
			while (m_stateStack.Count > 0) 
            {
                using (SLockStack l = new SLockStack(m_lock))
                {
					removingStateCue = m_stateStack.Last.Value;
					if (removingStateCue.GetState() == StateType.TransOut) 
                    {
                        if (removingStateCue.state.OnTransitionOut(deltaTime)) 
                        {
							// recursive action flag
							bool actionRecursive = removingStateCue.IsActionRecursive();

							// The recursive flag is read before OnLeave and removal, so the
							// restore walk below uses the removed cue's setting.
							removingStateCue.state.OnLeave(removingStateCue);
                            removingStateCue.SetState(StateType.Exited);

                            if (removingStateCue.isDynamicState)
                                DeleteState(removingStateCue.state);

                            m_stateStack.RemoveLast();

                            HasStateChangedFlag = true;

							// Walks down from the new top, popping the state and action that each
							// cue pushed when the removed state was entered. Only the first cue is
							// restored unless the removed cue was recursive, and a stop-recursive
							// cue ends the walk. New cues got no push, so they are skipped.
							for (LinkedListNode<StateCue> iter = m_stateStack.Last; iter != null; iter = iter.Previous)
                            {
								StateCue curStateCue = iter.Value;
								if (curStateCue.GetState() == StateType.New)
									continue;

								// Example: A was Running when B was pushed with Suspend, so A had
								// pushed Suspend. Popping returns Suspend as oldState and GetState
								// reads Running again, so OnResume is called.
								StateType oldState = curStateCue.PopState();
								StateType newState = curStateCue.GetState();

								// The action stack is popped in step with the state stack, undoing
								// the pair pushed in _Update_EnterNewState.
								curStateCue.PopReservedAction();
								if (oldState != newState) 
                                {
									if (newState == StateType.Suspend && oldState == StateType.Running)
										curStateCue.state.OnSuspend(curStateCue);
									
									else if (newState == StateType.Running && oldState == StateType.Suspend)
										curStateCue.state.OnResume(curStateCue);
								}

								if( !actionRecursive || curStateCue.IsStopActionRecursive() )
									break;
							}
						}
						else
                        {
							// Done, wait for another async operation during current state transition out.
							break;
						}
					}
					else
                    {
						// Done, no state transition is waiting.
						break;
					}
				}
			}

			return HasStateChangedFlag;
		}

        // Part III: Push new states on stack, and transition the last state if necessary.
        private bool _Update_EnterNewState(float deltaTime)
        {
            bool HasStateChangedFlag = false;

            if( m_newSceneStack.Count > 0)
            {
                StateCue curStateCue = null;
                // Both guards are held for the whole merge, so a PushState made from OnLeave,
                // OnSuspend or OnResume here returns false instead of changing the queue being
                // walked.
                using (SLockStack l = new SLockStack(m_lock))
                {
                    using (NSLockStack nsl = new NSLockStack(m_lock))
                    {
				        // Walks the queue from First to Last, so the earliest request is added first
				        // and the last request ends up on top.
				        for(LinkedListNode<StateCue> iter = m_newSceneStack.First; iter != null; iter = iter.Next)
				        {
                            StateCue newStateCue = iter.Value;

					        if( m_stateStack.Count > 0 )
                            {
						        // Terminate removes cues from the top, calling OnLeave unless the
						        // cue is New and deleting dynamic states. Without the recursive
						        // flag only the top goes: A,B plus C(Terminate) gives A,C. With
						        // the flag, removal continues down until a stop-recursive cue,
						        // which is itself removed, or until the stack is empty.
						        if (newStateCue.GetReservedAction() == ReservedAction.Terminate) 
                                {
							        // Remove current states from stack.
							        while (m_stateStack.Count > 0)
							        {
								        curStateCue = m_stateStack.Last.Value;
								        if (curStateCue.GetState() != StateType.New)
									        curStateCue.state.OnLeave(curStateCue);
								
								        if (curStateCue.isDynamicState)
									        DeleteState(curStateCue.state);

								        m_stateStack.RemoveLast();

								        // recursive action flag
								        if( !newStateCue.IsActionRecursive() || curStateCue.IsStopActionRecursive() )
									        break;
							        }
						        } 
                                else 
                                {
                                    // Each visited non-New cue gets exactly one action push and
                                    // one state push, even when its state is unchanged, so the
                                    // single pop per cue on transition out restores it. New cues
                                    // are skipped and do not end the walk.
                                    for(LinkedListNode<StateCue> curIter = m_stateStack.Last; curIter != null; curIter = curIter.Previous)
							        {
								        curStateCue = curIter.Value;

								        StateType oldState = curStateCue.GetState();
								        if (oldState != StateType.New) 
                                        {
									        curStateCue.PushReservedAction(newStateCue._GetReservedAction_Internal());
									
                                            // Example: top A is Running and the new cue's Suspend
                                            // maps to Suspend, so A gets OnSuspend and pushes
                                            // Suspend. With TickAndRender the action maps to
                                            // Running, and A just pushes Running again.
                                            StateType newState = _ActionToState(newStateCue.GetReservedAction());
                                            if (oldState != newState) 
                                            {
                                                if (oldState == StateType.Running && newState == StateType.Suspend) 
                                                {
                                                    curStateCue.state.OnSuspend(curStateCue);
                                                    curStateCue.PushState(newState);
                                                } 
                                                else if (oldState == StateType.Suspend && newState == StateType.Running) 
                                                {
                                                    curStateCue.state.OnResume(curStateCue);
                                                    curStateCue.PushState(newState);
                                                } 
                                                else 
                                                {
                                                    // Any other change, such as from a transition state,
                                                    // pushes the current state unchanged.
                                                    curStateCue.PushState(oldState);
                                                }
                                            } 
                                            else 
                                            {
                                                curStateCue.PushState(oldState);
                                            }

								            // recursive action flag
								            if( !newStateCue.IsActionRecursive() || curStateCue.IsStopActionRecursive() )
									            break;
                                        }
							        }
						        }
					        }

					        // Each request lands on top even on an empty stack, so one push onto
					        // an empty stack becomes the current state directly.
					        m_stateStack.AddLast(newStateCue);

					        HasStateChangedFlag = true;
				        }

				        // Cleared while NSLockStack still refuses pushes, so no request can arrive
				        // between the loop and the clear.
				        m_newSceneStack.Clear();
                    }
                }
            }

            return HasStateChangedFlag;
        }

        private bool _Update_PreTickTopperOnStack(float deltaTime)
        {
            // The stack must not be empty; _Update_Internal checks the count before calling this.
            StateCue topperState = m_stateStack.Last.Value;

            // Keeps the upper 16 bits of the reserved action and sets the lower half to
            // TickAndRender, so the top state is ticked whatever action it was pushed with.
            uint tUint = (uint)topperState._GetReservedAction_Internal();
            tUint &= 0xffff0000;
            topperState.SetReservedAction((ReservedAction)(ReservedAction.TickAndRender | (ReservedAction)tUint));

            switch (topperState.GetState()) 
            {
			case StateType.New:
				// call OnEnter()
				topperState.state.OnEnter(topperState);
				// Returning false skips the tick loop, so a state entered this frame starts
				// transitioning in on the next frame.
				topperState.SetState(StateType.TransIn);

                // 更改状态，以后不是整 OnUpdate遍历一遍后再统一处理。 没必要等下一遍处理。
                return false;

		    // Once the transition finishes the state becomes Running, and the tick loop that
		    // follows calls its OnUpdate in this same frame.
		    case StateType.TransIn:
				// try call OnTransitionIn()
				if( topperState.state.OnTransitionIn(deltaTime) )
					topperState.SetState(StateType.Running);
                break;

            case StateType.TransOut:
                    // try call OnTransitionOut()
                    if (topperState.state.OnTransitionOut(deltaTime))
                    {
                        // recursive action flag
                        bool actionRecursive = topperState.IsActionRecursive();

                        // Same leave, remove and restore sequence as _Update_TransitionOutStates,
                        // reached when the top is still TransOut; OnTransitionOut is called again
                        // this frame.
                        topperState.state.OnLeave(topperState);
                        topperState.SetState(StateType.Exited);
                        if (topperState.isDynamicState)
                            DeleteState(topperState.state);

                        m_stateStack.RemoveLast();

                    for (LinkedListNode<StateCue> iter = m_stateStack.Last;
						iter != null;
                        iter = iter.Previous)
                    {
                            StateCue curState = iter.Value;
                            if (curState.GetState() == StateType.New)
                                continue;

                            StateType oldState = curState.PopState();
						    StateType newState = curState.GetState();

						    curState.PopReservedAction();
                            if (oldState != newState)
                            {
                                if (newState == StateType.Suspend && oldState == StateType.Running)
                                    curState.state.OnSuspend(curState);

                                else if (newState == StateType.Running && oldState == StateType.Suspend)
                                    curState.state.OnResume(curState);
                            }

							// recursive action flag
							if( !actionRecursive || curState.IsStopActionRecursive() )
								break;
						}
					}
					break;
            }

            // True lets the tick loop run, even after the top was removed here; if the stack
            // became empty, that loop simply finds no nodes.
            return true;
        }

        /// <summary>
        /// Applies pending pops and pushes in repeated rounds until a round changes nothing. It
        /// never calls OnUpdate or ticks, and returns whether any round changed the stack.
        /// </summary>
        public bool _Update_Finished(float deltaTime)
        {
            bool HasStateChangedFlag = false;

            for (; ; )
            {
                // Have to recalc it when u changed OnEnter(), OnExit() functions.
                bool b = _Update_PopExitedStates();

                b |= _Update_TransitionOutStates(deltaTime);

                b |= _Update_EnterNewState(deltaTime);

                if (!b)
                    break;
                else HasStateChangedFlag |= b;
            }

            return HasStateChangedFlag;
        }

        public void _Update_Internal(float deltaTime)
        {
            // The scene hook runs first, so pushes and pops it requests are applied by the passes
            // below in this same frame.
            OnUpdate(deltaTime);

            // Each pass runs once per frame here, unlike _Update_Finished, so a change made by a
            // later pass waits until the next frame.
            _Update_PopExitedStates();

            _Update_TransitionOutStates(deltaTime);

            _Update_EnterNewState(deltaTime);

            if (m_stateStack.Count == 0)
                return;

            using (SLockStack l = new SLockStack(m_lock))
            {
                // Step 1: Pre-Tick() of topper state
                // returns false when the topper state has just entered; no tick this frame.
                if (!_Update_PreTickTopperOnStack(deltaTime))
                    return;

                // Step 2: Tick() reserved states
                LinkedListNode<StateCue> iter = m_stateStack.First;
                // Walks bottom to top, so lower states tick before those above them. Only Running
                // cues whose reserved action is TickAndRender or OnlyTick are updated. A false
                // from OnUpdate marks the cue TransOut, and the transition-out code handles it
                // from then on.
                while (iter != null)
                {
                    switch (iter.Value.GetReservedAction())
                    {
                        case ReservedAction.TickAndRender:
                        case ReservedAction.OnlyTick:
                            if (iter.Value.GetState() == StateType.Running)
                            {
                            if ( iter.Value.state.OnUpdate(deltaTime) == false )
							    iter.Value.SetState(StateType.TransOut);
                        }
                            break;

						default:	//case: reserved action was -> Suspend, OnlyRender, Terminate
							break;
                    }

                    iter = iter.Next;
                }
            }
        }

        public void _Render_Internal()
        {
        }

        /// <summary>
        /// Only the low 16 bits are mapped. Suspend and OnlyRender give Suspend, while OnlyTick,
        /// TickAndRender, Terminate and any other value give Running.
        /// </summary>
        private static StateType _ActionToState(ReservedAction action)
        {
            action &= (ReservedAction)0xffff;
            StateType state = StateType.Running;
            switch (action)
            {
                case ReservedAction.Suspend:
                case ReservedAction.OnlyRender:
                    state = StateType.Suspend;
                    break;

                case ReservedAction.OnlyTick:
                case ReservedAction.TickAndRender:
                    state = StateType.Running;
                    break;

                case ReservedAction.Terminate:
                    break;
            }
            return state;
        }

        /// <summary>
        /// Converts the id with Convert.ToUInt32 and forwards to the virtual PushState(uint), which
        /// returns false unless a subclass overrides it.
        /// </summary>
        public bool PushState<T>(T SceneTypeID, object arg = null, ReservedAction InReserved = ReservedAction.Suspend) where T : IConvertible
        {
            return PushState(Convert.ToUInt32(SceneTypeID), arg, InReserved);
        }

        /// <summary>
        /// Forwards in the same way, but defaults to Terminate, so the new state replaces the top
        /// instead of suspending it.
        /// </summary>
        public bool ChangeToState<T>(T SceneTypeID, object arg = null, ReservedAction InReserved = ReservedAction.Terminate) where T : IConvertible
        {
            return PushState(Convert.ToUInt32(SceneTypeID), arg, InReserved);
        }

		protected virtual bool PushState(uint SceneTypeID, object arg = null, ReservedAction InReserved = ReservedAction.Suspend)
        {
            return false;
        }

        /// <summary>
        /// Removes only the first container entry with the same reference; a state not in the
        /// container is ignored.
        /// </summary>
        public virtual void DeleteState(IGameState state)
        {
            for (LinkedListNode<IGameState> iter = m_dynamicStateContainer.First;
                    iter != null;
                    iter = iter.Next)
            {
                if (iter.Value == state)
                {
                    m_dynamicStateContainer.Remove(iter);
                    break;
                }
            }
        }

        /// <summary>
        /// Only queues a request, which the next update pass applies. Returns false while
        /// NSLockStack is held or when the state is null.
        /// </summary>
        public bool PushState(IGameState state, object arg = null, ReservedAction inReserved = ReservedAction.Suspend, bool isDynamicState = false)
        {
            if (m_lock.newLocked())
            {
                return false;
            }

            if (state == null)
            {
                return false;
            }

            StateCue newState = new StateCue(state, arg, inReserved, isDynamicState);
            // Chains the new cue after the last queued request, or after the current top if
            // nothing is queued, so a burst of pushes forms one chain. Example: with A on top,
            // pushing B then C sets A next=B, B prev=A, B next=C and C prev=B.
            if (m_newSceneStack.Count > 0)
            {
                StateCue preCue = m_newSceneStack.Last.Value;
                if( preCue != null )
                {
                    preCue.SetNextState(state);
                    newState.SetPrevState(preCue.state);
                }
            }
            else
            {
                StateCue preCue = GetCurrentStateCue();
                if (preCue != null)
                {
                    preCue.SetNextState(state);
                    newState.SetPrevState(preCue.state);
                }
            }
            
            m_newSceneStack.AddLast(newState);

            if (isDynamicState)
                m_dynamicStateContainer.AddLast(state);

            return true;
        }

        /// <summary>
        /// Only requests a transition: the topmost cue that is neither New nor already TransOut is
        /// marked TransOut, and the update passes remove it later. A non-null caller must be the
        /// current top state. Returns false for an empty stack or when every cue is New or
        /// TransOut.
        /// </summary>
        public bool PopState(IGameState caller = null)
        {
            if (m_stateStack.Count == 0)
                return false;

            if (caller != null && m_stateStack.Last.Value.state != caller)
            {
                return false;
            }

            // Request to transition out, the order must match push order.
            for (LinkedListNode<StateCue> iter = m_stateStack.Last;
                    iter != null;
                    iter = iter.Previous)
            {
                StateCue cue = iter.Value;
                if (cue.GetState() != StateType.New && cue.GetState() != StateType.TransOut)
                {
                    // The cue below is recorded as the next state, since it becomes the top once
                    // this cue is removed.
                    cue.SetState(StateType.TransOut);
                    // set next scene
                    if(iter.Previous != null )
                        cue.SetNextState(iter.Previous.Value.state);

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Marks every cue from bottom to top. New cues, never entered, go straight to Exited, and
        /// the others become TransOut unless they already are. Each cue's next state is the cue
        /// above it. Returns false only for an empty stack.
        /// </summary>
        public bool PopAll() 
        {
            if (m_stateStack.Count == 0)
                return false;

            LinkedListNode<StateCue> iter = m_stateStack.First;

            // Request to transition out, the order must match push order.
            while (iter != null)
            {
                StateCue cue = iter.Value;
                iter = iter.Next;

                if (iter != null)
                    cue.SetNextState(iter.Value.state);

                if (cue.GetState() == StateType.New)
                    cue.SetState(StateType.Exited);
                else if (cue.GetState() != StateType.TransOut)
                {
                    cue.SetState(StateType.TransOut);
                }
            }

            return true;
        }

        public IGameState GetCurrentState()
        {
            if (m_stateStack.Count > 0)
                return m_stateStack.Last.Value.state;
            return null;
        }

        public StateCue GetCurrentStateCue()
        {
            if (m_stateStack.Count > 0)
                return m_stateStack.Last.Value;
            return null;
        }

        public virtual bool OnProcessTransition()
        {
		    return true;
		}

        public virtual void OnEnterScene()
        {
        }

        public virtual void OnExitScene()
        {
        }

        public virtual void OnBeginRender()
        {
        }

        public virtual void OnEndRender()
        {
        }

        public virtual void OnUpdate(float deltaTime)
        {

	    }

		/// <summary>
		/// Searches from the top down and returns the nearest state assignable to T, or null if
		/// there is none.
		/// </summary>
		public T GetState<T>() where T : class 
        {
			T	targetState = null;
            for (LinkedListNode<StateCue> iter = m_stateStack.Last; iter != null; iter = iter.Previous)
            {
				targetState = (iter.Value.state as T);
                if (targetState != null)
                    break;
            }
            return targetState;
        }

        /// <summary>
        /// True when GetState&lt;T&gt; found a match, which is also written to scene.
        /// </summary>
        public bool GetState<T>(out T scene) where T : class 
        {
            scene = GetState<T>();
            return (scene != null);
        }

        /// <summary>
        /// True from _Exit_Internal until the next _Enter_Internal.
        /// </summary>
        public bool WantExit()
        {
		    return m_isExited;
	    }

		public int GetId()
		{
			return m_Id;
		}

        // 退出状态时要先完成退出操作
        private bool      m_isExited   = false;
        private Int32     m_Id         = -1;
    };
}
