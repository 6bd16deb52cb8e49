namespace SoldeDor.Internals
{
    /// <summary>
    /// Holds the key and initialisation vector strings that are passed to Utils.EncryptString and
    /// Utils.DecryptString.
    /// </summary>
    class EncDetails
    {
        public string key = "";
        public string iv = "";
    }
}
