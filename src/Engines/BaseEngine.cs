using LAYER.Common;

namespace LAYER.Engines
{
    /// <summary>
    /// Gives engines the TestMe behaviour from ServiceContractBase and adds nothing of its own.
    /// </summary>
    public class BaseEngine : ServiceContractBase
    {
    }
}
