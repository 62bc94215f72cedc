/*
 * Describes one keyboard shortcut as four modifier flags, a key name, a numeric key code and a
 * HasValue flag, and each setter raises PropertyChanged only when its value actually changes.
 * ToString renders the combination as text, and Reset clears it through the same setters.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Text;

namespace VALVINOR.Core
{
    public class HotkeyArguments : INotifyPropertyChanged
    {
        private bool _hasValue;

        private bool _alt;
        private bool _ctrl;
        private bool _win;
        private bool _shift;

        private string _Key;
        /// <summary>
        /// Numeric key code stored separately from Key; Reset sets it to 0.
        /// </summary>
        private int _inputKey;

        /// <summary>
        /// A value indicating whether  this instance has value.
        /// </summary>
        public bool HasValue
        {
            get
            {
                return _hasValue;
            }

            set
            {
                if (_hasValue == value)
                    return;
                _hasValue = value;
                RaisePropertyChanged(nameof(HasValue));
            }
        }

        public bool TypeCTRL
        {
            get
            {
                return _ctrl;
            }

            set
            {
                if (_ctrl == value)
                    return;

                _ctrl = value;
                RaisePropertyChanged(nameof(TypeCTRL));
            }
        }

        public bool TypeALT
        {
            get
            {
                return _alt;
            }

            set
            {
                if (_alt == value)
                    return;
                _alt = value;
                RaisePropertyChanged(nameof(TypeALT));
            }
        }

        public bool TypeSHIFT
        {
            get
            {
                return _shift;
            }

            set
            {
                if (_shift == value)
                    return;
                _shift = value;
                RaisePropertyChanged(nameof(TypeSHIFT));
            }
        }

        public bool TypeWIN
        {
            get
            {
                return _win;
            }

            set
            {
                if (_win == value)
                    return;
                _win = value;
                RaisePropertyChanged(nameof(TypeWIN));
            }
        }

        public string Key
        {
            get
            {
                return _Key;
            }

            set
            {
                // The ordinal comparison treats null and empty as different, so on a new instance,
                // where Key starts as null, Reset still raises a Key change when it sets an empty
                // string.
                if (string.Equals(_Key, value, StringComparison.Ordinal))
                    return;
                _Key = value;
                RaisePropertyChanged(nameof(Key));
            }
        }

        public int InputKey
        {
            get
            {
                return _inputKey;
            }

            set
            {
                if (_inputKey == value)
                    return;
                _inputKey = value;
                RaisePropertyChanged(nameof(InputKey));
            }
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        public override string ToString()
        {
            // Modifiers come in the fixed order WIN, ALT, CTRL, SHIFT, each followed by a plus
            // sign, then the key. Example: Ctrl and Shift with Key "F5" give "CTRL+SHIFT+F5", Alt
            // with no key gives "ALT+", and nothing set gives an empty string.
            StringBuilder stringBuilder = new StringBuilder();
            if (TypeWIN)
                stringBuilder.Append("WIN+");
            if (TypeALT)
                stringBuilder.Append("ALT+");
            if (TypeCTRL)
                stringBuilder.Append("CTRL+");
            if (TypeSHIFT)
                stringBuilder.Append("SHIFT+");
            if (!string.IsNullOrEmpty(Key))
                stringBuilder.Append(Key);
            return stringBuilder.ToString();
        }

        public void Reset()
        {
            // Goes through the setters, so notices are raised only for properties that change;
            // HasValue is cleared last, after the other values.
            TypeALT = false;
            TypeWIN = false;
            TypeCTRL = false;
            TypeSHIFT = false;
            Key = string.Empty;
            InputKey = 0;
            HasValue = false;
        }

        protected void RaisePropertyChanged(string propertyName)
        {
            // The sender is this instance, and nothing happens when there are no subscribers.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
