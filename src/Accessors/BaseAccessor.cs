/*
 * Empty accessor base that inherits ServiceContractBase behavior, such as TestMe.
 */
using LAYER.Common;

namespace LAYER.Accessors
{
    public class BaseAccessor : ServiceContractBase
    {
    }
}
