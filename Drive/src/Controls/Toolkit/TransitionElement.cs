/*
 * Abstract dependency object whose subclasses supply an ITransition for an element.
 */
using System.Windows;

namespace Drive.Controls.Toolkit
{
    public abstract class TransitionElement : DependencyObject
    {
        public abstract ITransition GetTransition(UIElement element);
    }
}
