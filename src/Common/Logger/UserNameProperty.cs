/*
 * ToString yields the LocalId of a freshly created UserStore.
 */
using LAYER.Common.Logger;
using Layer.Common.DataContracts;

namespace LAYER.Common.Logger
{
    public class UserNameProperty
    {
        public override string ToString()
        {
            return new UserStore()?.LocalId;
        }
    }
}
