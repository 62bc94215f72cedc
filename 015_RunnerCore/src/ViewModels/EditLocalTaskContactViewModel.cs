/*
 * Edits a local task contact in a dialog. The constructor copies the model into reactive
 * properties, and the user edits them or picks icon and project files through the ShowFileDialog
 * interaction. Apply validates the edits, writes them back to the model and raises CloseWindow.
 * Cancel reloads the properties from the model and closes without writing. Two subscriptions
 * redraw the letter icon when the letters or the background index change, but only while no icon
 * file path is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using Runner.Core.Arguments;
using Runner.Core.Contacts.Paths;
using Runner.Core.Contacts.Tasks;
using Runner.Core.Contacts.Visual;
using Runner.Core.Localization;
using Runner.Core.Util;
using SixLabors.ImageSharp;

namespace Runner.Core.ViewModels
{
    public partial class EditLocalTaskContactViewModel : ViewModelBase
    {
        /// <summary>
        /// The contact under edit. Apply changes it in place, and GetModelData reads it back on
        /// cancel.
        /// </summary>
        private readonly LocalTaskContact _model;
        /// <summary>
        /// Names of the contacts, checked by IsNameOccupied to reject duplicate display names.
        /// </summary>
        private readonly List<string> _contactNames;
        /// <summary>
        /// Project paths of the contacts, checked by apply to reject a duplicate project file.
        /// </summary>
        private readonly List<string> _projectPaths;
        private readonly int _displayPathLength = 50;

        /// <summary>
        /// Snapshots taken by GetModelData, so apply runs a duplicate check only for a value that
        /// changed.
        /// </summary>
        public string DisplayNameOld;
        public string ProjectPathOld;

        public EditLocalTaskContactViewModel(LocalTaskContact model,
            List<string> contactNames, List<string> projectPaths)
        {
            _model = model ?? throw new ArgumentNullException(nameof(model));
            _contactNames = contactNames;
            _projectPaths = projectPaths;

            // This runs before the subscriptions exist, so loading the model does not trigger an
            // icon redraw during construction.
            GetModelData();

            ApplyChangesCommand = ReactiveCommand.CreateFromTask(ApplyChangesImpl);
            CancelChangesCommand = ReactiveCommand.CreateFromTask(CancelChangesImpl);
            ChangeIconPathCommand = ReactiveCommand.CreateFromTask(ChooseIconImpl);
            ChangeProjectPathCommand = ReactiveCommand.CreateFromTask(ChooseProjectImpl);

            // WhenAnyValue emits the current value on subscription, so the loaded letters redraw
            // the icon once right away when no icon file is set. Later edits to the letters redraw
            // it again.
            this.WhenAnyValue(x => x.DisplayIconLetters)
                .WhereNotNull()
                .Subscribe(x =>
                {
                    if (string.IsNullOrEmpty(IconPath))
                    {
                        TaskIcon = IconHelper.EditIconSymbols(_model.DisplayStyle, x);
                    }
                });

            // An index of -1 is filtered out, so Colors[x] is never indexed with it. If the model
            // has no letters, they are first derived from the display name so the redrawn
            // background still shows symbols.
            this.WhenAnyValue(x => x.DisplayIconBackgroundIndex)
                .Where(x => x > -1)
                .Subscribe(x =>
                {
                    if (string.IsNullOrEmpty(IconPath))
                    {
                        if (_model.DisplayStyle.IconLetters == null)
                        {
                            _model.DisplayStyle.IconLetters = IconHelper.GetIconSymbols(_model.DisplayStyle.DisplayName);
                        }
                        TaskIcon = IconHelper.EditIconBackground(_model.DisplayStyle, Colors[x]);
                    }
                });
        }

        /// <summary>
        /// A new list comes from IconHelper on each access, and the background index always refers
        /// to a position in it.
        /// </summary>
        private List<Color> Colors => IconHelper.GetListOfColors();

        public DialogResult DialogResult { get; set; } = DialogResult.None;
        public Interaction<Unit, Unit> CloseWindow { get; } = new();
        public Interaction<FileDialogArgs, string> ShowFileDialog { get; } = new();

        public void GetModelData()
        {
            IconPath = _model.DisplayStyle.IconPath;
            ProjectPath = _model.ProjectFilename;
            ProjectPathOld = ProjectPath;
            DisplayName = _model.DisplayStyle.DisplayName;
            DisplayNameOld = DisplayName;
            DisplayIconLetters = _model.DisplayStyle.IconLetters;
            Description = _model.Description;
            LastRunDateTime = _model.LastLaunchDateTime;
            NextRunDateTime = _model.NextLaunchDateTime;
            // Example: a stored background that parses to the color at position 3 gives index 3.
            // An unknown color falls back to the index of the first list entry.
            if (Colors.Contains(Color.Parse(_model.DisplayStyle.IconBackground)))
            {
                DisplayIconBackgroundIndex = Colors.IndexOf(Color.Parse(_model.DisplayStyle.IconBackground));
            }
            else
            {
                DisplayIconBackgroundIndex = Colors.IndexOf(Colors.FirstOrDefault());
            }

            WriteRobotStepsToHistory = _model.WriteRobotStepsToHistory;
            // This is set after the letters and index. On cancel, the subscriptions redraw first,
            // and the model's stored icon then replaces their result.
            TaskIcon = IconHelper.GetIcon(_model.DisplayStyle);
            DisplayProjectPath = PathBuilder.BuildDisplayPath(_model.ProjectFilename, _displayPathLength);
            DisplayIconPath = PathBuilder.BuildDisplayPath(_model.DisplayStyle.IconPath, _displayPathLength);
        }

        public ITaskContact Contact => _model;

        public string IconPath { get; private set; }
        public string ProjectPath { get; private set; }

        [Reactive] public partial byte[] TaskIcon { get; set; }
        [Reactive] public partial string DisplayName { get; set; }
        [Reactive] public partial string DisplayProjectPath { get; set; }
        [Reactive] public partial string DisplayIconPath { get; set; }
        [Reactive] public partial string DisplayIconLetters { get; set; }
        [Reactive] public partial int DisplayIconBackgroundIndex { get; set; }
        [Reactive] public partial bool WriteRobotStepsToHistory { get; set; }
        [Reactive] public partial string ErrorText { get; set; }
        [Reactive] public partial string Description { get; set; }
        [Reactive] public partial DateTime? LastRunDateTime { get; set; }
        [Reactive] public partial DateTime? NextRunDateTime { get; set; }
        public ReactiveCommand<Unit, Unit> ApplyChangesCommand { get; }
        public ReactiveCommand<Unit, Unit> CancelChangesCommand { get; }
        public ReactiveCommand<Unit, Unit> ChangeIconPathCommand { get; }
        public ReactiveCommand<Unit, Unit> ChangeProjectPathCommand { get; }

        /// <summary>
        /// True only when another contact uses the name and it differs from the model's saved name.
        /// Example: renaming "A" to "B" while "B" exists gives true. The comparison is
        /// case-sensitive.
        /// </summary>
        public bool IsNameOccupied
            => _contactNames.Any(x => x == DisplayName) && !DisplayName.Equals(_model.DisplayStyle.DisplayName);

        private async Task ChooseIconImpl()
        {
            var fileDialogArgs = new FileDialogArgs
            {
                FileName = IconPath,
                FileType = DialogArgsFileType.Image,
            };
            var filter = new OpenFileDialogFilter
            {
                FilterName = "Images"
            };
            filter.Extensions.AddRange(PathBuilder.ImageExtensions);
            fileDialogArgs.Filters
                .Add(filter);

            // The dialog result replaces IconPath even when blank. The preview and shown path are
            // updated only for a non-blank result.
            IconPath = await ShowFileDialog.Handle(fileDialogArgs);
            if (!string.IsNullOrWhiteSpace(IconPath))
            {
                TaskIcon = IconHelper.LoadIconFromFile(IconPath);
                DisplayIconPath = PathBuilder.BuildDisplayPath(IconPath, _displayPathLength);
            }
        }

        private async Task ChooseProjectImpl()
        {
            var fileDialogArgs = new FileDialogArgs
            {
                FileName = ProjectPath,
                FileType = DialogArgsFileType.EvvivioProject,
            };
            var filter = new OpenFileDialogFilter
            {
                FilterName = "Projects"
            };
            filter.Extensions.AddRange(PathBuilder.EvvivioProjectExtensions);
            fileDialogArgs.Filters
                .Add(filter);

            // The result is stored and shown as returned. An empty path is rejected later by
            // apply's empty-path check.
            ProjectPath = await ShowFileDialog.Handle(fileDialogArgs);
            DisplayProjectPath = PathBuilder.BuildDisplayPath(ProjectPath, _displayPathLength);
        }

        private async Task CancelChangesImpl()
        {
            // The model was never touched while editing, so reloading from it discards every edit
            // before the window closes.
            DialogResult = DialogResult.Cancel;
            GetModelData();
            await CloseWindow.Handle(Unit.Default);
        }

        private async Task ApplyChangesImpl()
        {
            // Checks run in order and stop at the first failure. The dialog stays open with
            // ErrorText set and DialogResult unchanged.
            if (DisplayName != DisplayNameOld && IsNameOccupied)
            {
                ErrorText = Resources.EditContact_ApplyChanges_NameOccupied;
                return;
            }

            if (string.IsNullOrEmpty(ProjectPath))
            {
                ErrorText = Resources.EditContact_ApplyChanges_EmptyProjectPath;
                return;
            }
            // Keeping the original path skips this check, so it cannot fail on an unchanged path.
            if (ProjectPath != ProjectPathOld && _projectPaths.Any(x => x == ProjectPath))
            {
                ErrorText = Resources.EditContact_ApplyChanges_PathOccupied;
                return;
            }

            // From here on, the model receives every edited field, then the window closes.
            DialogResult = DialogResult.OK;
            _model.DisplayStyle.DisplayName = DisplayName;
            _model.DisplayStyle.IconPath = IconPath;
            _model.ProjectFilename = ProjectPath;
            _model.WriteRobotStepsToHistory = WriteRobotStepsToHistory;
            _model.DisplayStyle.IconLetters = DisplayIconLetters;
            // Stored as the color's string form, which GetModelData parses back with Color.Parse
            // to find the index again.
            _model.DisplayStyle.IconBackground = Colors[DisplayIconBackgroundIndex].ToString();
            _model.Description = Description;
            _model.LastLaunchDateTime = LastRunDateTime;
            _model.NextLaunchDateTime = NextRunDateTime;
            await CloseWindow.Handle(Unit.Default);
        }
    }
}
