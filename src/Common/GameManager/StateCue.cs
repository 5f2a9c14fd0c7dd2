/*
 * Holds the progress of one game state in two stacks: a stack of lifecycle stages and a stack of
 * reserved actions whose high bits carry flags. The Set methods overwrite the top entry and the
 * Push methods add one. Once the top stage reaches Entered_Recursive or any later value, changes
 * are refused. The pop methods never remove the bottom entry, so the getters always have a value
 * to read.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Common.GameManager {
  public class StateCue {
    //
    // do not use enum for flag usage
    // it may cause enum check by runtime type to fail
    //
    public const uint UserDataSize = 256;
    /// <summary>
    /// GetReservedAction and PopReservedAction clear these upper 16 bits, while
    /// _GetReservedAction_Internal keeps them. For example, a stored 0x80000003 reads back as 3,
    /// and IsActionRecursive returns true for it.
    /// </summary>
    public const uint FlagMask = 0xFFFF0000;
    public const uint RecursiveFlag = 0x80000000;
    public const uint StopRecursiveFlag = 0x40000000;
    IGameState m_state;
    LinkedList<StateType> m_stateStack = new LinkedList<StateType>();
    bool m_isDynamicState;
    bool m_stopRecursive;
    object m_stateEnterArg;
    /// <summary>
    /// Stored as uint so that flag bits can sit next to the action value.
    /// </summary>
    LinkedList<uint> m_reservedActionStack = new LinkedList<uint>();
    IGameState m_prevGameState;
    IGameState m_nextGameState;
    public StateCue(IGameState state, object arg, ReservedAction inReserved, bool isDynamicState) {
      // Each stack gets its first entry before SetState and SetReservedAction run, because both
      // read Last and need a non-empty list.
      this.m_stateStack.AddLast(StateType.New);
      this.m_reservedActionStack.AddLast((uint)ReservedAction.Enter);
      this.m_state = state;
      this.m_stateEnterArg = arg;
      this.SetState(StateType.New);
      this.m_isDynamicState = isDynamicState;
      // The StopRecursive bit is kept for the whole cue in its own field and cleared before the
      // action is stored, so it does not travel with pushed actions.
      this.m_stopRecursive = (inReserved & ReservedAction.StopRecursive) != 0;
      inReserved &= ~ReservedAction.StopRecursive;
      this.SetReservedAction(inReserved);
    }
    public IGameState state { get { return this.m_state; } }
    public bool isDynamicState { get { return this.m_isDynamicState; } }
    public object stateEnterArg { get { return this.m_stateEnterArg; } }
    public IGameState prevState { get { return this.m_prevGameState; } }
    public IGameState nextState { get { return this.m_nextGameState; } }
    public void SetPrevState(IGameState state) {
      this.m_prevGameState = state;
    }
    public void SetNextState(IGameState state) {
      this.m_nextGameState = state;
    }
    public StateType GetState() {
      return this.m_stateStack.Last.Value;
    }
    public bool SetReservedAction(ReservedAction action) {
      // This gate relies on the declared order of StateType. Every value from Entered_Recursive
      // onward locks the action stack.
      if (this.GetState() >= StateType.Entered_Recursive) {
        return false;
      }
      this.m_reservedActionStack.Last.Value = (uint)action;
      return true;
    }
    public bool PushReservedAction(ReservedAction action) {
      if (this.GetState() >= StateType.Entered_Recursive) {
        return false;
      }
      this.m_reservedActionStack.AddLast((uint)action);
      return true;
    }
    public bool SetState(StateType state) {
      // Once the stage is locked, only Exited can still be written.
      if (this.GetState() >= StateType.Entered_Recursive && state != StateType.Exited) {
        return false;
      }
      this.m_stateStack.Last.Value = state;
      return true;
    }
    public bool PushState(StateType state) {
      if (this.GetState() >= StateType.Entered_Recursive && state != StateType.Exited) {
        return false;
      }
      this.m_stateStack.AddLast(state);
      return true;
    }
    public StateType PopState() {
      StateType top = this.m_stateStack.Last.Value;
      // The bottom entry is never removed, and a stage of Entered_Recursive or later stays on top,
      // so GetState stays valid. A TransOut carries down to the entry below, so a state asked to
      // leave while covered still leaves once the state above it is gone.
      if (this.m_stateStack.Count > 1 && top < StateType.Entered_Recursive) {
        this.m_stateStack.RemoveLast();
        if (top == StateType.TransOut)
          this.m_stateStack.Last.Value = top;
      }
      return top;
    }
    public bool IsActionRecursive() {
      return 0 != (this.m_reservedActionStack.Last.Value & RecursiveFlag);
    }
    public bool IsStopActionRecursive() {
      return this.m_stopRecursive;
    }
    public ReservedAction GetReservedAction() {
      return (ReservedAction)(this.m_reservedActionStack.Last.Value & ~FlagMask);
    }
    public ReservedAction _GetReservedAction_Internal() {
      return (ReservedAction)this.m_reservedActionStack.Last.Value;
    }
    public ReservedAction PopReservedAction() {
      ReservedAction top = (ReservedAction)(this.m_reservedActionStack.Last.Value & ~FlagMask);
      // The bottom action stays, but its masked value is still returned.
      if (this.m_reservedActionStack.Count > 1) {
        this.m_reservedActionStack.RemoveLast();
      }
      return top;
    }
  }
}
