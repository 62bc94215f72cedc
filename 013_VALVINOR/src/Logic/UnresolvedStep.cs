/*
 * Placeholder step that always reports errors, has no properties and rejects every setting change
 * with NotSupportedException. It keeps its parent in its own field and raises a change
 * notification only when a different parent is assigned.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using VALVINOR.Core;
namespace VALVINOR.Logic
{
    [DataContract(Name = "UnresolvedStep")]
    public class UnresolvedStep : AbstractStep
    {
        public override IReadOnlyList<Core.Property> Properties => Array.Empty<Core.Property>();

        private AbstractStep _parent;
        public override void SetSettingValue(string settingName, object value, bool globalEvent = true)
        {
            throw new NotSupportedException();
        }

        public override AbstractStep Parent
        {
            get
            {
                return _parent;
            }
            protected set
            {
                if (Equals(_parent, value))
                    return;
                _parent = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Always true, so this step is never free of errors.
        /// </summary>
        public override bool HaveErrors => true;

    }
}
