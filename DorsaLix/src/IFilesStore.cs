namespace DorsaLix
{
    /// <summary>
    /// Store of file contents, each known by a guid.
    /// </summary>
    public interface IFilesStore
    {
        CResult Store(string guid, string filePath);

        byte[] Get(string guid);
    }
}
