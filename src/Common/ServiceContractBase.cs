/*
 * Base contract whose TestMe echoes input with the runtime type name.
 */
using LAYER.Contracts;

namespace LAYER.Common
{
    public class ServiceContractBase : IServiceContractBase
    {
        public virtual string TestMe(string input)
        {
            // Null or whitespace input returns only the type name.
            if (string.IsNullOrWhiteSpace(input))
            {
                return this.GetType().Name;
            }
            return input + " : " + this.GetType().Name;

        }

    }
}
