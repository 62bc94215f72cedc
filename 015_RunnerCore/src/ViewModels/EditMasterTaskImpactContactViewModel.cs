/*
 * Lets a dialog edit a MasterTaskImpactContact's display name, icon letters, background color,
 * icon file and description. The constructor copies the contact's values into reactive properties
 * through GetModelData, creates the commands, and subscribes to letter and background changes so
 * the preview TaskIcon is rebuilt while no icon file is set. Apply checks the name against the
 * names loaded from the repository, writes the values back into Contact and closes through the
 * CloseWindow interaction. Cancel reloads the values from Contact and closes. Reset sets the
 * default unique name and remembers it, so that Apply can clear NameWasChangedByUser.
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
using Runner.Core.Contacts;
using Runner.Core.Contacts.Impacts;
using Runner.Core.Contacts.Paths;
using Runner.Core.Contacts.Repositories;
using Runner.Core.Contacts.Validation;
using Runner.Core.Contacts.Visual;
using Runner.Core.Localization;
using Runner.Core.Util;

using SixLabors.ImageSharp;

namespace Runner.Core.ViewModels;
#pragma warning disable CA1822
public sealed partial class EditMasterTaskImpactContactViewModel : ViewModelBase
{
    /// <summary>
    /// Display names of all contacts, read once in the constructor. They are used for the occupancy
    /// check and to compute the default unique name.
    /// </summary>
    private readonly List<string> _contactNames;
    /// <summary>
    /// A fresh palette is fetched on every access. DisplayIconBackgroundIndex indexes into it, so
    /// the palette order must stay the same between calls.
    /// </summary>
    private List<Color> Colors => IconHelper.GetListOfColors();

    /// <summary>
    /// Основной конструктор. Создаёт вторичное представление контакта, редактирование которого происходит в данной модели представления.
    /// </summary>
    /// <param name="contact"></param>
    /// <param name="contactRepository">База данных нужна для получения стёртого в случае удаления контакта</param>
    public EditMasterTaskImpactContactViewModel(MasterTaskImpactContact contact, IContactRepository contactRepository)
    {
        Contact = contact;
        CloseWindow = new Interaction<Unit, Unit>();
        ShowFileDialog = new Interaction<FileDialogArgs, string>();
        _contactNames = contactRepository.GetContactDisplayNames();
        _defaultUniqueDisplayName = null;


        // Инициализация модели представления
        GetModelData();

        ApplyChangesCommand = ReactiveCommand.CreateFromTask(ApplyChangesImpl);

        CancelChangesCommand = ReactiveCommand.CreateFromTask(CancelChangesImpl);
        ChangeIconPathCommand = ReactiveCommand.CreateFromTask(ChooseIconImpl);

        // Reset is enabled only when the master task name is not blank and the current name
        // differs from the computed default. For example, if the default is "Task 2" and
        // DisplayName is "Task 2", the button stays disabled.
        CanResetDisplayName = this.WhenAnyValue(x => x.DisplayName)
            .Select(name =>
            {
                return
                !string.IsNullOrWhiteSpace(Contact.TaskNameOnMaster)
                && name != ContactHelper.GetDefaultUniqueDisplayName(Contact.TaskNameOnMaster,
                    _contactNames, false);
            });

        ResetDisplayNameCommand = ReactiveCommand.Create(ResetDisplayName, CanResetDisplayName);

        // Events 

        // Смена иконки при ручном редактировании символов
        this.WhenAnyValue(x => x.DisplayIconLetters).
            Subscribe(x =>
            {
                // A chosen icon file takes precedence, so editing the letters leaves the file
                // preview unchanged.
                if (string.IsNullOrEmpty(IconPath))
                {
                    TaskIcon = IconHelper.EditIconSymbols(Contact.DisplayStyle, x);
                }
            });

        // Смена иконки при выборе из списка
        this.WhenAnyValue(x => x.DisplayIconBackgroundIndex).Where(static x => x > -1).
            Subscribe(x =>
            {
                if (string.IsNullOrEmpty(IconPath))
                {
                    // Writes into Contact.DisplayStyle directly, giving letters derived from the
                    // display name when none are set yet, because the background is drawn together
                    // with the letters.
                    Contact.DisplayStyle.IconLetters ??= IconHelper.GetIconSymbols(Contact.DisplayStyle.DisplayName);

                    // x is an index into the palette. Negative values such as a missing IndexOf
                    // result are filtered out above.
                    TaskIcon = IconHelper.EditIconBackground(Contact.DisplayStyle, Colors[x]);
                }
            });
    }

    public MasterTaskImpactContact Contact { get; }

    public DialogResult DialogResult { get; set; }

    // Команды
    public ReactiveCommand<Unit, Unit> ApplyChangesCommand { get; }
    public ReactiveCommand<Unit, Unit> CancelChangesCommand { get; }
    public ReactiveCommand<Unit, Unit> ChangeIconPathCommand { get; }

    public ReactiveCommand<Unit, Unit> ResetDisplayNameCommand { get; }

    #region Параметры, настраиваемые в окне
    [Reactive]
    public partial string? DisplayName { get; set; }

    /// <summary>
    /// Имя, которое было в контакте до открытия окна изменения настроек контакта. На против, <see cref="DisplayName"/> постоянно обновляется, поэтому сравнения невозможны
    /// </summary>
    public string? DisplayNameOld { get; set; }

    /// <summary>
    /// Индекс в списке, представленном в окошке UI 
    /// </summary>
    [Reactive]
    public partial int DisplayIconBackgroundIndex { get; set; }

    [Reactive]
    public partial string? DisplayIconLetters { get; set; }

    /// <summary>
    /// Свойство не влияет на обновление иконки. Создано для хранения пути к файлу в случае установки иконки через файл пользователем. Игнорируется при обработке контакта в плагине
    /// </summary>
    public string? IconPath { get; private set; }
    [Reactive]
    public partial string? Description { get; set; }

    [Reactive]
    public partial string? ErrorText { get; set; }

    /// <summary>
    /// Отображается в окошке и в будущим это значение не важно. Значение может быть изменено в любой момент
    /// </summary>
    [Reactive]
    public partial byte[]? TaskIcon { get; set; }
    #endregion

    public Interaction<Unit, Unit> CloseWindow { get; }
    public Interaction<FileDialogArgs, string> ShowFileDialog { get; }
    /// <summary>
    /// True only when some contact already has this name and it is not this contact's stored name.
    /// With names ["A","B"] and stored name "A", "A" gives false and "B" gives true.
    /// </summary>
    public bool IsNameOccupied
    {
        get =>
             _contactNames.Any(x => x == DisplayName)
        && !DisplayName.Equals(Contact.DisplayStyle.DisplayName);
    }

    private IObservable<bool> CanResetDisplayName { get; }

    /// <summary>
    /// Получение данных пользователя из Смежного представления
    /// </summary>
    private void GetModelData()
    {
        // Also called by Cancel, so it must restore every edited field from the contact.
        IconPath = Contact.DisplayStyle.IconPath;
        DisplayName = Contact.DisplayStyle.DisplayName;
        DisplayNameOld = DisplayName;
        DisplayIconLetters = Contact.DisplayStyle.IconLetters;
        Description = Contact.Description;

        // A stored background that is not in the palette falls back to the index of the first
        // palette color.
        if (Colors.Contains(Color.Parse(Contact.DisplayStyle.IconBackground)))
        {
            DisplayIconBackgroundIndex = Colors.IndexOf(Color.Parse(Contact.DisplayStyle.IconBackground));
        }
        else
        {
            DisplayIconBackgroundIndex = Colors.IndexOf(Colors.FirstOrDefault());
        }

        // Set last, so the icon built from the full style replaces any preview the property
        // setters above produced through the subscriptions.
        TaskIcon = IconHelper.GetIcon(Contact.DisplayStyle);
    }

    private async Task ChooseIconImpl()
    {
        // Pre-fills the dialog with the current icon file.
        FileDialogArgs args = new()
        {
            FileName = IconPath,
            FileType = DialogArgsFileType.Image,
        };

        var filter = new OpenFileDialogFilter { FilterName = "Images" };
        filter.Extensions.AddRange(PathBuilder.ImageExtensions);

        args.Filters.Add(filter);

        // The dialog result replaces IconPath even when blank. In that case TaskIcon stays as it
        // was, and later letter or background edits rebuild the preview again.
        IconPath = await ShowFileDialog.Handle(args);
        if (!string.IsNullOrWhiteSpace(IconPath))
        {
            TaskIcon = IconHelper.LoadIconFromFile(IconPath);
        }
    }

    private async Task CancelChangesImpl()
    {
        // DialogResult is set before the window closes, so the caller can read it after the
        // interaction returns.
        DialogResult = DialogResult.Canceled;

        GetModelData();

        await CloseWindow.Handle(Unit.Default);
    }

    private async Task ApplyChangesImpl()
    {
        // Occupancy is checked only when the name changed since the window opened. On failure the
        // window stays open and DialogResult is not touched.
        if (DisplayName != DisplayNameOld && IsNameOccupied)
        {
            ErrorText = Resources.EditContact_ApplyChanges_NameOccupied;
            return;
        }

        DialogResult = DialogResult.Applied;

        // Choosing the reset default clears the user-changed flag. Otherwise the flag only ever
        // turns on: with the flag false, "A" renamed to "B" sets it true, and it stays true on
        // later applies.
        if (_defaultUniqueDisplayName is not null && DisplayName == _defaultUniqueDisplayName)
        {
            Contact.NameWasChangedByUser = false;
        }
        else
        {
            Contact.NameWasChangedByUser = Contact.NameWasChangedByUser || Contact.DisplayStyle.DisplayName != DisplayName;
        }

        Contact.DisplayStyle.DisplayName = DisplayName;

        Contact.DisplayStyle.IconPath = IconPath;
        Contact.DisplayStyle.IconLetters = DisplayIconLetters;
        // Stores the string form of the palette color at the selected index.
        Contact.DisplayStyle.IconBackground = Colors[DisplayIconBackgroundIndex].ToString();
        Contact.Description = Description;

        await CloseWindow.Handle(Unit.Default);
    }

    /// <summary>
    /// Assigned only by ResetDisplayName and compared in ApplyChangesImpl.
    /// </summary>
    private string? _defaultUniqueDisplayName;

    private void ResetDisplayName()
    {
        _defaultUniqueDisplayName = ContactHelper.GetDefaultUniqueDisplayName(Contact.TaskNameOnMaster, _contactNames, true);
        DisplayName = _defaultUniqueDisplayName;
    }
}
#pragma warning restore CA1822 // Пометьте члены как статические
