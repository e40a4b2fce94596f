using System;

namespace Slider.Common.Extensions
{
    public static class ActionExtensions
    {
        /// <summary>
        /// Subscribes callback to the delegate field given by ref (a delegate passed by value is a copy);
        /// it runs on the first call only, as the handler cannot reach the field to remove itself.
        /// </summary>
        public static void ListenOnce(ref Action action, Action callback)
        {
            Action handler = null;
            handler = () =>
            {
                if (handler == null) return;
                handler = null;
                callback();
            };
            action += handler;
        }
    }
}
