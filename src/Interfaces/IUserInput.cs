/*
 * Contract for asking the user a yes/no question, given a header and a message.
 */
namespace Rendario.Infra.LogViewer.Interfaces
{
    public interface IUserInput
    {
        bool AskYesNo(string header, string message);
    }
}
