/*
 * Queues messages of one type with a delay, delivers them to the registered handlers, and recycles
 * the message objects through a bounded pool. PostMessage takes a message from the pool, queues it
 * and returns it for the caller to fill. Tick counts each delay down, then delivers and frees the
 * due ones. While a loop walks the main queue, m_msgPoolLock sends new posts to a side list so the
 * queue is not changed under it, and Tick later delivers or moves those. Reset and discard
 * requests set flags that empty both queues back into the pool.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Common.BitMsger
{
    public class MessageDaemon : MessagePublisher
    {
        private Type m_msgType;
        private int m_poolSize;
        /// <summary>
        /// Free messages: AllocMsg takes from the tail and FreeMsg adds at the head. With A,B free,
        /// B is taken and returned in front of A, so the next allocation gets A.
        /// </summary>
        LinkedList<MessageProxy> m_pool = new LinkedList<MessageProxy>();
        LinkedList<MessageProxy> m_msgInfoPool = new LinkedList<MessageProxy>();
        /// <summary>
        /// Messages posted while the lock is set; Tick drains this after the main queue.
        /// </summary>
        LinkedList<MessageProxy> m_cachedMsgInfoPool = new LinkedList<MessageProxy>();

        public MessageDaemon(int poolSize, Type msgType, Func<BaseMessage> ctor = null)
        {
            m_poolSize = poolSize;
            m_msgType = msgType;

            if (ctor == null)
            {
                for (int i = 0; i < poolSize; i++)
                {
                    // Needs a public parameterless constructor; as yields null if msgType is not a
                    // BaseMessage.
                    m_pool.AddLast(new MessageProxy(Activator.CreateInstance(msgType) as BaseMessage));
                }
            }
            else
            {
                for (int i = 0; i < poolSize; i++)
                {
                    m_pool.AddLast(new MessageProxy(ctor()));
                }
            }
        }

        public override int GetMessageTypeId()
        {
            // MessageService keys publishers by this value, so AddPublisher refuses a second
            // daemon for the same message type.
            return m_msgType.GetHashCode();
        }


        protected MessageProxy AllocMsg()
        {
            if (m_pool.Count > 0)
            {
                MessageProxy msgInfo = m_pool.Last.Value;
                msgInfo.Reset();
                m_pool.RemoveLast();

                return msgInfo;
            }

            // When the pool is empty, a new message is made with Activator; the ctor delegate is
            // not kept, so it plays no part here.
            return new MessageProxy(Activator.CreateInstance(m_msgType) as BaseMessage);
        }

        protected void FreeMsg(MessageProxy msgInfo)
        {
            if (msgInfo != null)
            {
                // A returned message beyond poolSize is not pooled and not disposed.
                if (m_poolSize > m_pool.Count)
                {
                    msgInfo.msg.Dispose();
                    m_pool.AddFirst(msgInfo);
                }
            }
        }

        public override void Flush()
        {
            try
            {
                m_msgPoolLock = true;

                // Delivers every queued message at once, whatever its remaining delay; the cached
                // side list is left as it is.
                for (var node = m_msgInfoPool.First; node != null; node = node.Next)
                {
                    Call(node.Value.msg);
                }

                m_msgInfoPool.Clear();
            }
            finally
            {
                m_msgPoolLock = false;
            }
        }

        public void Erase(Func<BaseMessage,bool> func)
        {
            try
            {
                m_msgPoolLock = true;
                LinkedList<MessageProxy> added = null;
                for (var node = m_msgInfoPool.First; node != null; node = node.Next)
                {
                    // func returning false sends the message back to the pool; true keeps it, in
                    // its original order, in a new queue.
                    if (!func(node.Value.msg))
                    {
                        FreeMsg(node.Value);
                        continue;
                    }

                    if (added == null)
                    {
                        added = new LinkedList<MessageProxy>();
                    }
                    added.AddLast(node.Value);
                }

                if(added != null)
                {
                    m_msgInfoPool = added;
                }
                else
                {
                    m_msgInfoPool.Clear();
                }

            }
            finally
            {
                m_msgPoolLock = false;
            }
        }

        public override BaseMessage PostMessage(float delayTime = 0)
        {
            if (m_needReset)
            {
                // A pending ClearMsgPool request is carried out before the new message is
                // allocated, so the new message is not thrown away with the old ones.
                var node = m_msgInfoPool.First;
                while (node != null)
                {
                    FreeMsg(node.Value);
                    node = node.Next;
                }

                node = m_cachedMsgInfoPool.First;
                while (node != null)
                {
                    FreeMsg(node.Value);
                    node = node.Next;
                }

                m_msgInfoPool.Clear();
                m_cachedMsgInfoPool.Clear();

                m_needReset = false;
            }

            var msgInfo = AllocMsg();
            if (msgInfo != null)
            {
                // While Tick, Flush or Erase walks the main queue (for example, a handler posting
                // from inside Call), the post goes to the side list instead.
                if (!m_msgPoolLock)
                {
                    m_msgInfoPool.AddLast(msgInfo);
                }
                else
                {
                    m_cachedMsgInfoPool.AddLast(msgInfo);
                }

                msgInfo.delay = delayTime;

                // Returned for the caller to fill; even with delay 0 it is delivered at a later
                // Tick or Flush, not here.
                return msgInfo.msg;
            }

            return null;
        }

        public override void Tick(float elapsedTime)
        {
            // Cleared first, so only a DiscardMsgPool call made by a handler during this Tick has
            // any effect.
            m_discard = false;

            try
            {
                m_msgPoolLock = true;
                var node = m_msgInfoPool.First;
                LinkedListNode<MessageProxy> nextNode = null;
                while (node != null)
                {
                    nextNode = node.Next;
                    MessageProxy info = node.Value;
                    // For example, a delay of 0.5 with ticks of 0.2 becomes 0.3, then 0.1, then
                    // -0.1, and the message goes out on the third Tick.
                    info.delay -= elapsedTime;
                    if (info.delay <= 0)
                    {
                        Call(info.msg);
                        if (m_discard)
                        {
                            m_needReset = true;
                            break; // 跳出当前循环，清尽缓存
                        }

                        FreeMsg(node.Value);
                        m_msgInfoPool.Remove(node);
                    }
                    node = nextNode;
                }
            }
            finally
            {
                m_msgPoolLock = false;
            }

            // Cached posts are handled after the lock is released: a due message is delivered now;
            // otherwise it moves, payload and all, to the main queue with its remaining delay.
            if (m_cachedMsgInfoPool.Count > 0)
            {
                // A message that a handler posted with delay 0 during this Tick is delivered here,
                // in the same Tick; posts made by these handlers go straight into the main queue
                // because the lock is off.
                if (!m_needReset)
                {
                    var node = m_cachedMsgInfoPool.First;
                    LinkedListNode<MessageProxy> nextNode = null;
                    while (node != null)
                    {
                        nextNode = node.Next;
                        MessageProxy info = node.Value;
                        info.delay -= elapsedTime;
                        if (info.delay <= 0)
                        {
                            Call(info.msg);
                            if (m_discard)
                            {
                                m_needReset = true;
                                break; // 跳出当前循环，清尽缓存
                            }
                            FreeMsg(node.Value);
                        }
                        else
                        {
                            m_msgInfoPool.AddLast(info);
                        }

                        m_cachedMsgInfoPool.Remove(node);
                        node = nextNode;
                    }
                    m_cachedMsgInfoPool.Clear();
                }
            }

            // Frees every remaining message in both queues, whether the request came from
            // ClearMsgPool or from a discard during delivery.
            if(m_needReset)
            {
                var node = m_msgInfoPool.First;
                while (node != null)
                {
                    FreeMsg(node.Value);
                    node = node.Next;
                }

                node = m_cachedMsgInfoPool.First;
                while (node != null)
                {
                    FreeMsg(node.Value);
                    node = node.Next;
                }

                m_msgInfoPool.Clear();
                m_cachedMsgInfoPool.Clear();

                m_needReset = false;
            }
        }

    }
}
