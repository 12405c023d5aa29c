using System;

namespace Launcher.Models
{
    /// <summary>
    /// Carries a property's value before and after a change.
    /// </summary>
    public class PropertyChangingEventArgs<T> : EventArgs
    {
        public T OldValue { get; set; }
        public T NewValue { get; set; }
    }
}
