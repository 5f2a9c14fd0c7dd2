namespace Common.Graphics
{
    /// <summary>
    /// An effect part whose level of detail can be read and set.
    /// </summary>
    public interface VFXInfo
    {
        int GetLOD();

        void SetLOD(int lod);
    }
}
