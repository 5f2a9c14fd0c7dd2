namespace Common
{
    /// <summary>
    /// Decides how DataCache entries age: when a touched entry moves up a generation, and when an
    /// untouched one may be collected.
    /// </summary>
    public interface IGcGenerationStrategy
    {
        int GetMaxGenerationCount();

        int GetGenerationLifeTime();

        bool NextGeneration(int gen, int lived);

        bool Collectable(int gen, int last);
    }
}
