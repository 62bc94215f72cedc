/*
 * Shows the context variables in a grid and lets the user inspect or edit them. On activation it
 * binds the view model's variable list to the grid and answers the object-explorer interaction by
 * opening a browser window for the chosen variable. When a code editor loses focus, its text is
 * compared with the variable's current value. If they differ, the text is run as an assignment
 * through the engine, using the view model's namespaces and context. Compilation errors are
 * reported in a message box.
 */
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.ReactiveUI;
using VALVINOR;
using Engine = VALVINOR.Engine;
using CodeContractor.Exceptions;
using ReactiveUI;
using Studio.Controls.Editors;
using Studio.Helpers;
using Studio.Localization;
using Studio.ViewModels.ProjectScreen.Panels;
using Studio.ViewModels.ProjectScreen.Tools;
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace Studio.Views.ProjectScreen.Panels
{
    public partial class ContextVariablesPanelView : ReactiveUserControl<ContextVariablesPanelViewModel>
    {
        public ContextVariablesPanelView()
        {
            InitializeComponent();

            // Both bindings are tied to the activation disposable, so they are released on
            // deactivation and are not stacked on the next activation.
            this.WhenActivated(d =>
            {
                this
                    .OneWayBind(ViewModel, vm => vm.Variables, v => v.VariablesDataGrid.ItemsSource)
                    .DisposeWith(d);
                
                this
                    .BindInteraction(ViewModel.ShowObjectExporer, 
                                     interaction =>
                    {
                        var variable = interaction.Input;
                        var window =  ObjectBrowserWindowCreator.Create(
                                          new ObjectExplorerViewModel(variable.Value), 
                                          this.GetWindow());                        

                        // The title is the variable name followed by its type representation in
                        // parentheses.
                        window.Title = variable.Name + " (" + variable.Type.Representation() + ")";    
                        window.Show(this.GetWindow());

    
                        // The output is set before returning so that the view model's handle call
                        // receives a result.
                        interaction.SetOutput(Unit.Default);
                        return Observable.Return(Unit.Default);
                    })
                    .DisposeWith(d);
            });
        }
        
        private void OnCodeEditorFocusLost(object sender, RoutedEventArgs e)
        {
            var editor = (CodeEditor)sender;

            if (editor.DataContext is ContextVariableViewModel variable && 
                editor.Text is not null)
            {
                // A null value yields null, which never equals the non-null text, so any text
                // entered for a null variable is assigned. Text equal to the value's string form
                // is not run again.
                if (variable.Value?.ToString() != editor.Text)
                {
                    TryEnterValue(editor, variable);
                }
            }
        }


        private void TryEnterValue(CodeEditor editor, ContextVariableViewModel variable)
        {
            try
            {
                // Only CompilationException is caught here, and any other exception from the
                // engine propagates to the focus-lost handler.
                EnterValue(editor, variable);    
            }
            catch (CompilationException ex)
            {
                MessageBoxes.ShowErrorAsync(this.GetWindow(), 
                                            ex.Message, 
                                            Messages.MessageBox_WrongInput_Caption);
            }
        }

        private void EnterValue(CodeEditor editor, ContextVariableViewModel variable)
        {
            // The editor text is inserted verbatim as the right-hand side. For a variable named
            // foo with the text 23, the code "foo = 23" is executed against ViewModel.Context.
            Engine.Coder.ExecuteExpression(
                $"{variable.Name} = {editor.Text}", // We use variable name here instead of Context Property to achieve \
                                                    // Format like Context.foo = 23;
                ViewModel.Namespaces,
                ViewModel.Context,
                null);
        }
    }
}
