/*
 * Tree item for the script tree that turns its data and settings into style pseudo-classes. The
 * DataContext picks one of :comment, :branch or :executable, the view variant picks :strings or
 * :workflow, and IsHovered drives :hovered. OnPropertyChanged applies each change, the constructor
 * applies the starting values, and child containers are created as this same type carrying the
 * parent's variant.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using VALVINOR.Logic;
using Studio.Settings;
using System;
using System.Reactive.Disposables;

namespace Studio.Controls
{
    /// <summary>
    /// Represents a TreeViewItem that is displayed in the <see cref="ScriptTreeView"/>-control.
    /// </summary>
    [PseudoClasses(BranchPseudoClass, CommentPseudoClass, ExecutablePseudoClass, HoveredPseudoClass)]
    public sealed class ScriptTreeViewItem : TreeViewItem
    {
        #region Constructor

        /// <summary>
        /// Sets the pseudo-classes from the starting values directly, because OnPropertyChanged
        /// only reacts to later changes; with no DataContext yet, all three step classes start
        /// cleared, and the item starts as :strings and not hovered.
        /// </summary>
        public ScriptTreeViewItem()
        {
            UpdateScriptViewVariant(ScriptViewVariant);
            UpdateDataContext(DataContext);
            UpdateIsHovered(false);
        }

        #endregion

        #region Variables

        /// <summary>
        /// A direct property keeps the value in the plain field, and SetAndRaise notifies only when
        /// it actually changes; OnPropertyChanged then maps that change onto :strings or :workflow.
        /// </summary>
        public static readonly DirectProperty<ScriptTreeViewItem, ScriptViewVariant> ScriptViewVariantProperty =
            AvaloniaProperty.RegisterDirect<ScriptTreeViewItem, ScriptViewVariant>(nameof(ScriptViewVariant),
                (o) => o.ScriptViewVariant,
                (o, v) => o.ScriptViewVariant = v);

        public static readonly DirectProperty<ScriptTreeViewItem, bool> IsHoveredProperty =
            AvaloniaProperty.RegisterDirect<ScriptTreeViewItem, bool>(nameof(IsHovered), (o) => o.IsHovered, (o, v) => o.IsHovered = v);

        internal const string BranchPseudoClass = ":branch";

        internal const string CommentPseudoClass = ":comment";

        internal const string ExecutablePseudoClass = ":executable";

        internal const string HoveredPseudoClass = ":hovered";

        private bool _isHovered;

        /// <summary>
        /// Strings is both the default and the fallback OnPropertyChanged uses when the new value
        /// arrives as null.
        /// </summary>
        private ScriptViewVariant _scriptViewVariant = ScriptViewVariant.Strings;

        #endregion

        #region Properties

        public ScriptViewVariant ScriptViewVariant
        {
            get
            {
                return this._scriptViewVariant;
            }
            set
            {
                this.SetAndRaise(ScriptViewVariantProperty, ref _scriptViewVariant, value);
            }
        }

        /// <summary>
        /// Returns/sets if the mouse is hovered over the item.
        /// </summary>
        public bool IsHovered
        {
            get
            {
                return this._isHovered;
            }
            set
            {
                this.SetAndRaise(IsHoveredProperty, ref _isHovered, value);
            }
        }

        /// <summary>
        /// Makes the item pick up the TreeViewItem theme and styles instead of ones keyed on this
        /// subclass.
        /// </summary>
        protected override Type StyleKeyOverride => typeof(TreeViewItem);

        #endregion

        #region Functions

        #region Overrides

        /// <summary>
        /// Each child container is built as this type and copies the parent's current variant once,
        /// when it is created; this code does not pass a later change of the parent's variant on to
        /// containers that already exist.
        /// </summary>
        protected override Control CreateContainerForItemOverride(object item, int index, object? recycleKey)
        {
            return new ScriptTreeViewItem()
            {
                ScriptViewVariant = this.ScriptViewVariant
            };
        }

        protected override bool NeedsContainerOverride(object? item, int index, out object? recycleKey)
        {
            // Asks for a new container unless the item is already a ScriptTreeViewItem, in which
            // case the item serves as its own container.
            return NeedsContainer<ScriptTreeViewItem>(item, out recycleKey);
        }

        protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
        {
            base.OnPropertyChanged(change);
            if (change.Property == ScriptViewVariantProperty)
            {
                this.UpdateScriptViewVariant((ScriptViewVariant)(change.NewValue ?? ScriptViewVariant.Strings));
            }
            else if (change.Property == StyledElement.DataContextProperty)
            {
                this.UpdateDataContext(change.NewValue);
            }
            else if (change.Property == IsHoveredProperty)
            {
                UpdateIsHovered((bool)(change.NewValue ?? false));
            }
        }

        /// <summary>
        /// Exactly one of the two classes is on: Strings gives :strings, and any other variant
        /// gives :workflow.
        /// </summary>
        private void UpdateScriptViewVariant(ScriptViewVariant variant)
        {
            PseudoClasses.Set(":strings", variant == ScriptViewVariant.Strings);
            PseudoClasses.Set(":workflow", variant != ScriptViewVariant.Strings);
        }

        private void UpdateDataContext(object? dataContext)
        {
            // Clearing all three first matters when the container is reused for another item, so a
            // class left from the previous data context cannot linger.
            PseudoClasses.Set(CommentPseudoClass, false);
            PseudoClasses.Set(BranchPseudoClass, false);
            PseudoClasses.Set(ExecutablePseudoClass, false);
            // Example: an ExecutableStep whose IsDisplayedAsTree is true ends with only :branch
            // set, while null or any data that is neither a CommentStep nor an ExecutableStep ends
            // with none of the three.
            switch (dataContext)
            {
                case CommentStep:
                    PseudoClasses.Set(CommentPseudoClass, true);
                    break;
                case ExecutableStep step:
                    if (step.IsDisplayedAsTree)
                    {
                        PseudoClasses.Set(BranchPseudoClass, true);
                    }
                    else
                    {
                        PseudoClasses.Set(ExecutablePseudoClass, true);
                    }
                    break;
            }
        }

        private void UpdateIsHovered(bool isHovered)
        {
            PseudoClasses.Set(HoveredPseudoClass, isHovered);
        }

        #endregion

        #endregion
    }
}
