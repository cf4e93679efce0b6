/*
 * Static helpers that invoke an event delegate only when it has subscribers, passing
 * EventArgs.Empty, given arguments, or arguments built on demand.
 */
using System;

namespace Drive.Controls
{
  internal static class SafeRaise
  {
    public static void Raise(EventHandler eventToRaise, object sender)
    {
      if (eventToRaise != null)
      {
        eventToRaise(sender, EventArgs.Empty);
      }
    }

    public static void Raise(EventHandler<EventArgs> eventToRaise, object sender)
    {
      Raise(eventToRaise, sender, EventArgs.Empty);
    }

    public static void Raise<T>(EventHandler<T> eventToRaise, object sender, T args) where T : EventArgs
    {
      if (eventToRaise != null)
      {
        eventToRaise(sender, args);
      }
    }

    /// <summary>
    /// The factory runs only when there are subscribers, so the arguments are never built
    /// otherwise.
    /// </summary>
    public static void Raise<T>(EventHandler<T> eventToRaise, object sender, GetEventArgs<T> getEventArgs) where T : EventArgs
    {
      if (eventToRaise != null)
      {
        eventToRaise(sender, getEventArgs());
      }
    }

    public delegate T GetEventArgs<T>() where T : EventArgs;
  }
}
