namespace SoldeDor
{
    /// <summary>
    /// How an update file is stored: Comprimido sends UpdateFileType "ZIP", Normal sends it empty.
    /// </summary>
    public enum UpdatesFileTypesEnum
    {
        Normal = 0,
        Comprimido = 1
    }
}
