/*
 * Contract for supplying, on request, the current index packaged as event arguments.
 */
using Rendario.Infra.LogViewer.Classes;

namespace Rendario.Infra.LogViewer.Interfaces
{
    public interface ICurrentIndexProvider
    {
        CurrentIndexEventArgs GetCurrentIndex();
    }
}
