/*
 * Immutable pair that carries a value from before and after a change; the constructor sets both
 * values.
 */
namespace Slider.Common.Models {
    public class ObjectChangeInfo<T>
    {
        public T OldValue { get; }
        public T NewValue { get; }

        public ObjectChangeInfo(T oldValue, T newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }
    }
}
