/*
 * Drives the contact and document screens end to end on a fresh AppHarness per test. Each test
 * creates the vault, seeds rows straight through the AppDatabase, moves the Shell to a route,
 * takes the view model from the page's BindingContext and runs its commands. The tests poll with
 * AppHarness.Until rather than assuming a list is filled when GoToAsync returns. Commands that
 * show dialogs run through AppHarness.Answering, which answers each dialog in the order it
 * appears. Outward actions such as dialling, mailing and opening files are checked through the
 * lines recorded in HostScreen.Reports.
 */
using DeathNotice.Models;
using DeathNotice.Pages;
using DeathNotice.Services;
using DeathNotice.ViewModels;
using Microsoft.Maui.ApplicationModel;

namespace DeathNotice.Tests;

public class ContactDocumentTests
{
    [Fact]
    public async Task Contacts_are_listed_called_edited_and_deleted()
    {
        using var app = new AppHarness();
        await app.CreateVaultAsync();
        await app.Database.SaveContactAsync(new PersonContact { Name = "Jane Doe", Relationship = "Daughter", Phone = "(555) 010-0199" });
        await app.Database.SaveContactAsync(new PersonContact { Name = "No Phone", Relationship = "Friend" });
        await app.Shell.GoToAsync("//ContactListView");
        var vm = (ContactsViewModel)app.Shell.CurrentPage!.BindingContext!;
        // Until checks every 25 ms for up to 200 tries; a count of two means both saved contacts
        // have reached the list.
        await AppHarness.Until(() => vm.Contacts.Count == 2);
        await vm.CallCommand.ExecuteAsync(vm.Contacts.Single(c => c.Name == "Jane Doe"));
        // The stored phone (555) 010-0199 is expected in its digits-only form 5550100199, so
        // punctuation is stripped before the call is made.
        Assert.Contains("would dial 5550100199", HostScreen.Reports);
        // A contact with no phone gets one alert instead of a call; "OK" dismisses it, and the
        // first dialog's message is compared as it stands.
        var noNumber = await AppHarness.Answering(() => vm.CallCommand.ExecuteAsync(vm.Contacts.Single(c => c.Name == "No Phone")), "OK");
        Assert.Equal("Звонок", noNumber[0].Message);
        await vm.EditCommand.ExecuteAsync(vm.Contacts[0]);
        Assert.IsType<ContactEditPage>(app.Shell.CurrentPage);
        await app.Shell.GoToAsync("..");
        // Waiting until RefreshCommand is idle keeps the delete below from acting on a list that
        // is still being reloaded after the return.
        await AppHarness.Until(() => !vm.RefreshCommand.IsRunning);
        // The delete asks for confirmation; "yes" makes Answering call Confirm(true).
        await AppHarness.Answering(() => vm.DeleteCommand.ExecuteAsync(vm.Contacts.Single(c => c.Name == "No Phone")), "yes");
        Assert.Equal(["Jane Doe"], vm.Contacts.Select(c => c.Name));
    }

    [Fact]
    public async Task A_contact_is_added_through_its_page_with_the_phone_region()
    {
        using var app = new AppHarness();
        await app.CreateVaultAsync();
        // The region is stored before the page opens, so the edit view model reads GB while it
        // loads and shows a GB-shaped placeholder.
        await app.Database.SetSettingAsync(AppSettings.PhoneCountryCode, "GB");
        // An id of 0 opens the page for a new contact.
        await app.Shell.GoToAsync($"{nameof(ContactEditPage)}?id=0");
        var vm = (ContactEditViewModel)app.Shell.CurrentPage!.BindingContext!;
        await AppHarness.Until(() => vm.PhonePlaceholder == "07123 456789");
        Assert.Equal("GB", vm.PhoneRegionCode);
        (vm.PersonName, vm.Relationship, vm.Phone, vm.Email) = (" Ann Lee ", "Friend", "07123 456 789", "ann@example.com");
        await vm.SaveCommand.ExecuteAsync(null);
        var saved = (await app.Database.GetContactsAsync()).Single();
        // The saved row holds the trimmed name, the phone 07123 456 789 reduced to 07123456789,
        // and the region code stored on the contact.
        Assert.Equal(("Ann Lee", "07123456789", "GB"), (saved.Name, saved.Phone, saved.CountryCode));

        // Reopening with the saved Id loads the existing record, and polling on Email waits for
        // that load to finish.
        await app.Shell.GoToAsync($"{nameof(ContactEditPage)}?id={saved.Id}");
        var edit = (ContactEditViewModel)app.Shell.CurrentPage!.BindingContext!;
        await AppHarness.Until(() => edit.Email == "ann@example.com");
        await edit.EmailCommand.ExecuteAsync(null);
        Assert.Contains("would open mailto:ann@example.com", HostScreen.Reports);
    }

    [Theory]
    [InlineData("", "Friend", "", "", "Name is required.")]
    [InlineData("Ann", " ", "", "", "Relationship is required.")]
    [InlineData("Ann", "Friend", "12-34", "", "Enter a valid phone number.")]
    [InlineData("Ann", "Friend", "", "ann@", "Enter a valid email address.")]
    public async Task A_contact_is_refused_without_name_relationship_or_with_a_bad_phone_or_email(string name, string relationship, string phone, string email, string message)
    {
        using var app = new AppHarness();
        // The view model is resolved without navigation or a vault, because validation runs before
        // any database write.
        var vm = app.Get<ContactEditViewModel>();
        (vm.PersonName, vm.Relationship, vm.Phone, vm.Email) = (name, relationship, phone, email);
        // Each bad input yields exactly one alert whose message names the rule that was broken,
        // and no contact is saved.
        var shown = await AppHarness.Answering(() => vm.SaveCommand.ExecuteAsync(null), "OK");
        Assert.Equal(message, shown[0].Message);
        Assert.Empty(await app.Database.GetContactsAsync());
    }

    [Fact]
    public void Regions_normalise_to_known_codes()
    {
        // Normalize trims and upper-cases a code, and RU maps to US here.
        Assert.Equal("CA", CountryCatalog.Normalize(" ca "));
        Assert.Equal("US", CountryCatalog.Normalize("RU"));
        Assert.Equal("Phone (Mexico)", CountryCatalog.FlagLabel("MX"));
        // The INTL region turns a number written with spaces into + followed by its digits; text
        // with no digits gives null.
        Assert.Equal("+441234567890", Helpers.PhoneFormatter.Normalize("44 1234 567890", "INTL"));
        Assert.Null(Helpers.PhoneFormatter.Normalize("n/a", "US"));
    }

    [Fact]
    public async Task Documents_are_added_viewed_opened_and_deleted()
    {
        using var app = new AppHarness();
        await app.CreateVaultAsync();
        var source = Path.Combine(app.DataDir, "letter.txt");
        File.WriteAllText(source, "Dear bank, please close the account.");
        await app.Shell.GoToAsync("//DocumentListView");
        var vm = (DocumentsViewModel)app.Shell.CurrentPage!.BindingContext!;
        // A new vault already lists two guide documents, so the count starts at two.
        await AppHarness.Until(() => vm.Documents.Count == 2);
        await vm.AddCommand.ExecuteAsync(null);
        var editor = Assert.IsType<Views.DocumentEditorPage>(app.Shell.CurrentPage);
        // The fields are filled in layout order: title, source path, then notes.
        var fields = StartTests.Find(editor).OfType<InputView>().ToList();
        (fields[0].Text, fields[1].Text, fields[2].Text) = ("Letter to the bank", source, "sent");
        await ((Button)StartTests.FindButton(editor, "Save")).SendClicked();
        await AppHarness.Until(() => vm.Documents.Count == 3);
        var letter = vm.Documents.Single(d => d.Title == "Letter to the bank");
        // The stored path lies under DocumentStorageService.DocumentsFolder, not at the source
        // path, so the file was copied in.
        Assert.StartsWith(DocumentStorageService.DocumentsFolder, letter.FilePath);

        await app.Shell.GoToAsync($"{nameof(DocumentViewPage)}?id={letter.Id}");
        var view = (DocumentViewViewModel)app.Shell.CurrentPage!.BindingContext!;
        // CanRemove turning true is used as the sign that the document has loaded.
        await AppHarness.Until(() => view.CanRemove);
        Assert.Equal("Dear bank, please close the account.", view.Body);
        // A .txt file is shown as text: Kind is TXT, the notes are kept and no PDF viewer is
        // shown.
        Assert.Equal(("TXT", "sent", false), (view.Kind, view.Notes, view.ShowPdf));
        await view.OpenExternallyCommand.ExecuteAsync(null);
        Assert.Contains(HostScreen.Reports, r => r.StartsWith("would open file://") && r.EndsWith(Path.GetFileName(letter.FilePath)));
        view.Notes = "answered";
        await AppHarness.Answering(() => view.SaveNotesCommand.ExecuteAsync(null), "OK");
        await AppHarness.Answering(() => view.DeleteCommand.ExecuteAsync(null), "yes");
        // Deleting removes the app's copy but leaves the source file the user picked.
        Assert.False(File.Exists(letter.FilePath));
        Assert.True(File.Exists(source));
        Assert.DoesNotContain(await app.Database.LoadGuideDocumentsAsync(), d => d.Id == letter.Id);

        // A PDF row is saved straight to the database with a path inside the data folder; only a
        // %PDF header is written to the file.
        var will = new GuideDocument { Title = "Will", FilePath = Path.Combine(app.DataDir, "will.pdf") };
        File.WriteAllText(will.FilePath, "%PDF-1.4");
        await app.Database.SaveGuideDocumentAsync(will);
        await app.Shell.GoToAsync($"{nameof(DocumentViewPage)}?id={will.Id}");
        var pdf = (DocumentViewViewModel)app.Shell.CurrentPage!.BindingContext!;
        // For a PDF, ShowPdf is set and PdfSource is a URL source holding the file URI of the
        // path.
        await AppHarness.Until(() => pdf.ShowPdf && pdf.PdfSource is not null);
        Assert.Equal(new Uri(will.FilePath).AbsoluteUri, pdf.PdfSource!.Url);
    }

    [Fact]
    public async Task Deleting_a_document_leaves_files_outside_the_app_alone()
    {
        using var app = new AppHarness();
        await app.CreateVaultAsync();
        // Resolved from the container; RefreshCommand fills Documents without any navigation.
        var vm = app.Get<DocumentsViewModel>();
        await vm.RefreshCommand.ExecuteAsync(null);
        var guide = vm.Documents[0];
        // Deleting a seeded guide document removes it from the list, but its file stays on disk.
        await AppHarness.Answering(() => vm.DeleteCommand.ExecuteAsync(guide), "yes");
        Assert.Single(vm.Documents);
        Assert.True(File.Exists(guide.FilePath));
    }
}
