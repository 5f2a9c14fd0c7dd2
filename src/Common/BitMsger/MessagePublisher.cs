/*
 * Base for publishers: it keeps an ordered list of handlers, delivers a message to each in turn,
 * and holds the flags that subclasses check while queuing and ticking. ClearMsgPool and
 * DiscardMsgPool only set flags; the subclass's Tick and PostMessage act on them.
 */
using System;
using System.Collections.Generic;


namespace Common.BitMsger
{
    public abstract class MessagePublisher : MessagePublisherBase
    {
        public delegate bool HandlerType(BaseMessage msg);

        protected LinkedList<HandlerType> m_callbackTable = new LinkedList<HandlerType>();
        protected bool m_msgPoolLock = false; // 消息池锁，标志此时正在tick调用，置位表示新的消息先缓存
        protected bool m_needReset = false; // 重置消息池
        protected bool m_discard = false; // 丢弃消息池
        protected bool m_isAutoTickMsg;

        public abstract int GetMessageTypeId();

        public void ClearMsgPool()
        {
            m_needReset = true;
        }

        public void DiscardMsgPool()
        {
            m_discard = true;
        }

        public bool IsAutoTickMsg()
        {
            return m_isAutoTickMsg;
        }

        public void EnableAutoTickMsg(bool enable = true)
        {
            m_isAutoTickMsg = enable;
        }

        public abstract BaseMessage PostMessage(float delayTime);

        public void ClearAllRegisterInfo()
        {
            m_callbackTable.Clear();
        }

        public bool RegisterCallback(HandlerType callback)
        {
            for (var node = m_callbackTable.First; node != null; node = node.Next)
            {
                // Delegate equality matches the same method on the same target, so registering it
                // twice returns false and keeps one entry.
                if (node.Value.Equals(callback))
                {
                    return false;
                }
            }

            m_callbackTable.AddLast(callback);

            return true;
        }

        public bool UnregisterCallback(HandlerType callback)
        {
            for (var node = m_callbackTable.First; node != null; node = node.Next)
            {
                // Only the first match is removed; registration allows no duplicates, so there is
                // at most one.
                if (node.Value.Equals(callback))
                {
                    m_callbackTable.Remove(node);
                    return true;
                }
            }

            return false;
        }

        public bool Call(BaseMessage msg)
        {
            bool ret = true;
            // An exception from a handler ends the loop and is swallowed, so later handlers are
            // skipped and the result so far is returned; for example, true, false, then a throw
            // gives false.
            try
            {
                for (LinkedListNode<HandlerType> node = m_callbackTable.First, next; node != null; node = next)
                {
                    next = node.Next; // read first: a handler may unregister itself
                    msg.PreCall();
                    // Every handler runs even after one returns false; the result is true only if
                    // all of them returned true.
                    ret = node.Value(msg) ? ret : false;
                    msg.PostCall();
                }
            }
            catch (Exception)
            {
            }
            return ret;
        }

        public abstract void Tick(float time);

        public abstract void Flush();
    }

}
