using System.Runtime.Serialization;
using VALVINOR.Core;
using VALVINOR.XPath.Enums;

namespace VALVINOR.XPath
{
    /// <summary>
    /// One predicate of an XPath node. When IsCSharpExpression is set, Value is C# code that
    /// Compile turns into the literal value before the XPath is used.
    /// </summary>
    [DataContract]
    public class XPathAttribute : PropertyChangedCatcher
    {
        private string _name;
        private string _value;
        private XPathAttributeOperator _operator;
        private bool _isEnabled = true;
        private bool _isCSharpExpression;

        public XPathAttribute()
        {
        }

        public XPathAttribute(string name, string value, XPathAttributeOperator @operator = XPathAttributeOperator.Equal)
        {
            _name = name;
            _value = value;
            _operator = @operator;
        }

        [DataMember]
        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        [DataMember]
        public string Value
        {
            get => _value;
            set => SetProperty(ref _value, value);
        }

        [DataMember]
        public XPathAttributeOperator Operator
        {
            get => _operator;
            set => SetProperty(ref _operator, value);
        }

        [DataMember]
        public bool IsEnabled
        {
            get => _isEnabled;
            set => SetProperty(ref _isEnabled, value);
        }

        [DataMember]
        public bool IsCSharpExpression
        {
            get => _isCSharpExpression;
            set => SetProperty(ref _isCSharpExpression, value);
        }

        /// <summary>
        /// Replaces the expression by its computed value, which from then on is a plain value.
        /// </summary>
        public void Compile(Func<string, object?> evaluate)
        {
            if (!IsCSharpExpression)
                return;
            Value = Convert.ToString(evaluate(Value), System.Globalization.CultureInfo.InvariantCulture) ?? string.Empty;
            IsCSharpExpression = false;
        }

        public XPathAttribute Clone() =>
            new(Name, Value, Operator) { IsEnabled = IsEnabled, IsCSharpExpression = IsCSharpExpression };

        /// <summary>
        /// The predicate text, e.g. @Name='OK' or contains(@Name,'OK').
        /// </summary>
        public override string ToString()
        {
            var literal = Value?.Contains('\'') == true ? $"\"{Value}\"" : $"'{Value}'";
            return Operator switch
            {
                XPathAttributeOperator.NotEqual => $"@{Name}!={literal}",
                XPathAttributeOperator.Contains => $"contains(@{Name},{literal})",
                XPathAttributeOperator.StartsWith => $"starts-with(@{Name},{literal})",
                _ => $"@{Name}={literal}"
            };
        }
    }
}
