using System;

namespace Slider.Common.Extensions
{
    public static class ActionExtensions
    {
        public static void ListenOnce(this Action action, Action callback)
        {
            Action handler = null;
            handler = () =>
            {
                callback();
                action -= handler;
            };
            action += handler;
        }
    }
}
