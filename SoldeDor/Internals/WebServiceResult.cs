namespace SoldeDor.Internals
{
    /// <summary>
    /// Web service reply: an error code, an error message (empty by default) and an untyped data
    /// payload.
    /// </summary>
    class WebServiceResult
    {
        public int error;
        //
        // Summary:
        //     Error msg.
        public string errormsg = "";
        //
        // Summary:
        //     Response data.
        public object data;
    }
}
