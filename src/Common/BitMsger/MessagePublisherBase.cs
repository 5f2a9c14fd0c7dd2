namespace Common.BitMsger
{
    /// <summary>
    /// What MessageService needs of a publisher.
    /// </summary>
    public interface MessagePublisherBase
    {
        int GetMessageTypeId();

        bool IsAutoTickMsg();

        void Tick(float time);
    }
}
