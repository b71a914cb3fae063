/*
 * Searches messages from a starting index in a given direction with a filter and returns an index;
 * also exposes the message count.
 */
using Rendario.Infra.LogReader;

namespace Rendario.Infra.LogViewer.Interfaces
{
    public interface IFindProvider
    {
        int Find(int index, SearchDirection direction, FilterExpression filter);

        int NumOfMessages
        {
            get;
        }
    }
}
