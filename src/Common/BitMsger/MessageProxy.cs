/*
 * Pairs a pooled message with its remaining delay before delivery.
 */
namespace Common.BitMsger
{
	public class MessageProxy 
	{
		public BaseMessage msg;
		public float delay;

		public void Reset()
		{
			delay = 0; 
		}

		public MessageProxy(BaseMessage rawMsg)
		{
			msg = rawMsg;
		}
	}
}
