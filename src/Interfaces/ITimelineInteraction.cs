/*
 * Timeline callbacks: one sets auto-scroll and auto-refresh together in a single call, the other
 * signals that split files changed.
 */
namespace Rendario.Infra.LogViewer.Interfaces
{
    public interface ITimelineInteraction
    {
        void Autoscroll(bool autoScroll, bool autoRefresh);

        void SplitFilesChanged();
    }
}
