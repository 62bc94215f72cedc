/*
 * Wraps its own activity instance and passes most display, tree-rule and drag/delete flags on to
 * it. The step also keeps its own settings: enable state, text, exception handling, retry count
 * and auto-close. Every setting change goes through SetSettingValue, which records the old and new
 * value and raises a root step manipulation event. Only the activity's full name is serialized,
 * and reading it back looks the activity up and clones it. The constructor sets the defaults,
 * clones the activity, picks the default option, builds the default property values and adds the
 * required child steps.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using VALVINOR.BaseActivities;
using VALVINOR.Core;
using VALVINOR.Core.Base;
using VALVINOR.Enums;
using VALVINOR.Properties;

namespace VALVINOR.Logic
{
    [DataContract(Name = "ExecutedStep")]
    [DebuggerDisplay("{Activity.Name,nq}, {Title}")]
    public partial class ExecutableStep : AbstractStep
    {
        #region private fields

        [IgnoreDataMember]
        private bool _disposed;
        /// <summary>
        /// Serialized form of Activity. The getter gives the activity's full name, or null when
        /// there is no activity. The setter looks the activity up by name and stores a clone of it.
        /// </summary>
        [DataMember]
        private string _activityFullName
        {
            get => Activity?.FullName;
            set
            {
                // A name equal to the current one skips the lookup, so the activity instance is
                // not replaced.
                if (string.Equals(_activityFullName, value, StringComparison.Ordinal))
                    return;

                Activity = (Core.ActivityManager.FindActivity(value)).Clone() as Core.Activity;
                RaisePropertyChanged();
            }
        }

        private Core.Activity _activity;
        /// <summary>
        /// Swapping the activity changes every member that reads from it, so each of them is
        /// notified here to refresh bindings.
        /// </summary>
        protected internal Core.Activity Activity
        {
            get { return _activity; }
            protected set
            {
                if (Equals(_activity, value))
                    return;
                _activity = value;
                RaisePropertyChanged(nameof(_activityFullName));
                RaisePropertyChanged(nameof(ActivityName));
                RaisePropertyChanged(nameof(ActivityType));
                RaisePropertyChanged(nameof(GoToTargetId));
                RaisePropertyChanged(nameof(ActivityScreenName));
                RaisePropertyChanged(nameof(Title));
                RaisePropertyChanged(nameof(Representation));
                RaisePropertyChanged(nameof(Properties));
                RaisePropertyChanged(nameof(ParametersOptions));
                RaisePropertyChanged(nameof(StepOptions));
                RaisePropertyChanged(nameof(IsLoop));
                RaisePropertyChanged(nameof(IsManager));
                RaisePropertyChanged(nameof(IsDisplayedAsTree));
                RaisePropertyChanged(nameof(IsTryCatch));
                RaisePropertyChanged(nameof(Icon));
                RaisePropertyChanged(nameof(TipText));
                RaisePropertyChanged(nameof(TipTitle));
                RaisePropertyChanged(nameof(ExpanderEnable));
                RaisePropertyChanged(nameof(PageAdress));
                RaisePropertyChanged(nameof(ImageData));
                RaisePropertyChanged(nameof(ImageKind));
                RaisePropertyChanged(nameof(CanHasChilds));
                RaisePropertyChanged(nameof(IsGptAssisted));
                RaisePropertyChanged(nameof(HaveObjectsToClose));
                RaisePropertyChanged(nameof(AllowedChildren));
                RaisePropertyChanged(nameof(AllowedParents));
                RaisePropertyChanged(nameof(AllowedPrecedingSiblings));
                RaisePropertyChanged(nameof(AllowedSubsequentSiblings));
                RaisePropertyChanged(nameof(CanBeDeleted));
                RaisePropertyChanged(nameof(IsDragable));
                RaisePropertyChanged(nameof(AllowsExceptionHandling));
                RaisePropertyChanged();
            }
        }

        #endregion

        #region activity accessors

        internal string ActivityName => Activity.Name;
        public Type ActivityType => Activity.GetType();

        public string ActivityScreenName => Activity.ScreenName;

        public override string Title
        {
            get
            {
                // Blank or whitespace-only Text falls back to the screen name. For example, Text "
                // " shows the screen name, with a localized deprecated suffix when the activity is
                // deprecated.
                string title = string.IsNullOrWhiteSpace(Text) ? Activity.ScreenName : Text;

                return Activity.Deprecated ? $"{title} ({LocalizedStrings.ExecutableStep_Deprecated})" : title;
            }
        }

        public override string Representation
        {
            get
            {
                // The text depends on SelectedOptionId, so it changes when another option is
                // selected.
                return Activity.GetRepresentation(SelectedOptionId);
            }
        }

        public override IReadOnlyList<Core.Property> Properties => Activity.Properties;

        /// <summary>
        /// Returns a new list, so callers can change it without touching the activity.
        /// </summary>
        public override List<string> ParametersOptions => Activity.OptionList.ToList();

        public override List<Steps.StepOption> StepOptions
        {
            get
            {
                var options = Activity.OptionList;
                // Descriptions are used only if they form a non-empty collection. Otherwise an
                // array of nulls with one entry per option is paired in, so each option gets a
                // null description.
                var optionsDescription = Activity.OptionsDescriptions is ICollection<string> { Count: > 0 } descriptions
                    ? descriptions
                    : new string[Activity.OptionList.Count];
                // Zip stops at the shorter sequence. For example, three options with two
                // descriptions give only two StepOption entries.
                return options.Zip(optionsDescription,
                    (optionName, optionDescription) => new Steps.StepOption(optionName, optionDescription))
                    .ToList();
            }

        }

        public override bool CanHaveBreakPoint => true;

        public override bool IsLoop => Activity.IsLoop;

        public override bool IsManager => Activity.IsManager;

        /// <summary>
        /// Decided by the activity's type rather than by a flag.
        /// </summary>
        public override bool IsTryCatch => Activity is TryCatch;

        public override Uri Icon => Activity.Icon;

        public string TipText => Activity.Description;

        public string TipTitle
        {
            get
            {
                return Activity.Deprecated
                    ? $"{Activity.ScreenName} ({LocalizedStrings.ExecutableStep_Deprecated})"
                    : Activity.ScreenName;
            }
        }

        /// <summary>
        /// True when the description has at least one character.
        /// </summary>
        public bool ExpanderEnable => Activity.Description.Any();

        public string PageAdress => Activity.PageAdress;

        public override byte[] ImageData => Activity.ImageData;

        public ImageKind ImageKind => Activity.ImageKind;

        public override bool CanHasChilds => Activity.CanHasChilds;

        public override bool IsGptAssisted => Activity.IsGptAssisted;

        public override bool HaveObjectsToClose => Activity.HaveObjectsToClose;

        public override ReadOnlyCollection<Type> AllowedChildren => Activity.AllowedChildren;

        public override ReadOnlyCollection<Type> AllowedParents => Activity.AllowedParents;

        public override ReadOnlyCollection<Type> AllowedPrecedingSiblings => Activity.AllowedPrecedingSiblings;

        public override ReadOnlyCollection<Type> AllowedSubsequentSiblings => Activity.AllowedSubsequentSiblings;

        /// <summary>
        /// Steps whose activity is marked NotForUser can be neither deleted nor dragged.
        /// </summary>
        public override bool CanBeDeleted => !Activity.NotForUser;

        public override bool IsDragable => !Activity.NotForUser;

        /// <summary>
        /// Manager activities are always shown as a tree, whatever the activity's own flag says.
        /// </summary>
        public override bool IsDisplayedAsTree => IsManager || Activity.IsDisplayedAsTree;

        public override string GoToTargetId
        {
            get
            {
                // if it's not a goto activity, we are not interested
                if (!ActivityType.IsAssignableTo(typeof(GoToBase)))
                    return null;

                // Takes the first input value flagged as the goto target selector; if there is
                // none, the step has no target.
                var gotoTargetSelectorProperty = InPropertyValues.FirstOrDefault(x => x.Property.IsGoToTargetSelector);
                if (gotoTargetSelectorProperty == null)
                    return null;

                // workaround for GoTo->Target expression + fallback to default if invalid type of value
                if (gotoTargetSelectorProperty.DataType == StepPropertyValueDataType.Expression)
                {
                    // extract Guid from expression and replace expression by extracted value
                    if (gotoTargetSelectorProperty.Expression != null)
                    {
                        // Reading this property changes the stored value. The first GUID-shaped
                        // substring of the expression becomes the plain Value and the expression
                        // is cleared, so later reads skip this branch.
                        var gotoTargetId = GuidRegex().Match(gotoTargetSelectorProperty.Expression).Value;
                        gotoTargetSelectorProperty.Expression = null;
                        gotoTargetSelectorProperty.Value = gotoTargetId;
                    }
                }

                // The cast throws if the stored value is anything other than a string or null.
                return (string)gotoTargetSelectorProperty.Value;
            }
        }

        #endregion

        #region enable states

        /// <summary>
        /// Steps start enabled.
        /// </summary>
        private bool _enableStatus = true;

        [DataMember(IsRequired = false)]
        public bool EnableStatus
        {
            get { return _enableStatus; }
            set
            {
                if (_enableStatus == value)
                    return;
                // SetSettingValue already stores the value and raises the event, so the setter
                // only adds the notifications.
                SetSettingValue(nameof(EnableStatus), value);

                // needed to notify all children about the fact that their effective parent state may have changed
                RaisePropertyChanged(nameof(IsEffectivelyEnabled));
                RaisePropertyChanged();
            }
        }

        public override AbstractStep Parent => base.Parent;

        [IgnoreDataMember]
        public bool IsEffectivelyEnabled
        {
            get
            {
                // Walks up the parent chain. A disabled grandparent makes the parent effectively
                // disabled, and so this step too.
                if (!EnableStatus)
                    return false;

                // A null result, meaning the parent is not an ExecutableStep, counts as enabled.
                if ((Parent as ExecutableStep)?.IsEffectivelyEnabled != false)
                    return true;

                // parent is disabled

                return false;
            }
        }

        #endregion

        #region text

        /// <summary>
        /// Empty by default, so Title shows the activity's screen name.
        /// </summary>
        private string _text = "";

        [DataMember(IsRequired = false)]
        public string Text
        {
            get => _text;
            set
            {
                if (string.Equals(_text, value, StringComparison.Ordinal))
                    return;

                SetSettingValue(nameof(Text), value);

                RaisePropertyChanged(nameof(Title));
                RaisePropertyChanged();
            }
        }

        #endregion

        #region setSettingValue

        /// <summary>
        /// Central setter for every step setting. The event args carry the new value before the
        /// switch. Each case records the old value from its field, then casts and stores the new
        /// one. An unknown name throws ArgumentOutOfRangeException before any event is raised. A
        /// value of the wrong type throws InvalidCastException. After the switch, the root event,
        /// Title and the setting's own notification are raised in that order.
        /// </summary>
        public override void SetSettingValue(string settingName, object value, bool globalEvent = true)
        {
            var eventArgs = new Steps.SettingPropertyChangeEventArgs()
            {
                Step = this,
                SettingName = settingName,
                NewSettingValue = value,
                IsGlobalEvent = globalEvent
            };
            switch (settingName)
            {
                case nameof(EnableStatus):
                    eventArgs.OldSettingValue = _enableStatus;
                    _enableStatus = (bool)value;
                    // needed to notify all children about the fact that their effective parent state may have changed
                    RaisePropertyChanged(nameof(IsEffectivelyEnabled));
                    break;
                case nameof(Text):
                    eventArgs.OldSettingValue = _text;
                    _text = (string)value;
                    break;
                case nameof(ExceptionHandlingMode):
                    eventArgs.OldSettingValue = _exceptionHandlingMode;
                    // RetryCount is notified because its getter depends on the mode.
                    _exceptionHandlingMode = (ExceptionHandlingMode) value;
                    RaisePropertyChanged(nameof(RetryCount));
                    break;
                case nameof(RetryCount):
                    eventArgs.OldSettingValue = _retryCount;
                    // Stored as given; the lower bound of 1 is applied only by the RetryCount
                    // setter.
                    _retryCount = (int)value;
                    break;
                case nameof(AutoCloseMode):
                    eventArgs.OldSettingValue = _autoCloseMode;
                    _autoCloseMode = (AutoCloseMode) value;
                    RaisePropertyChanged(nameof(RetryCount));
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(settingName));

            }
            RaiseRootStepManipulationEvent(this, eventArgs);
            RaisePropertyChanged(nameof(Title));
            RaisePropertyChanged(settingName);
        }

        #endregion

        private int _retryCount;

        private ExceptionHandlingMode _exceptionHandlingMode;

        public bool AllowsExceptionHandling => Activity.AllowsExceptionHandling;

        [DataMember(IsRequired = false)]
        public ExceptionHandlingMode ExceptionHandlingMode
        {
            get { return _exceptionHandlingMode; }
            set
            {
                if (_exceptionHandlingMode == value)
                    return;
                SetSettingValue(nameof(ExceptionHandlingMode), value);
                RaisePropertyChanged(nameof(RetryCount));
                RaisePropertyChanged();
            }
        }

        [DataMember(IsRequired = false)]
        public int RetryCount
        {
            get
            {
                // Outside Retry mode the getter reports -1 but keeps the stored count. For
                // example, a stored 3 reads as -1 under Default and as 3 again after switching to
                // Retry.
                if (ExceptionHandlingMode != ExceptionHandlingMode.Retry)
                    return -1;

                return _retryCount;
            }
            set
            {
                // Compares against the stored field, not the getter, so a hidden count still
                // counts as unchanged.
                if (_retryCount == value)
                    return;

                // Values below 1 are raised to 1. For example, 0 or -5 are stored as 1.
                SetSettingValue(nameof(RetryCount), Math.Max(1, value));
                RaisePropertyChanged();
            }
        }

        private AutoCloseMode _autoCloseMode;

        [DataMember(IsRequired = false)]
        public AutoCloseMode AutoCloseMode
        {
            get { return _autoCloseMode; }
            set
            {
                if (_autoCloseMode == value)
                    return;
                SetSettingValue(nameof(AutoCloseMode), value);
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Both constructors look the activity up in ActivityManager, by type or by full name, and
        /// then delegate.
        /// </summary>
        internal ExecutableStep(Type activityType) : this(Core.ActivityManager.FindActivity(activityType))
        {
        }

        internal ExecutableStep(string activityTypeFullName) : this(Core.ActivityManager.FindActivity(activityTypeFullName))
        {
        }

        internal ExecutableStep(Core.Activity activity)
        {
            ExceptionHandlingMode = ExceptionHandlingMode.Default;
            // Goes through the setter, so the floor of 1 and a setting event apply.
            RetryCount = 1;

            // Each step works on the result of Clone, not on the instance returned by the lookup.
            Activity = activity.Clone() as Core.Activity;
			
            // An option index is set only if the activity has options.
            if (ParametersOptions.Any())
                SelectedOptionId = Activity.DefaultOptionIndex;

            // init default recipe
            PropertyValues.Clear();
            // Builds one default value per activity property, in the order of Properties.
            foreach (var property in Properties)
            {
                var propertyValue = BuildDefalultStepPropertyValue(property);
                PropertyValues.Add(propertyValue);
            }

            addSubordinationRules();
        }

        internal override void Prepare()
        {
            // Looks up the activity again by its current full name and takes a fresh clone before
            // the base preparation runs.
            Activity = ActivityManager.FindActivity(Activity.FullName).Clone() as Core.Activity;
            base.Prepare();
        }

        protected void addSubordinationRules()
        {
            // using ctor withour check, because the check could fail, if the step is from another library version - error would be taken from resourceManager then
            foreach (var childType in Activity.Childs)
            {
                // Each child type becomes a step through StepFactory, so a Comment child becomes a
                // CommentStep.
                UnSafeAdd(new[] { StepFactory.Create(childType) }, true);
            }
        }

        protected override StepPropertyValue BuildDefalultStepPropertyValue(Core.Property property)
        {
            // The default is read by reflection from the activity property with the same name. Out
            // properties get an empty expression instead of a value.
            var defaultValue = ActivityType.GetProperty(property.Name).GetValue(Activity);
            var spv = new StepPropertyValue(property);
            if (property.IsOut)
                spv.Expression = "";
            else
                spv.Value = defaultValue;
            return spv;
        }

        protected override void Dispose(bool disposing)
        {
            // Repeated calls return at once, so base disposal runs once.
            if (_disposed)
                return;

            base.Dispose(disposing);

            if (disposing)
            {
                // Detaches the enable-state relay from the parent.
                if (Parent is ExecutableStep parentStep)
                    SubscribeToParentEvents(parentStep, false);
            }

            _disposed = true;
        }

        [OnDeserialized]
        private void OnDeserialized(StreamingContext c)
        {
            // Ensures the retry count is at least 1 after loading. Outside Retry mode the getter
            // gives -1, so 1 is assigned. The setter skips the write if the field already holds 1.
            RetryCount = Math.Max(1, RetryCount);
        }

        private void SubscribeToParentEvents(ExecutableStep step, bool subscribe)
        {
            // Relays a parent's IsEffectivelyEnabled change as this step's own, so the change
            // travels down the tree.
            void ParentStepPropertyChangedHandler(object? sender, PropertyChangedEventArgs e)
            {
                if (e.PropertyName == nameof(IsEffectivelyEnabled))
                    RaisePropertyChanged(nameof(IsEffectivelyEnabled));
            }

            if (subscribe)
            {
                step.PropertyChanged += ParentStepPropertyChangedHandler;
            }
            else
            {
                step.PropertyChanged -= ParentStepPropertyChangedHandler;
            }
        }

        /// <summary>
        /// Matches a GUID written as 8-4-4-4-12 hex digits, with an optional opening and closing
        /// brace.
        /// </summary>
        [GeneratedRegex("(\\{){0,1}[0-9a-fA-F]{8}\\-[0-9a-fA-F]{4}\\-[0-9a-fA-F]{4}\\-[0-9a-fA-F]{4}\\-[0-9a-fA-F]{12}(\\}){0,1}")]
        private static partial Regex GuidRegex();
    }
}
