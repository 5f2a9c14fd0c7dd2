/*
 * Holds one publisher per message type id in a lazily created shared instance, and ticks those
 * that enabled auto ticking. Callers register a publisher, look it up by id to post messages, and
 * call Tick with the elapsed time.
 */
using System.Collections.Generic;


namespace Common.BitMsger
{
    public class MessageService
    {
        private static MessageService _sharedInstance;
        public static MessageService shared
        {
            get
            {
                if (_sharedInstance == null)
                {
                    _sharedInstance = new MessageService();
                }
                return _sharedInstance;
            }
        }

        /// <summary>
        /// Keyed by GetMessageTypeId, which for MessageDaemon is the message Type's hash code.
        /// </summary>
        private Dictionary<int, MessagePublisherBase> m_publisherTable = new Dictionary<int, MessagePublisherBase>();

        /// <summary>
        /// 添加消息发布者
        /// </summary>
        /// <param name="msgPublisher">消息发布者</param>
        public bool AddPublisher(MessagePublisherBase msgPublisher)
        {
            if (msgPublisher == null)
            {
                return false;
            }

            int id = msgPublisher.GetMessageTypeId();
            MessagePublisherBase existPublisher = null;
            // A second publisher with an id already present is refused, and the first one stays
            // registered.
            if (!m_publisherTable.TryGetValue(id, out existPublisher))
            {
                m_publisherTable.Add(id, msgPublisher);
                return true;
            }

            return false;
        }

        /// <summary>
        /// 消息发布者
        /// </summary>
        /// <param name="msgPublisher">消息发布者</param>
        public bool RemovePublisher(MessagePublisherBase msgPublisher)
        {
            if (msgPublisher == null)
            {
                return false;
            }

            int id = msgPublisher.GetMessageTypeId();
            // Removes whatever publisher holds this id, even if it is a different instance from
            // the one passed in.
            return RemovePublisher(id);
        }

        /// <summary>
        /// 消息发布者
        /// </summary>
        /// <param name="msgId">消息ID</param>
        public bool RemovePublisher(int msgId)
        {
            MessagePublisherBase existPublisher = null;
            if (m_publisherTable.TryGetValue(msgId, out existPublisher))
            {
                m_publisherTable.Remove(msgId);
                return true;
            }

            return false;
        }

        /// <summary>
        /// 获取一个消息发布者
        /// </summary>
        /// <param name="msgId">消息ID</param>
        public MessagePublisherBase GetMessagePublisher( int msgId)
        {
            MessagePublisherBase existPublisher = null;
            if (m_publisherTable.TryGetValue(msgId, out existPublisher))
            {
                return existPublisher;
            }

            return null;
        }

        public void Tick(float elapsedTime)
        {
            // Handlers run inside these Tick calls must not add or remove publishers, since
            // changing a Dictionary while enumerating it throws InvalidOperationException.
            foreach (var node in m_publisherTable)
            {
                if (node.Value.IsAutoTickMsg())
                {
                    node.Value.Tick(elapsedTime);
                }
            }
        }
    }
}
