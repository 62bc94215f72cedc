/*
 * Holds one named, typed script argument with an expression, a description and a required flag,
 * serialized as a data contract, plus two observable lists of validation messages for the name and
 * the value, which are not serialized. Each property setter ignores an equal value and otherwise
 * raises a change notice through the base class. Handlers on the error lists re-raise the matching
 * Have…Errors flag and joined error text, so bound views refresh when messages are added or
 * removed. The constructor, the list setters and OnDeserialized keep those handlers attached to
 * whichever lists are current.
 */
using VALVINOR.Logic;
using VALVINOR.Properties;
using System;
using System.Collections.ObjectModel;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Xml.Serialization;

namespace VALVINOR.Core
{
    [DataContract]
    public class ArgumentItem : PropertyChangedCatcher, ICloneable, IDisposable, IScriptExpression
    {
        private string _argumentName = string.Empty;

        private string? _type;

        private string? _expression = string.Empty;

        private string? _description = string.Empty;

        private bool _isRequired = true;

        private ObservableCollection<string> _nameErrors = new ObservableCollection<string>();

        private ObservableCollection<string> _valueErrors = new ObservableCollection<string>();

        /// <summary>
        /// Attaches handlers to the initial lists; deserialization bypasses this constructor, so
        /// OnDeserialized repeats the work.
        /// </summary>
        public ArgumentItem()
        {
            _nameErrors.CollectionChanged += NameErrors_CollectionChanged;
            _valueErrors.CollectionChanged += ValueErrors_CollectionChanged;
        }

        [DataMember]
        public string ArgumentName
        {
            get
            {
                return _argumentName;
            }
            set
            {
                // The comparison is ordinal and case-sensitive, so a change in letter case alone
                // still counts as a change and raises the notice.
                if (string.Equals(_argumentName, value, StringComparison.Ordinal))
                    return;
                _argumentName = value;
                RaisePropertyChanged(nameof(ArgumentName));
            }
        }
        [DataMember]
        public string? Type
        {
            get
            {
                return _type;
            }
            set
            {
                if (string.Equals(_type, value, StringComparison.Ordinal))
                    return;
                _type = value;
                RaisePropertyChanged(nameof(Type));
            }
        }
        [DataMember]
        public string? Expression
        {
            get
            {
                return _expression;
            }
            set
            {
                if (string.Equals(_expression, value, StringComparison.Ordinal))
                    return;
                _expression = value;
                RaisePropertyChanged(nameof(Expression));
            }
        }
        [DataMember]
        public string? Description
        {
            get
            {
                return _description;
            }
            set
            {
                if (string.Equals(_description, value, StringComparison.Ordinal))
                    return;
                _description = value;
                RaisePropertyChanged(nameof(Description));
            }
        }
        [DataMember]
        public bool IsRequired
        {
            get
            {
                return _isRequired;
            }
            set
            {
                if (_isRequired == value)
                    return;
                _isRequired = value;
                RaisePropertyChanged(nameof(IsRequired));
            }
        }

        /// <summary>
        /// Null-safe: a null list reads as having no errors.
        /// </summary>
        public bool HaveNameErrors => NameErrors?.Any() == true;

        public bool HaveValueErrors => ValueErrors?.Any() == true;

        public ObservableCollection<string> NameErrors
        {
            get
            {
                return _nameErrors;
            }

            set
            {
                // Equals on collections is reference equality here, so assigning the same instance
                // again does nothing.
                if (Equals(NameErrors, value))
                    return;
                // Moves the handler from the old list to the new one, so later edits to a replaced
                // list stop raising notices for this item.
                if (_nameErrors != null)
                    _nameErrors.CollectionChanged -= NameErrors_CollectionChanged;
                _nameErrors = value;
                if (_nameErrors != null)
                    _nameErrors.CollectionChanged += NameErrors_CollectionChanged;
                // Both derived properties are raised as well, because the new list can have
                // different contents.
                RaisePropertyChanged(nameof(HaveNameErrors));
                RaisePropertyChanged(nameof(NameErrorString));
                RaisePropertyChanged(nameof(NameErrors));
            }
        }

        public ObservableCollection<string> ValueErrors
        {
            get
            {
                return _valueErrors;
            }

            set
            {
                if (Equals(ValueErrors, value))
                    return;
                if (_valueErrors != null)
                    _valueErrors.CollectionChanged -= ValueErrors_CollectionChanged;
                _valueErrors = value;
                if (_valueErrors != null)
                    _valueErrors.CollectionChanged += ValueErrors_CollectionChanged;
                RaisePropertyChanged(nameof(HaveValueErrors));
                RaisePropertyChanged(nameof(ValueErrorString));
                RaisePropertyChanged(nameof(ValueErrors));
            }
        }

        public string NameErrorString
        {
            get
            {
                // Each message is followed by Environment.NewLine, including the last. Example:
                // ["Empty name", "Duplicate"] gives "Empty name" + NewLine + "Duplicate" +
                // NewLine, and an empty list gives an empty string.
                var sb = new StringBuilder();
                foreach (var item in NameErrors)
                {
                    sb.AppendLine(item);
                }

                return sb.ToString();
            }
        }

        public string ValueErrorString
        {
            get
            {
                var sb = new StringBuilder();
                foreach (var item in ValueErrors)
                {
                    sb.AppendLine(item);
                }

                return sb.ToString();
            }
        }

        public object Clone()
        {
            // Shallow copy: the strings and the flag are copied, but the clone shares the same two
            // error collection instances with the original.
            return MemberwiseClone();
        }

        /// <summary>
        /// Detaches the handlers from the current error lists; removing a handler that was never added
        /// does nothing.
        /// </summary>
        public void Dispose()
        {
            NameErrors.CollectionChanged -= NameErrors_CollectionChanged;
            ValueErrors.CollectionChanged -= ValueErrors_CollectionChanged;
        }

        /// <summary>
        /// Data contract deserialization runs no constructors or field initializers, so both error
        /// lists are recreated here and the handlers attached; messages the source object had are
        /// not carried over.
        /// </summary>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            _nameErrors = new ObservableCollection<string>();
            _valueErrors = new ObservableCollection<string>();
            NameErrors.CollectionChanged += NameErrors_CollectionChanged;
            ValueErrors.CollectionChanged += ValueErrors_CollectionChanged;
        }

        /// <summary>
        /// Runs on each add, remove, replace, move or reset of the name error list.
        /// </summary>
        private void NameErrors_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(HaveNameErrors));
            RaisePropertyChanged(nameof(NameErrorString));
        }

        /// <summary>
        /// Runs on each add, remove, replace, move or reset of the value error list.
        /// </summary>
        private void ValueErrors_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(HaveValueErrors));
            RaisePropertyChanged(nameof(ValueErrorString));
        }
    }
}
