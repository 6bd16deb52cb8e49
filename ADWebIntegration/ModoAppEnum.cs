using ADWebIntegration.Admin;

namespace ADWebIntegration
{
    /// <summary>
    /// This enumeration determines the current state of execution for the ADWebIntegration program
    /// </summary>
    public enum ModoAppEnum
    {
        ConArgumentos,
        SinArgumentos
    }
}
