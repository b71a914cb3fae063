/*
 * Contract that lets callers move keyboard focus to the messages view.
 */
namespace Rendario.Infra.LogViewer.Interfaces
{
    public interface IFocusProvider
    {
        void FocusOnMessagesView();
    }
}
