/*
 * User control that shows the variables of a Context in a tree. Setting Context rebuilds the tree
 * items from VariableTree.CreateFromContext, so the named TreeView must already have been found by
 * InitializeComponent.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Metadata;
using VALVINOR.Engine;
using Studio.Assistive;
using Studio.Assistive.Items;

namespace Studio.Controls
{
    public partial class VariablesControl : UserControl
    {
        #region Constructor

        public VariablesControl()
        {
            this.InitializeComponent();
        }

        #endregion

        #region Variables

        internal TreeView? actualTreeView;

        #endregion

        #region Properties

        public static readonly StyledProperty<Context?> ContextProperty =
            AvaloniaProperty.Register<VariablesControl, Context?>(nameof(Context));

        public Context? Context
        {
            get
            {
                return GetValue(ContextProperty);
            }
            set
            {
                SetValue(ContextProperty, value);
            }
        }

        #endregion

        #region Functions

        /// <summary>
        /// With loadXaml false the XAML is not loaded, but the name lookup still runs, so
        /// actualTreeView stays null unless the name scope already holds it.
        /// </summary>
        public void InitializeComponent(bool loadXaml = true)
        {
            if (loadXaml)
            {
                AvaloniaXamlLoader.Load(this);
            }
            this.actualTreeView = this.FindNameScope()?.Find<TreeView>("actualTreeView");
        }

        /// <summary>
        /// Relies on actualTreeView having been found; when Context becomes null, the previous
        /// items stay in place.
        /// </summary>
        private void UpdateTree()
        {
            if (this.Context != null)
            {
                this.actualTreeView!.ItemsSource = VariableTree.CreateFromContext(this.Context, true).Items;
            }
        }

        protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
        {
            base.OnPropertyChanged(change);
            if (change.Property == ContextProperty)
            {
                if (change.NewValue is Context context)
                {
                    this.Context = context;
                }
                UpdateTree();
            }
        }

        #endregion
    }
}
