/*
 * Implements IMessageBox by passing each call to the MessageBox.Show overload with the same
 * arguments and returning its result unchanged.
 */
using System.Windows;

namespace CydeNo.UIComponents
{
    public class MessageBoxAdapter : IMessageBox
    {
        public MessageBoxResult Show(string messageBoxText)
        {
            return MessageBox.Show(messageBoxText);
        }

        public MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            return MessageBox.Show(messageBoxText, caption, button);
        }
    }
}
