using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Runtime.Serialization;
using VALVINOR.Core;
using VALVINOR.Enums;
using VALVINOR.XPath;

namespace VALVINOR.Logic
{
    /// <summary>
    /// The value one step gives one activity property: a plain value, a C# expression, a variable
    /// name or XPath settings, as DataType says. Property is not saved; the step finds it again by
    /// PropertyName after loading.
    /// </summary>
    [DataContract]
    public class StepPropertyValue : PropertyChangedCatcher
    {
        private Property _property;
        private string _propertyName;
        private object? _value;
        private string? _expression;
        private XPathSettings? _xPathSettings;
        private StepPropertyValueDataType _dataType;
        private bool _isVisible = true;
        private ObservableCollection<string> _errors;
        private ObservableCollection<string> _warnings;

        public StepPropertyValue(Property property)
        {
            Property = property;
            InitMessages();
        }

        /// <summary>
        /// Raised after Value, Expression or XPathSettings changes, with the previous state.
        /// </summary>
        public event EventHandler<StepPropertyValueEventArgs> OnValueExpressionChange;

        [IgnoreDataMember]
        public Property Property
        {
            get => _property;
            set
            {
                if (ReferenceEquals(_property, value))
                    return;
                _property = value;
                if (value != null)
                    PropertyName = value.Name;
                RaisePropertyChanged();
            }
        }

        [DataMember]
        public string PropertyName
        {
            get => _propertyName;
            private set => SetProperty(ref _propertyName, value);
        }

        [DataMember(EmitDefaultValue = false)]
        public object? Value
        {
            get => _value;
            set
            {
                if (Equals(_value, value))
                    return;
                var args = Snapshot();
                _value = value;
                Changed(args, nameof(Value));
            }
        }

        /// <summary>
        /// Setting text switches the value to Expression (a Variable stays a Variable); clearing
        /// it goes back to a plain value.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string? Expression
        {
            get => _expression;
            set
            {
                if (string.Equals(_expression, value, StringComparison.Ordinal))
                    return;
                var args = Snapshot();
                _expression = value;
                if (value != null && DataType != StepPropertyValueDataType.Variable)
                    DataType = StepPropertyValueDataType.Expression;
                else if (value == null && DataType is StepPropertyValueDataType.Expression or StepPropertyValueDataType.Variable)
                    DataType = StepPropertyValueDataType.Value;
                Changed(args, nameof(Expression));
            }
        }

        [DataMember(EmitDefaultValue = false)]
        public XPathSettings? XPathSettings
        {
            get => _xPathSettings;
            set
            {
                if (ReferenceEquals(_xPathSettings, value))
                    return;
                var args = Snapshot();
                _xPathSettings = value;
                if (value != null)
                    DataType = StepPropertyValueDataType.XPath;
                else if (DataType == StepPropertyValueDataType.XPath)
                    DataType = StepPropertyValueDataType.Value;
                Changed(args, nameof(XPathSettings));
            }
        }

        [DataMember]
        public StepPropertyValueDataType DataType
        {
            get => _dataType;
            set
            {
                if (SetProperty(ref _dataType, value))
                {
                    RaisePropertyChanged(nameof(ValueRepresentation));
                    RaisePropertyChanged(nameof(IsDefaultValue));
                }
            }
        }

        /// <summary>
        /// Whether the property shows for the step's selected option; the step sets it.
        /// </summary>
        public bool IsVisible
        {
            get => _isVisible;
            internal set => SetProperty(ref _isVisible, value);
        }

        /// <summary>
        /// The text a step representation shows for this value.
        /// </summary>
        public string? ValueRepresentation => DataType switch
        {
            StepPropertyValueDataType.Expression or StepPropertyValueDataType.Variable => Expression,
            StepPropertyValueDataType.XPath => XPathSettings?.XPath,
            _ => Value as string ?? Value?.ToString()
        };

        /// <summary>
        /// True while nothing was given beyond the property's default, so saving can skip it.
        /// </summary>
        public bool IsDefaultValue =>
            XPathSettings is null && string.IsNullOrEmpty(Expression) && Equals(Value, Property?.DefaultValue);

        public bool IsEmpty => DataType switch
        {
            StepPropertyValueDataType.Expression or StepPropertyValueDataType.Variable => string.IsNullOrWhiteSpace(Expression),
            StepPropertyValueDataType.XPath => XPathSettings is null || XPathSettings.Nodes.Count == 0,
            _ => Value is null || Value is string s && s.Length == 0
        };

        /// <summary>
        /// Validation messages; whoever checks the step fills them.
        /// </summary>
        public ObservableCollection<string> Errors => _errors;

        public ObservableCollection<string> Warnings => _warnings;

        public bool HaveErrors => Errors.Count > 0;

        public bool HasWarnings => Warnings.Count > 0;

        public string ErrorString => string.Join(Environment.NewLine, Errors);

        private void InitMessages()
        {
            _errors = new ObservableCollection<string>();
            _warnings = new ObservableCollection<string>();
            _errors.CollectionChanged += (_, _) =>
            {
                RaisePropertyChanged(nameof(HaveErrors));
                RaisePropertyChanged(nameof(ErrorString));
            };
            _warnings.CollectionChanged += (_, _) => RaisePropertyChanged(nameof(HasWarnings));
        }

        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            _isVisible = true;
            InitMessages();
        }

        private StepPropertyValueEventArgs Snapshot() =>
            new StepPropertyValueEventArgs(this, _value, _expression, _xPathSettings, true);

        private void Changed(StepPropertyValueEventArgs args, string propertyName)
        {
            RaisePropertyChanged(propertyName);
            RaisePropertyChanged(nameof(ValueRepresentation));
            RaisePropertyChanged(nameof(IsDefaultValue));
            OnValueExpressionChange?.Invoke(this, args);
        }
    }

    /// <summary>
    /// A change of a StepPropertyValue: the value itself holds the new state, the args the old.
    /// </summary>
    public class StepPropertyValueEventArgs : EventArgs
    {
        public StepPropertyValueEventArgs(StepPropertyValue stepPropertyValue, object? oldValue, string? oldExpression,
            XPathSettings? oldXPathSettings, bool globalEvent)
        {
            StepPropertyValue = stepPropertyValue;
            OldValue = oldValue;
            OldExpression = oldExpression;
            OldXPathSettings = oldXPathSettings;
            GlobalEvent = globalEvent;
        }

        public StepPropertyValue StepPropertyValue { get; }
        public object? OldValue { get; }
        public string? OldExpression { get; }
        public XPathSettings? OldXPathSettings { get; }
        public bool GlobalEvent { get; }
    }
}
