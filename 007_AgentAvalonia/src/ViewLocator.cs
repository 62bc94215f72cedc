using System;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using ReactiveUI;

namespace Agent.Avalonia
{
    /// <summary>
    /// Shows a view model through its view: Agent.ViewModels.XViewModel through Agent.Avalonia.Views.XView.
    /// </summary>
    public class ViewLocator : IDataTemplate
    {
        public Control? Build(object? data)
        {
            var name = typeof(ViewLocator).Namespace + ".Views." + data!.GetType().Name.Replace("ViewModel", "View", StringComparison.Ordinal);
            var type = Type.GetType(name);

            return type != null
                ? (Control)Activator.CreateInstance(type)!
                : new TextBlock { Text = "Not Found: " + name };
        }

        public bool Match(object? data) => data is ReactiveObject;
    }
}
