/*
 * A bindable list of ArgumentItem objects that also carries a dictionary of values keyed by name,
 * which ToContext turns into an engine context of parameter variables. Clone copies each item
 * through ArgumentItem.Clone into a new list whose dictionary starts empty.
 */
using VALVINOR.Logic;
using VALVINOR.Properties;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace VALVINOR.Core
{
    public class ExpressionArguments : ObservableCollection<ArgumentItem>, ICloneable, IScriptExpressionContainer
    {
        private Dictionary<string, object> _executedValues = new Dictionary<string, object>();

        public ExpressionArguments()
        {
        }

        public ExpressionArguments(IEnumerable<ArgumentItem> collection) : base(collection)
        {
        }

        public Dictionary<string, object> ExecutedValues
        {
            get { return _executedValues; }
            // Dictionaries compare by reference, so only assigning a different instance raises the
            // notice; editing the current dictionary does not.
            internal set
            {
                if (Equals(ExecutedValues, value))
                {
                    return;
                }

                _executedValues = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ExecutedValues)));
            }
        }

        [IgnoreDataMember]
        public IEnumerable<IScriptExpression> Expressions => this;

        public Engine.Context ToContext()
        {
            var localContext = new Engine.Context();
            foreach (var p in ExecutedValues)
            {
                // Each entry becomes a Parameter named by its key; its type is the value's runtime
                // type, or null when the value is null.
                localContext.Add(p.Key, LocalizedStrings.VariableScope_ScriptName, Engine.Enums.DataElementType.Parameter, p.Value?.GetType(), p.Value, 0, false);
            }

            return localContext;
        }

        public object Clone()
        {
            var destinationList = new ExpressionArguments();
            foreach (var item in this)
                destinationList.Add(item.Clone() as ArgumentItem);
            return destinationList;
        }

        public override string ToString()
        {
            // The text reports only the number of arguments.
            return string.Format(LocalizedStrings.ExpressionArguments_ToString_Format, Count);
        }
    }
}
