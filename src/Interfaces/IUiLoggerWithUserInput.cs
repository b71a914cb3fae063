namespace Rendario.Infra.LogViewer.Interfaces
{
    /// <summary>
    /// Reports errors and information to the user and asks yes/no questions.
    /// </summary>
    public interface IUiLoggerWithUserInput : IUiLogger, IUserInput
    {
    }
}
