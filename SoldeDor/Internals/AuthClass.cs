namespace SoldeDor.Internals
{    
    /// <summary>
    /// Holds credential and identity values as plain public string fields, all empty by default.
    /// </summary>
    class AuthClass
    {
        public string imei = "";
        public string appkey = "";
        public string user = "";
        public string token = "";
        public string apikey = "";
        public string apisecret = "";
        public string pass = "";
    }
}
