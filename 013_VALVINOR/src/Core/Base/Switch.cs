using VALVINOR.Core.Attributes;
using VALVINOR.Engine.ControlActions;
using VALVINOR.Properties;

namespace VALVINOR.Core.Base
{
    /// <summary>
    /// The switch action.
    /// </summary>
    [LocalizableScreenName(nameof(LocalizedStrings.Activities_Switch_ScreenName), typeof(LocalizedStrings))]
    [LocalizableRepresentation(nameof(LocalizedStrings.Activities_Switch_Representation), typeof(LocalizedStrings))]
    [LocalizableDescription(nameof(LocalizedStrings.Activities_Switch_Description), typeof(LocalizedStrings))]
    [LocalizablePath(nameof(LocalizedStrings.Activities_Switch_Path), typeof(LocalizedStrings))]
    [Image(typeof(Switch), "VALVINOR.BaseActivities.Icons.switch.svg")]
    [CanHasChilds(typeof(Case), typeof(DefaultCase))]
    [Childs(typeof(DefaultCase))]
    [DisplayAsTree(true)]
    public sealed class Switch : Activity
    {
        #region Properties

        /// <summary>
        /// The expression switch.
        /// </summary>
        [LocalizableScreenName(nameof(LocalizedStrings.Activities_Switch_Expression_ScreenName))]
        [LocalizableDescription(nameof(LocalizedStrings.Activities_Switch_Expression_Description))]
        [IsRequired(true)]
        public object Expression { get; set; }
        #endregion

        #region Methods

        /// <inheritdoc/>
        public override void Execute(int? optionID)
        {
        }

        /// <inheritdoc/>
        public override ControlAction Next() => ControlAction.Branch<Case, DefaultCase>(Expression);

        #endregion
    }
}
