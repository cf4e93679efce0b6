/*
 * Wraps a value with a validity flag: setting a new value marks it valid and notifies an optional
 * callback, and callers can invalidate the value or reset its validity.
 */
using System;
using System.Collections.Generic;
using HERE.Common;

namespace HERE.Account.ViewModels
{
    public class ValidatedProperty<T> : ViewModel
    {
        private readonly Action<T> _onValueChanged;
        private T _value;

        public ValidatedProperty(Action<T> onValueChanged)
        {
            _onValueChanged = onValueChanged;
        }

        public T Value
        {
            get { return _value; }
            set
            {
                // Values that the type's default comparer finds equal change nothing; for example,
                // setting 5 over 5 neither runs the callback nor resets validity.
                if (!EqualityComparer<T>.Default.Equals(_value, value))
                {
                    _value = value;
                    // Set before the callback runs, so a callback that calls Invalidate leaves the
                    // value marked invalid.
                    IsValid = true;
                    _onValueChanged?.Invoke(_value);
                    RaisePropertyChanged();
                }
            }
        }

        public bool IsValid
        {
            get { return _isValid; }
            private set
            {
                // Skips the notification when the flag already holds the requested value.
                if (_isValid != value)
                {
                    _isValid = value;
                    RaisePropertyChanged();
                }
            }
        }

        private bool _isValid = true;


        public void Invalidate()
        {
            IsValid = false;
        }

        public void ResetValidation()
        {
            IsValid = true;
        }
    }
}
