/*
 * Backs an edit dialog for one master connection contact, either wrapping an existing contact or
 * building an empty one when none is passed. The reactive properties hold the working copy of the
 * contact's fields. The Apply command writes them back into the contact, encrypting the password,
 * while Cancel reloads them from the contact; both then raise CloseWindow for the view to handle.
 * The test command opens a connection and compares the reported master version with the runner's
 * required API version.
 */
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Threading.Tasks;
using MasterApiVersions;
using ObsaNex.MasterConnection.MasterConnectors;
using Runner.Core.Contacts.Connections;
using Runner.Core.Contacts.Visual;
using Runner.Core.Localization;
using Runner.Core.Util;

namespace Runner.Core.ViewModels;

public partial class EditMasterConnectionViewModel : ViewModelBase
{
    /// <summary>
    /// These four Old fields hold the values loaded from the contact; nothing in this class reads
    /// them afterwards.
    /// </summary>
    public string DisplayNameOld;
    public string LoginOld;
    public string PasswordOld;
    public string AddressOld;
    /// <summary>
    /// Set only for a new contact, to an empty array.
    /// </summary>
    public byte[] PasswordHash;

    private MasterConnectionContact _model;
    private readonly List<string> _contactNames;
    /// <summary>
    /// Written by CheckConnection, even when the connection fails, and then read by
    /// TestConnectionImpl.
    /// </summary>
    private string? _masterVersion;

    /// <summary>
    /// Handled by the view to close the window once DialogResult has been set.
    /// </summary>
    public Interaction<Unit, Unit> CloseWindow { get; } = new();
    public DialogResult DialogResult { get; set; } = DialogResult.Unsuccessful;

    public ReactiveCommand<Unit, Unit> ApplyChangesCommand { get; }
    public ReactiveCommand<Unit, Unit> CancelChangesCommand { get; }
    public ReactiveCommand<Unit, Unit> ConnectionTestCommand { get; }
    
    public IConnectionContact Contact => _model;
    public bool IsNewMasterConnection { get; set; } = false;

    #region Visual properties

    [Reactive]
    public partial string DisplayName { get; set; }
    [Reactive]
    public partial string Address { get; set; }
    [Reactive]
    public partial string Login { get; set; }
    [Reactive]
    public partial string Password { get; set; }
    [Reactive]
    public partial string? MasterVersionText { get; set; }
    [Reactive]
    public partial string ConnectionTestText { get; set; }
    [Reactive]
    public partial bool IsSuccessfulConnection { get; set; }
    [Reactive]
    public partial bool IsMasterVersionOk { get; set; }
    [Reactive]
    public partial bool AutoConnect { get; set; }
    [Reactive]
    public partial bool ConnectionTestSuccess { get; set; } = false;
    
    #endregion
    
    public EditMasterConnectionViewModel(
        MasterConnectionContact? model, 
        List<string> contactNames)
    {
        _contactNames = contactNames;
        // A null model means a new connection, so an empty contact is created instead of loading
        // values.
        if (model is not null)
        {
            _model = model;
            IsNewMasterConnection = false;
            GetModelData();
        }
        else 
        {
            IsNewMasterConnection = true;
            CreateModelData();
        }
        
        // These commands deliver their results on the UI thread, because they set properties that
        // are bound to the view.
        ApplyChangesCommand = ReactiveCommand.Create(ApplyChangesImpl, outputScheduler: RxApp.MainThreadScheduler);
        CancelChangesCommand = ReactiveCommand.Create(CancelChangesImpl, outputScheduler: RxApp.MainThreadScheduler);
        ConnectionTestCommand = ReactiveCommand.CreateFromTask(TestConnectionImpl, outputScheduler: RxApp.MainThreadScheduler);
    }

    #region Methods
    
    public void GetModelData()
    {
        DisplayName = _model.DisplayStyle.DisplayName;
        DisplayNameOld = DisplayName;
        Address = _model.Address;
        AddressOld = Address;
        Login = _model.Login;
        LoginOld = Login;
        // The contact stores only the encrypted password, so it is decrypted for editing here.
        Password = MasterPasswordEncryption.DecryptPassword(_model.PasswordHash);
        PasswordOld = Password;
        AutoConnect = _model.AutoConnect;
    }

    private void CreateModelData()
    {
        _model = new MasterConnectionContact
        {
            DisplayStyle = new DisplayStyle()
        };
        // Chained assignment gives the model, the Old fields and the bound properties the same
        // empty value.
        _model.DisplayStyle.DisplayName = DisplayNameOld = DisplayName = string.Empty;
        _model.Address = AddressOld = Address = string.Empty;
        _model.Login = LoginOld = Login = string.Empty;
        _model.PasswordHash = PasswordHash = Array.Empty<byte>();
        _model.AutoConnect = AutoConnect = false;
    }
    
    /// <summary>
    /// Returns true only if connect, version query and disconnect all succeed; any exception yields
    /// false.
    /// </summary>
    private async Task<bool> CheckConnection()
    {
        MasterConnector? masterConnector = null;
        try
        {
            var addressCorrect = Address.EndsWith('/') ? Address : Address + "/";
            masterConnector = new MasterConnector(new Uri(addressCorrect), Login, Password);
            await masterConnector.ConnectAsync();
            _masterVersion = await masterConnector.GetMasterVersionAsync();
            await masterConnector.DisconnectAsync();
            return true;
        }
        catch (Exception ex)
        {
            // If the connection got far enough to learn the master version, that version is kept
            // so the caller can report an outdated master.
            if (masterConnector?.MasterVersion is not null)
                _masterVersion = masterConnector.MasterVersion.ToString();
            else
                _masterVersion = null;
            
            return false;
        }
    }

    private async Task TestConnectionImpl()
    {
        if (await CheckConnection())
        {
            ConnectionTestText = Resources.EditConnection_CheckConnection_SuccessfulConnectionCheck;
            IsSuccessfulConnection = true;
            try
            {
                // A null or unparsable version throws here and falls through to the
                // undefined-version message.
                var masterVer = new Version(_masterVersion!);
                // Passes when the master's version is at least the runner's; for example, with
                // runner 2.1 and master "2.3" it is suitable, and with master "2.0" it is
                // outdated.
                if (ApiVersions.Runner <= masterVer)
                {
                    MasterVersionText = Resources.EditConnection_CheckConnection_SuitableEvvivioMasterVersion + _masterVersion;
                    IsMasterVersionOk = true;
                }
                else
                {
                    MasterVersionText = Resources.EditConnection_CheckConnection_OutdatedEvvivioMasterVersion + _masterVersion;
                    IsMasterVersionOk = false;
                }
            }
            catch (Exception ex)
            {
                MasterVersionText = Resources.EditConnection_CheckConnection_UndefinedEvvivioMasterVersion;
                IsMasterVersionOk = false;
            }
            
        }
        else
        {
            ConnectionTestText = Resources.EditConnection_CheckConnection_UnsuccessfulConnectionCheck;
            // After a failed connection, the version is shown only if a known version is older
            // than required; otherwise the text is cleared.
            if (_masterVersion is not null && ApiVersions.Runner > new Version(_masterVersion))
            {
                MasterVersionText = Resources.EditConnection_CheckConnection_OutdatedEvvivioMasterVersion + _masterVersion;
                IsMasterVersionOk = false;
            }
            else MasterVersionText = string.Empty;
            
            IsSuccessfulConnection = false;
        }
    }

    private async void CancelChangesImpl()
    {
        DialogResult = DialogResult.Cancel;
        // Reloads the properties from the unchanged contact, discarding the user's edits.
        GetModelData();
        await CloseWindow.Handle(Unit.Default);
        
    }

    private async void ApplyChangesImpl()
    {
        DialogResult = DialogResult.Successful;
        _model.Address = Address;
        _model.DisplayStyle.DisplayName = DisplayName;
        // The plain password is encrypted again, so the contact never holds it unencrypted.
        _model.PasswordHash = MasterPasswordEncryption.EncryptPassword(Password);
        _model.AutoConnect = AutoConnect;
        _model.Login = Login;
        await CloseWindow.Handle(Unit.Default);
    }
    
    #endregion Methods
    
    /// <summary>
    /// True when another contact already uses this name; a name equal to the contact's stored name
    /// does not count. With names ["A","B"] and contact "A", typing "A" gives false and typing "B"
    /// gives true.
    /// </summary>
    public bool IsNameOccupied => _contactNames.Any(x => x == DisplayName) 
                                      && !DisplayName.Equals(_model.DisplayStyle.DisplayName);
}
