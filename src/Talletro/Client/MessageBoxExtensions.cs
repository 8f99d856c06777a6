using System.Threading.Tasks;
using VagabondK.App;

namespace Talletro.Client
{
    /// <summary>
    /// Defines extension methods.
    /// </summary> 
    public static class MessageBoxExtensions
    {
        /// <summary>
        /// Displays a question message box.
		/// </summary>
        /// <param name="messageBox"><see cref="IMessageBox"/>.</param>
        /// <param name="messageBoxText">Message text.</param>
        /// <returns>Message box result.</returns>
        public static Task<MessageBoxResult> Question(this IMessageBox messageBox, string messageBoxText)
            => Question(messageBox, messageBoxText, string.Empty);

        /// <summary>
        /// Displays a question message box.
		/// </summary>
        /// <param name="messageBox"><see cref="IMessageBox"/>.</param>
        /// <param name="messageBoxText">Message text.</param>
        /// <param name="caption">Title of message box.</param>
        /// <returns>Message box result.</returns>
        public static Task<MessageBoxResult> Question(this IMessageBox messageBox, string messageBoxText, string caption)
            => messageBox.Show(messageBoxText, caption, MessageBoxButton.YesNo, MessageImage.Question);

        /// <summary>
        /// Displays a error message box.
		/// </summary>
        /// <param name="messageBox"><see cref="IMessageBox"/>.</param>
        /// <param name="messageBoxText">Message text.</param>
        /// <returns>Message box result.</returns>
        public static Task<MessageBoxResult> Error(this IMessageBox messageBox, string messageBoxText)
            => Error(messageBox, messageBoxText, string.Empty);

        /// <summary>
        /// Displays a error message box.
		/// </summary>
        /// <param name="messageBox"><see cref="IMessageBox"/>.</param>
        /// <param name="messageBoxText">Message text.</param>
        /// <param name="caption">Title of message box.</param>
        /// <returns>Message box result.</returns>
        public static Task<MessageBoxResult> Error(this IMessageBox messageBox, string messageBoxText, string caption)
            => messageBox.Show(messageBoxText, caption, MessageBoxButton.OK, MessageImage.Error);

        /// <summary>
        /// Displays a warning message box.
		/// </summary>
        /// <param name="messageBox"><see cref="IMessageBox"/>.</param>
        /// <param name="messageBoxText">Message text.</param>
        /// <returns>Message box result.</returns>
        public static Task<MessageBoxResult> Warning(this IMessageBox messageBox, string messageBoxText)
            => Warning(messageBox, messageBoxText, string.Empty);

        /// <summary>
        /// Displays a warning message box.
		/// </summary>
        /// <param name="messageBox"><see cref="IMessageBox"/>.</param>
        /// <param name="messageBoxText">Message text.</param>
        /// <param name="caption">Title of message box.</param>
        /// <returns>Message box result.</returns>
        public static Task<MessageBoxResult> Warning(this IMessageBox messageBox, string messageBoxText, string caption)
            => messageBox.Show(messageBoxText, caption, MessageBoxButton.OK, MessageImage.Warning);

        /// <summary>
        /// Displays a information message box.
		/// </summary>
        /// <param name="messageBox"><see cref="IMessageBox"/>.</param>
        /// <param name="messageBoxText">Message text.</param>
        /// <returns>Message box result.</returns>
        public static Task<MessageBoxResult> Info(this IMessageBox messageBox, string messageBoxText)
            => Info(messageBox, messageBoxText, string.Empty);

        /// <summary>
        /// Displays a information message box.
		/// </summary>
        /// <param name="messageBox"><see cref="IMessageBox"/>.</param>
        /// <param name="messageBoxText">Message text.</param>
        /// <param name="caption">Title of message box.</param>
        /// <returns>Message box result.</returns>
        public static Task<MessageBoxResult> Info(this IMessageBox messageBox, string messageBoxText, string caption)
            => messageBox.Show(messageBoxText, caption, MessageBoxButton.OK, MessageImage.Information);
    }
}
