/*
 * Puts message box display behind an interface, and both Show overloads return a MessageBoxResult.
 */
using System.Windows;

namespace CydeNo.UIComponents
{
    public interface IMessageBox
    {
        MessageBoxResult Show(string messageBoxText);
        MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button);
    }
}
