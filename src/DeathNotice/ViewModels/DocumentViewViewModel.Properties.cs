/*
 * Holds the document viewer's injected services, the currently loaded document and the observable
 * fields the page binds to. Assigning ItemId runs the generated change hook, which starts a load
 * for the new id, so every displayed field follows from ItemId.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace DeathNotice.ViewModels;

public partial class DocumentViewViewModel : BaseViewModel
{
    private readonly DeathNotice.Data.AppDatabase _database;
    private readonly DeathNotice.Services.DocumentStorageService _storage;
    private readonly DeathNotice.Services.SessionService _session;
    private readonly DeathNotice.Services.DialogService _dialogs;
    /// <summary>
    /// Only LoadAsync assigns this, so it stays null until the first load finishes; the save and
    /// delete commands check for that.
    /// </summary>
    private DeathNotice.Models.GuideDocument _document;

    [ObservableProperty]
    private int itemId;
    [ObservableProperty]
    private string? documentTitle;
    [ObservableProperty]
    private string? kind;
    [ObservableProperty]
    private string? body;
    [ObservableProperty]
    private string? notes;
    [ObservableProperty]
    private bool canEdit;
    [ObservableProperty]
    private bool canRemove;
    [ObservableProperty]
    private bool showPdf;
    [ObservableProperty]
    private Microsoft.Maui.Controls.UrlWebViewSource? pdfSource;

    public DocumentViewViewModel(DeathNotice.Data.AppDatabase database, DeathNotice.Services.DocumentStorageService storage, DeathNotice.Services.SessionService session, DeathNotice.Services.DialogService dialogs)
    {
        _database = database;
        _storage = storage;
        _session = session;
        _dialogs = dialogs;
    }

    partial void OnItemIdChanged(int value)
    {
        // The load runs on a thread-pool thread and is not awaited, so the property setter returns
        // at once.
        _ = Task.Run(() => this.LoadAsync(value));
    }
}
