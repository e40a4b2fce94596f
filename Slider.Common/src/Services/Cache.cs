/*
 * Holds one reference value that expires a fixed time after it was last assigned. Setting Value
 * restarts the lifetime, and a read after expiry clears the value to null until it is set again.
 */
using System;

namespace Slider.Common.Services
{
    public class Cache<TValue> where TValue : class
    {
        private TValue _value;
        private readonly TimeSpan _lifetime;
        private DateTime _eol;

        public TValue Value
        {
            get
            {
                if (!HasActualValue()) _value = null;

                return _value;
            }
            set
            {
                _value = value;
                _eol = DateTime.Now.Add(_lifetime);
            }
        }

        public Cache(TValue value, TimeSpan? lifetime = null)
        {
            // The lifetime defaults to one minute. It must be set before the Value assignment
            // below, because that assignment computes the expiry from it.
            this._lifetime = lifetime ?? TimeSpan.FromMinutes(1);

            this.Value = value;
        }

        public bool HasActualValue()
        {
            return DateTime.Now < _eol;
        }
    }
}
