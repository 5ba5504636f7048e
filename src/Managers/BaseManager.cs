/*
 * Common base for managers, adding nothing beyond ServiceContractBase's parameterless
 * construction.
 */
using LAYER.Common;

namespace LAYER.Managers
{
    public class BaseManager : ServiceContractBase
    {
        public BaseManager() : base()
        {
        }
    }
}
