/*
 * Contract for reporting errors and information to the user, each as a format string with
 * arguments.
 */
namespace Rendario.Infra.LogViewer.Interfaces
{
    public interface IUiLogger
    {
        void ReportError(string format, params object[] parameters);

        void ReportInfo(string format, params object[] parameters);
    }
}
