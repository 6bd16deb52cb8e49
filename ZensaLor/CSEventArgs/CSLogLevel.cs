/*
 * Log severity levels from 0 (lowest) to 6 (highest); the English names are aliases, and all four
 * error spellings equal 5.
 */
namespace ZensaLor.CSEventArgs
{
    public enum CSLogLevel
    {
        LoMasBajo = 0,
        MuyBajo = 1,
        Bajo = 2,
        Normal = 3,
        Alto = 4,
        MuyAlto = 5,
        LoMasAlto = 6,
        DebugVerbose = LoMasBajo,
        Debug = MuyBajo,
        Extend = Bajo,
        Info = Normal,
        Medium = Alto,
        Error = MuyAlto,
        error = MuyAlto,
        LogError = MuyAlto,
        CS_Error = MuyAlto
    }
}
