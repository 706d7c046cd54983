using System.Windows;

namespace ElteLix.ManagedPrintServices.Client.Agent.Common.Contracts
{
    /// <summary>
    /// Wraps the WPF message box behind an interface so callers can supply a substitute
    /// implementation, for example in tests, instead of showing real dialogs.
    /// </summary>
    public interface IMessageBox
    {
        /// <summary>
        /// Shows the message.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="title">The title.</param>
        /// <param name="button">The button.</param>
        /// <param name="image">The image.</param>
        /// <param name="defaultResult">The default result.</param>
        /// <returns>User response</returns>
        MessageBoxResult ShowMessage(string message, string title, MessageBoxButton button, MessageBoxImage image, MessageBoxResult defaultResult);
    }
}
