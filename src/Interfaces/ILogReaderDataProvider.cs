/*
 * Contract for handing a LogReaderDataProvider instance to callers.
 */
using Rendario.Infra.LogViewer.Classes;

namespace Rendario.Infra.LogViewer.Interfaces
{
    public interface ILogReaderDataProvider
    {
        LogReaderDataProvider GetProvider();
    }
}
