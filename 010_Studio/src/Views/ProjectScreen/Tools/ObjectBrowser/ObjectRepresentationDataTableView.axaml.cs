/*
 * Shows a DataTable from the view model in a grid and exports it to a CSV file on request. While
 * the view is active, two subscriptions watch ObjectToRepresent: one writes a column and row count
 * summary into CountTextBlock, the other rebuilds the grid. Values that are not a DataTable are
 * filtered out, so both keep their previous contents.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.ReactiveUI;
using Studio.Helpers;
using Studio.Localization;
using Studio.ViewModels.ProjectScreen.Tools;
using ReactiveUI;
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Avalonia.Data;
using Avalonia.Platform.Storage;
using System.Data;

namespace Studio.Views.ProjectScreen.Tools.ObjectBrowser
{
    [ViewContract("ObjectDataTableRepresentation")]
    public partial class ObjectRepresentationDataTableView : ReactiveUserControl<ObjectRepresentationViewModel>
    {
        /// <summary>
        /// Only the count text uses this cap: 250 rows shows 100 as the third number, and 40 rows
        /// shows 40.
        /// </summary>
        const int maxCountVisibleElements = 100;
        public ObjectRepresentationDataTableView()
        {
            this.InitializeComponent();

            // Both subscriptions are added to d, so they are disposed when the view deactivates.
            this.WhenActivated(d =>
            {
                this.WhenAnyValue(v => v.ViewModel.ObjectToRepresent)
                .OfType<DataTable>()
                .Select(dt => string.Format(
                    UIElements.ContextDetailWindow_DataTableCount_Format,
                    dt.Columns.Count,
                    dt.Rows.Count,
                    dt.Rows.Count >= maxCountVisibleElements ? maxCountVisibleElements : dt.Rows.Count)
                )
                .BindTo(this, v => v.CountTextBlock.Text)
                .DisposeWith(d);

                this.WhenAnyValue(v => v.ViewModel.ObjectToRepresent)
                .OfType<DataTable>()
                .Subscribe(dt => UpdateDataGrid(dt))
                .DisposeWith(d);
            });
        }

        private void UpdateDataGrid(DataTable Data)
        {
            var columns = Data.Columns;
            // Clearing first stops columns from a previously shown table from staying in the grid.
            this.DataGrid.Columns.Clear();
            for (var i = 0; i < columns.Count; i++)
            {
                // Column i binds by position to index i of each DataRowView's Row.ItemArray.
                this.DataGrid.Columns.Add(new DataGridTextColumn
                {
                    Header = columns[i].ColumnName,
                    Binding = new Avalonia.Data.Binding($"Row.ItemArray[{i}]")
                });
            }
            this.DataGrid.ItemsSource = Data.DefaultView;
        }

        public async void ExportCSVButton_Click(object sender, RoutedEventArgs args)
        {
            // The export re-reads the current object when clicked.
            if (this.ViewModel.ObjectToRepresent is not DataTable Data)
            {
                return;
            }

            var options = new FilePickerSaveOptions
            {
                SuggestedFileName = UIElements.DataTableEdiror_Export_FileNameSample,
                DefaultExtension = UIElements.DataTableEdiror_Export_FileExtension,
                ShowOverwritePrompt = true
            };

            var result = await this.GetWindow().StorageProvider.SaveFilePickerAsync(options);
            if (result is null)
            {
                return;
            }
            // Uses the local path when there is one, otherwise the picked item's name. An empty
            // result saves nothing.
            var fileName = result.TryGetLocalPath() ?? result.Name;
            if (string.IsNullOrEmpty(fileName))
            {
                return;
            }
            CsvFileCreator.SaveDataTableInFile(Data, fileName);
        }
    }
}
