/*
 * Loads a guide document by id into the viewer's bound fields and implements the page's commands.
 * LoadItem parses the navigation id into ItemId, and the change hook on ItemId runs LoadAsync. The
 * commands then act on the document that load stored.
 */
using CommunityToolkit.Mvvm.Input;
using DeathNotice.Models;

namespace DeathNotice.ViewModels;

/// <summary>The document viewer's loading and commands; DocumentViewViewModel.Properties.cs holds its state.</summary>
public partial class DocumentViewViewModel
{
    [RelayCommand]
    private void LoadItem(string? id) => ItemId = int.TryParse(id, out var value) ? value : 0;

    private async Task LoadAsync(int id)
    {
        _document = await _database.GetGuideDocumentAsync(id) ?? new GuideDocument();
        DocumentTitle = _document.Title;
        // Kind prefers the stored extension and otherwise takes it from the path, so "a/b.pdf"
        // gives "pdf", which is uppercased to "PDF".
        Kind = (_document.FileExtension ?? Path.GetExtension(_document.FilePath ?? "").TrimStart('.')).ToUpperInvariant();
        Body = _document.BodyMarkdown;
        Notes = _document.Notes;
        CanEdit = await _session.HasEditAccessAsync();
        CanRemove = CanEdit && _document.Id > 0;
        // The PDF view needs the file to exist on disk as well; its source is a file URI built
        // from the absolute path.
        ShowPdf = Kind == "PDF" && File.Exists(_document.FilePath);
        PdfSource = ShowPdf ? new Microsoft.Maui.Controls.UrlWebViewSource { Url = new Uri(Path.GetFullPath(_document.FilePath)).AbsoluteUri } : null;
    }

    [RelayCommand]
    private async Task SaveNotesAsync()
    {
        // Skips documents not yet stored (Id 0) and loads that have not finished.
        if (_document is null || _document.Id == 0) return;
        _document.Notes = Notes ?? "";
        await _database.SaveGuideDocumentAsync(_document);
        await _dialogs.AlertAsync("Saved", "The notes were saved.");
    }

    [RelayCommand]
    private async Task OpenExternallyAsync()
    {
        try
        {
            await _storage.OpenAsync(_document);
        }
        catch (Exception ex)
        {
            await _dialogs.AlertAsync("Could not open the file", ex.Message);
        }
    }

    [RelayCommand]
    private async Task DeleteAsync()
    {
        if (_document is null || _document.Id == 0 || !await _dialogs.ConfirmAsync("Delete document", $"Delete \"{DocumentTitle}\"?", "Delete", "Cancel"))
            return;
        await _database.DeleteGuideDocumentAsync(_document);
        _storage.DeleteIfManaged(_document.FilePath);
        await GoBackAsync();
    }

    [RelayCommand]
    private Task GoBackAsync() => Shell.Current.GoToAsync("..");
}
