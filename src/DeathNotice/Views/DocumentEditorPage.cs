using DeathNotice.Data;
using DeathNotice.Models;
using DeathNotice.Pages;
using DeathNotice.Services;

namespace DeathNotice.Views;

/// <summary>Adds a document: a title, a file (copied into the app's documents folder) and notes.</summary>
public sealed class DocumentEditorPage : ContentPage
{
    private readonly Entry _title = new() { Placeholder = "Title" };
    private readonly Entry _file = new() { Placeholder = "Path of the file to add" };
    private readonly Editor _notes = new() { Placeholder = "Notes" };

    public DocumentEditorPage(AppDatabase database, DocumentStorageService storage, DialogService dialogs)
    {
        Title = "Add document";
        Content = PageParts.Stack(_title, _file, _notes, PageParts.Row(
            new Button { Text = "Save", Command = new Command(async () => await SaveAsync(database, storage, dialogs)) },
            new Button { Text = "Cancel", Command = new Command(async () => await Shell.Current.GoToAsync("..")) }));
    }

    /// <summary>
    /// Requires a title and an existing file. The path is trimmed before the check.
    /// </summary>
    private async Task SaveAsync(AppDatabase database, DocumentStorageService storage, DialogService dialogs)
    {
        var source = (_file.Text ?? "").Trim();
        if (string.IsNullOrWhiteSpace(_title.Text) || !File.Exists(source))
        {
            await dialogs.AlertAsync("Required", "Enter a title and the path of an existing file.");
            return;
        }

        // The same normalized extension is stored as both FileType and FileExtension.
        var extension = GuideAttachmentClassification.NormalizeExtension(Path.GetExtension(source));
        // FilePath holds the imported copy's path. The body is extracted from the source path, and
        // notes are stored untrimmed.
        await database.SaveGuideDocumentAsync(new GuideDocument
        {
            Title = _title.Text.Trim(),
            OriginalFileName = Path.GetFileName(source),
            FilePath = await storage.ImportAsync(source),
            FileType = extension,
            FileExtension = extension,
            SourceType = "user",
            Notes = _notes.Text ?? "",
            AddedUtc = DateTime.UtcNow,
            BodyMarkdown = GuideContentBuilder.Extract(source).BodyMarkdown,
        });
        await Shell.Current.GoToAsync("..");
    }
}
