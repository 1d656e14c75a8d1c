/*
 * Two view models back the screens for important contacts and stored documents. Each RefreshAsync
 * sets CanEdit from the session and reloads the whole list from AppDatabase into its
 * ObservableCollection. The add, edit and delete commands first ask SessionService for edit access
 * under the VitalContacts or VitalDocuments scope and return silently if it is refused. New items
 * open the editor page with id=0. Deletions need a confirmation and then reload the list.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DeathNotice.Data;
using DeathNotice.Helpers;
using DeathNotice.Models;
using DeathNotice.Services;
using System.Collections.ObjectModel;

namespace DeathNotice.ViewModels;

public partial class ContactsViewModel : BaseViewModel
{
    private readonly AppDatabase _database;
    private readonly SessionService _session;
    private readonly DialogService _dialogs;
    /// <summary>
    /// Holds the region used to normalize phone numbers. It is overwritten on each refresh, so a
    /// call placed before the first refresh uses "RU".
    /// </summary>
    private string _phoneRegionCode = "RU";

    [ObservableProperty]
    private bool canEdit;

    public ObservableCollection<PersonContact> Contacts { get; } = [];

    public ContactsViewModel(AppDatabase database, SessionService session, DialogService dialogs)
    {
        _database = database;
        _session = session;
        _dialogs = dialogs;
        Title = "Важные контакты";
    }

    [RelayCommand]
    private async Task RefreshAsync()
    {
        var settings = await _database.GetApplicationSettingAsync();
        // The settings row may be null, and then null is passed to Normalize. The region is read
        // on every refresh, so a changed setting applies to the next call.
        _phoneRegionCode = CountryCatalog.Normalize(settings?.DefaultPhoneRegionCode);
        CanEdit = await _session.HasEditAccessAsync();
        var contacts = await _database.GetContactsAsync();
        // Clearing and re-adding keeps the same collection instance the UI is bound to, instead of
        // replacing the property.
        Contacts.Clear();
        foreach (var contact in contacts)
            Contacts.Add(contact);
    }

    [RelayCommand]
    private async Task AddAsync()
    {
        if (!await _session.RequestEditAccessAsync(SensitiveActionScope.VitalContacts))
            return;

        // The query id=0 is used for a new contact, while EditAsync passes the existing contact's
        // Id.
        await Shell.Current.GoToAsync($"{nameof(Pages.ContactEditPage)}?id=0");
    }

    [RelayCommand]
    private async Task EditAsync(PersonContact contact)
    {
        if (!await _session.RequestEditAccessAsync(SensitiveActionScope.VitalContacts))
            return;

        await Shell.Current.GoToAsync($"{nameof(Pages.ContactEditPage)}?id={contact.Id}");
    }

    [RelayCommand]
    private async Task CallAsync(PersonContact contact)
    {
        ArgumentNullException.ThrowIfNull(contact);
        // The stored phone is normalized with the current region. A null, empty or whitespace
        // result is treated as no number.
        var normalizedPhone = PhoneFormatter.Normalize(contact.Phone, _phoneRegionCode);
        if (string.IsNullOrWhiteSpace(normalizedPhone))
        {
            await _dialogs.AlertAsync("В карточке нет номера телефона.", "Звонок", "OK");
            return;
        }

        // This check comes after the number check, so a contact without a phone gets the
        // missing-number message even on devices that cannot dial.
        if (PhoneDialer.Default.IsSupported is false)
        {
            await _dialogs.AlertAsync("На этом устройстве звонок недоступен.", "Звонок", "OK");
            return;
        }

        PhoneDialer.Default.Open(normalizedPhone);
    }

    [RelayCommand]
    private async Task DeleteAsync(PersonContact contact)
    {
        ArgumentNullException.ThrowIfNull(contact);
        if (!await _session.RequestEditAccessAsync(SensitiveActionScope.VitalContacts))
            return;

        if (!await _dialogs.ConfirmAsync("Удалить контакт", $"Контакт {contact.Name} или {contact.Relationship} будет удалён.", "Удалить", "Отмена"))
            return;

        await _database.DeleteContactAsync(contact.Id);
        // The list is reloaded from the database rather than having the one item removed, which
        // also refreshes CanEdit.
        await RefreshAsync();
    }
}

public partial class DocumentsViewModel : BaseViewModel
{
    private readonly AppDatabase _database;
    private readonly DocumentStorageService _storage;
    private readonly SessionService _session;
    private readonly DialogService _dialogs;

    [ObservableProperty]
    private bool canEdit;

    public ObservableCollection<GuideDocument> Documents { get; } = [];

    public DocumentsViewModel(AppDatabase database, DocumentStorageService storage, SessionService session, DialogService dialogs)
    {
        _database = database;
        _storage = storage;
        _session = session;
        _dialogs = dialogs;
        Title = "Документы";
    }

    [RelayCommand]
    private async Task RefreshAsync()
    {
        CanEdit = await _session.HasEditAccessAsync();
        var documents = await _database.LoadGuideDocumentsAsync();
        Documents.Clear();
        foreach (var document in documents)
            Documents.Add(document);
    }

    [RelayCommand]
    private async Task AddAsync()
    {
        if (!await _session.RequestEditAccessAsync(SensitiveActionScope.VitalDocuments))
            return;

        await Shell.Current.GoToAsync($"{nameof(Views.DocumentEditorPage)}?id=0");
    }

    [RelayCommand]
    private async Task OpenAsync(GuideDocument document)
    {
        try
        {
            // Any exception from opening the file is caught, and its message is shown in an alert
            // instead of propagating out of the command.
            await _storage.OpenAsync(document);
        }
        catch (Exception ex)
        {
            await _dialogs.AlertAsync("Не удалось открыть файл.", ex.Message, "OK");
        }
    }

    [RelayCommand]
    private async Task DeleteAsync(GuideDocument document)
    {
        if (!await _session.RequestEditAccessAsync(SensitiveActionScope.VitalDocuments))
            return;

        if (!await _dialogs.ConfirmAsync("Удалить документ", $"Документ «{document.Title}» будет удалён.", "Удалить", "Отмена"))
            return;

        await _database.DeleteGuideDocumentAsync(document);
        // The database record is deleted first. Only then is the file path handed to the storage
        // service, so a failed database delete leaves the file untouched.
        _storage.DeleteIfManaged(document.FilePath);
        await RefreshAsync();
    }
}
