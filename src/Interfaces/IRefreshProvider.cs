/*
 * Refreshes using the current and top indices and returns the reader's refresh result; also
 * exposes the message count.
 */
using Rendario.Infra.LogReader;

namespace Rendario.Infra.LogViewer.Interfaces
{
    public interface IRefreshProvider
    {
        LogFileReader.RefreshResult Refresh(int currentIndex, int topIndex);

        int NumOfMessages
        {
            get;
        }
    }
}
