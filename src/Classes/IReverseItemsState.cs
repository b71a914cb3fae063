/*
 * Declares one operation that reapplies saved state to a caller-supplied non-generic list.
 */
using System.Collections;

namespace Rendario.Infra.LogViewer.Classes
{
    public interface IReverseItemsState
    {
        void RevertState(IList list);
    }
}
