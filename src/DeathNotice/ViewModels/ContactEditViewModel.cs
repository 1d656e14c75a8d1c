/*
 * Drives a form that either creates a new contact or edits a stored one. LoadItem must run first
 * to turn the navigation id into ItemId. LoadDataAsync then fetches the matching contact, copies
 * it into the bound fields (or sets them to null when there is none) and picks the phone region
 * from the contact or the application's default. SaveAsync trims the fields, normalizes the phone
 * number for that region and validates them. It then inserts a new contact or updates the loaded
 * one before navigating back. EmailAsync opens a mail link for the entered address.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DeathNotice.Data;
using DeathNotice.Models;
using DeathNotice.Services;

namespace DeathNotice.ViewModels;

public partial class ContactEditViewModel : BaseViewModel
{
    private readonly AppDatabase _database;
    private readonly DialogService _dialogs;
    /// <summary>
    /// Null means the form is creating a new contact. LoadDataAsync sets it, and SaveAsync uses it
    /// to choose between inserting and updating.
    /// </summary>
    private PersonContact? _contact;
    private bool _suppressPhoneFormat;

    [ObservableProperty]
    private int itemId;

    [ObservableProperty]
    private string? personName;

    [ObservableProperty]
    private string? relationship;

    [ObservableProperty]
    private string? phone;

    [ObservableProperty]
    private string? email;

    [ObservableProperty]
    private string? notes;

    [ObservableProperty]
    private string phoneRegionCode;

    [ObservableProperty]
    private string phoneFieldLabel;

    [ObservableProperty]
    private string phonePlaceholder;

    [ObservableProperty]
    private string? backButtonText;

    public ContactEditViewModel(AppDatabase database, DialogService dialogs)
    {
        _database = database;
        _dialogs = dialogs;
        // Passes null so that the region, label and placeholder are filled from the catalog before
        // any contact data loads.
        ApplyPhoneRegion(null);
    }

    private void SetPhone(string?value)
    {
        if (_suppressPhoneFormat || value == Phone)
        {
            Phone = value;
            return;
        }

        _suppressPhoneFormat = true;
        Phone = value ?? string.Empty;
        _suppressPhoneFormat = false;
    }

    /// <summary>
    /// Applies the phone metadata of the country identified by a stored region code.
    /// </summary>
    private void ApplyPhoneRegion(string? storedCode)
    {
        // The normalized code is kept and reused for the label, the placeholder and the saved
        // CountryCode, so all three agree.
        var region = CountryCatalog.Normalize(storedCode);
        PhoneRegionCode = region;
        PhoneFieldLabel = CountryCatalog.FlagLabel(region);
        PhonePlaceholder = CountryCatalog.Placeholder(region);
    }

    [RelayCommand]
    private async Task SaveAsync()
    {
        // Trimmed values are written back to the bound properties, so the form shows the cleaned
        // text even when a later check fails.
        PersonName = (PersonName ?? string.Empty).Trim();
        Email = (Email ?? string.Empty).Trim();
        Relationship = (Relationship ?? string.Empty).Trim();
        Notes = string.IsNullOrWhiteSpace(Notes) ? null : Notes.Trim();
        // The phone is normalized with the current region before validation. A null result becomes
        // empty, which skips the phone check because a phone number is optional.
        Phone = Helpers.PhoneFormatter.Normalize(Phone, PhoneRegionCode) ?? string.Empty;

        if (PersonName.Length == 0)
        {
            await _dialogs.DisplayAlertAsync("Validation", "Name is required.", "OK");
            return;
        }

        if (Relationship.Length == 0)
        {
            await _dialogs.DisplayAlertAsync("Validation", "Relationship is required.", "OK");
            return;
        }

        if (Phone.Length != 0 && !PhoneValidation.IsValid(Phone))
        {
            await _dialogs.DisplayAlertAsync("Validation", "Enter a valid phone number.", "OK");
            return;
        }

        // Email is optional too and is validated only when something was entered.
        if (!string.IsNullOrWhiteSpace(Email) && !EmailValidation.IsValid(Email))
        {
            await _dialogs.DisplayAlertAsync("Validation", "Enter a valid email address.", "OK");
            return;
        }

        if (_contact is null)
        {
            var emptyMessage = "Please fill out all fields with valid contact information. Name is required for identification.";
            var notIdentified = string.IsNullOrWhiteSpace(PersonName)
                                || PersonName.Equals("Unknown", StringComparison.OrdinalIgnoreCase);
            var noContactMethods = string.IsNullOrWhiteSpace(Phone)
                                   && string.IsNullOrWhiteSpace(Email);
            // Since the name is already non-empty here, this blocks only a new contact named
            // "Unknown" in any case, such as "unknown", that also has neither a phone number nor
            // an email address.
            if (notIdentified && noContactMethods)
            {
                await _dialogs.DisplayAlertAsync("Validation", emptyMessage, "OK");
                return;
            }

            var newContact = new PersonContact
            {
                Name = PersonName,
                Relationship = Relationship,
                Phone = Phone,
                Email = Email,
                Notes = Notes,
                CountryCode = PhoneRegionCode
            };
            await _database.SaveContactAsync(newContact);

            await Shell.Current.GoToAsync("..");
            return;
        }

        // Copies the cleaned values onto the loaded entity, so the save updates that record in
        // place.
        _contact.Name = PersonName;
        _contact.Relationship = Relationship;
        _contact.Phone = Phone;
        _contact.Email = Email;
        _contact.Notes = Notes;
        _contact.CountryCode = PhoneRegionCode;
        await _database.SaveContactAsync(_contact);
        await Shell.Current.GoToAsync("..");
    }

    [RelayCommand]
    private async Task CancelAsync() => await Shell.Current.GoToAsync("..");

    [RelayCommand]
    private async Task EmailAsync()
    {
        // Trims a local copy only and leaves the bound Email unchanged.
        var address = (Email ?? string.Empty).Trim();
        if (!EmailValidation.IsValid(address))
        {
            await _dialogs.DisplayAlertAsync("Mail", "No valid email address for this contact.", "OK");
            return;
        }

        try
        {
            // Errors from opening the mailto link are shown as an alert instead of being rethrown
            // to the command.
            await Launcher.OpenAsync(new Uri($"mailto:{address}"));
        }
        catch (Exception ex)
        {
            await _dialogs.DisplayAlertAsync("Mail", ex.Message, "OK");
        }
    }

    [RelayCommand]
    private void LoadItem(string? id) => ItemId = int.TryParse(id, out var value) ? value : 0;

    [RelayCommand]
    private async Task LoadDataAsync(string? kind)
    {
        // Only a positive ItemId triggers a lookup, so 0 and negative ids both open an empty form.
        _contact = ItemId > 0 ? await _database.GetContactAsync(ItemId) : null;
        PersonName = _contact?.Name;
        Relationship = _contact?.Relationship;
        Phone = _contact?.Phone;
        Email = _contact?.Email;
        Notes = _contact?.Notes;
        // The contact's own region wins; a new contact, or one without a stored code, takes the
        // region from the application settings.
        ApplyPhoneRegion(_contact?.CountryCode ?? (await _database.GetApplicationSettingAsync()).DefaultPhoneRegionCode);
    }
}
