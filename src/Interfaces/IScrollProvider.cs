/*
 * Contract for scrolling the selected message into view.
 */
namespace Rendario.Infra.LogViewer.Interfaces
{
    public interface IScrollProvider
    {
        void ScrollSelectedMessageIntoView();
    }
}
