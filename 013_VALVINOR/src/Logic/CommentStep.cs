/*
 * A step that is never executed and only holds editable text and a collapsed flag. It has no
 * properties and cannot take a breakpoint. Setting Text goes through SetSettingValue, which stores
 * the string, raises a root step manipulation event with the old and new text, and then notifies
 * bindings. Before deserialization the text is reset to the localized default, so an input that
 * has no Text member keeps that default.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.Serialization;
using VALVINOR.Properties;
namespace VALVINOR.Logic
{
    [DataContract(Name = "CommentStep")]
    [DebuggerDisplay("{Text,nq}")]
    public class CommentStep : AbstractStep
    {
        public override bool CanHaveBreakPoint => false;

        /// <summary>
        /// A new empty read-only list is built on every read.
        /// </summary>
        public override IReadOnlyList<Core.Property> Properties => new List<Core.Property>().AsReadOnly();

        public override bool IsExecutable => false;

        private bool _isCollapsed;
        [DataMember(IsRequired = false)]
        public bool IsCollapsed
        {
            get { return _isCollapsed; }
            set
            {
                // Setting the same value again raises no change notification.
                if (_isCollapsed == value)
                    return;
                _isCollapsed = value;
                RaisePropertyChanged();
            }
        }

        private string _commentText = LocalizedStrings.CommentStep_Text_DefaultValue;

        [OnDeserializing]
        private void SetDefaultTextOnDeserializing(StreamingContext context)
        {
            _commentText = LocalizedStrings.CommentStep_Text_DefaultValue;
        }

        /// <summary>
        /// Every write path goes through this property, so the ordinal equality guard and both
        /// notifications apply however Text is changed.
        /// </summary>
        private string _text
        {
            get { return _commentText; }
            set
            {
                if (string.Equals(_commentText, value, StringComparison.Ordinal))
                    return;
                _commentText = value;
                RaisePropertyChanged(nameof(Text));
                RaisePropertyChanged(nameof(_text));
            }
        }

        [DataMember(IsRequired = false)]
        public string Text
        {
            get => _text;
            set
            {
                // This check runs before SetSettingValue, so assigning identical text raises no
                // manipulation event.
                if (string.Equals(Text, value, StringComparison.Ordinal))
                    return;

                SetSettingValue(nameof(Text), value);
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Only "Text" stores a value and raises an event. Any other name just raises
        /// PropertyChanged for that name. withEvent is passed on as IsGlobalEvent.
        /// </summary>
        public override void SetSettingValue(string settingName, object value, bool withEvent = true)
        {
            switch (settingName)
            {
                case nameof(Text):
                    var oldText = _text;
                    // The cast accepts null but throws for any value that is not a string.
                    _text = (string)value;
                    RaiseRootStepManipulationEvent(this, new Steps.SettingPropertyChangeEventArgs()
                    {
                        Step = this,
                        SettingName = nameof(Text),
                        OldSettingValue = oldText,
                        NewSettingValue = value,
                        IsGlobalEvent = withEvent
                    });
                    break;
            }
            RaisePropertyChanged(settingName);
        }
    }
}
