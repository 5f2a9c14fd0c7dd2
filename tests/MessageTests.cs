using System.Collections.Generic;
using Common.BitMsger;
using Xunit;

public class MessageTests
{
    [Fact]
    public void ServiceTickDeliversDelayedMessagesOfAutoTickPublishers()
    {
        MessageDaemon daemon = new MessageDaemon(2, typeof(BitMsg));
        List<int> got = new List<int>();
        daemon.RegisterCallback(m => { got.Add(((BitMsg)m).Read<int>()); return true; });
        daemon.EnableAutoTickMsg();
        MessageService.shared.AddPublisher(daemon);
        try
        {
            ((BitMsg)daemon.PostMessage(0.5f)).Write(42);
            MessageService.shared.Tick(0.3f);
            Assert.Empty(got);
            MessageService.shared.Tick(0.3f);
            Assert.Equal(new[] { 42 }, got);
        }
        finally
        {
            MessageService.shared.RemovePublisher(daemon);
        }
    }
}
