#pragma warning disable
#nullable enable
namespace DeathNotice.ViewModels;
public partial class DocumentViewViewModel : BaseViewModel
{
    private readonly DeathNotice.Data.AppDatabase _database;
    private readonly DeathNotice.Services.DocumentStorageService _storage;
    private readonly DeathNotice.Services.SessionService _session;
    private readonly DeathNotice.Services.DialogService _dialogs;
    private DeathNotice.Models.GuideDocument _document;

    private int itemId;
    private string? documentTitle;
    private string? kind;
    private string? body;
    private string? notes;
    private bool canEdit;
    private bool canRemove;
    private bool showPdf;
    private Microsoft.Maui.Controls.UrlWebViewSource? pdfSource;

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("CommunityToolkit.Mvvm.SourceGenerators.RelayCommandGenerator", "8.4.0.0")]
    private global::CommunityToolkit.Mvvm.Input.AsyncRelayCommand? saveNotesCommand;
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("CommunityToolkit.Mvvm.SourceGenerators.RelayCommandGenerator", "8.4.0.0")]
    private global::CommunityToolkit.Mvvm.Input.AsyncRelayCommand? openExternallyCommand;
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("CommunityToolkit.Mvvm.SourceGenerators.RelayCommandGenerator", "8.4.0.0")]
    private global::CommunityToolkit.Mvvm.Input.AsyncRelayCommand? deleteCommand;
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("CommunityToolkit.Mvvm.SourceGenerators.RelayCommandGenerator", "8.4.0.0")]
    private global::CommunityToolkit.Mvvm.Input.AsyncRelayCommand? goBackCommand;

    /// <summary>
    /// Initializes a new instance of the <see cref="DocumentViewViewModel"/> class.
    /// </summary>
    [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public DocumentViewViewModel(DeathNotice.Data.AppDatabase database, DeathNotice.Services.DocumentStorageService storage, DeathNotice.Services.SessionService session, DeathNotice.Services.DialogService dialogs)
    {
        _database = database;
        _storage = storage;
        _session = session;
        _dialogs = dialogs;
    }
    /// <inheritdoc/>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("CommunityToolkit.Mvvm.SourceGenerators.ObservablePropertyGenerator", "8.4.0.0")]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverageAttribute]
    public int ItemId
    {
        get => itemId;
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        set
        {
            if (!global::System.Collections.Generic.EqualityComparer<int>.Default.Equals(itemId, value))
            {
                OnPropertyChanging(nameof(ItemId));
                itemId = value;
                OnItemIdChanged(value);
                OnPropertyChanged(nameof(ItemId));
            }
        }
    }

    /// <inheritdoc/>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("CommunityToolkit.Mvvm.SourceGenerators.ObservablePropertyGenerator", "8.4.0.0")]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverageAttribute]
    public string? DocumentTitle
    {
        get => documentTitle;
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [global::System.Diagnostics.CodeAnalysis.MemberNotNull("documentTitle")]
        set
        {
            if (!global::System.Collections.Generic.EqualityComparer<string?>.Default.Equals(documentTitle, value))
            {
                OnPropertyChanging(nameof(DocumentTitle));
                documentTitle = value;
                OnPropertyChanged(nameof(DocumentTitle));
            }
        }
    }

    /// <inheritdoc/>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("CommunityToolkit.Mvvm.SourceGenerators.ObservablePropertyGenerator", "8.4.0.0")]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverageAttribute]
    public string? Kind
    {
        get => kind;
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [global::System.Diagnostics.CodeAnalysis.MemberNotNull("kind")]
        set
        {
            if (!global::System.Collections.Generic.EqualityComparer<string?>.Default.Equals(kind, value))
            {
                OnPropertyChanging(nameof(Kind));
                kind = value;
                OnPropertyChanged(nameof(Kind));
            }
        }
    }

    /// <inheritdoc/>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("CommunityToolkit.Mvvm.SourceGenerators.ObservablePropertyGenerator", "8.4.0.0")]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverageAttribute]
    public string? Body
    {
        get => body;
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [global::System.Diagnostics.CodeAnalysis.MemberNotNull("body")]
        set
        {
            if (!global::System.Collections.Generic.EqualityComparer<string?>.Default.Equals(body, value))
            {
                OnPropertyChanging(nameof(Body));
                body = value;
                OnPropertyChanged(nameof(Body));
            }
        }
    }

    /// <inheritdoc/>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("CommunityToolkit.Mvvm.SourceGenerators.ObservablePropertyGenerator", "8.4.0.0")]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverageAttribute]
    public string? Notes
    {
        get => notes;
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [global::System.Diagnostics.CodeAnalysis.MemberNotNull("notes")]
        set
        {
            if (!global::System.Collections.Generic.EqualityComparer<string?>.Default.Equals(notes, value))
            {
                OnPropertyChanging(nameof(Notes));
                notes = value;
                OnPropertyChanged(nameof(Notes));
            }
        }
    }

    /// <inheritdoc/>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("CommunityToolkit.Mvvm.SourceGenerators.ObservablePropertyGenerator", "8.4.0.0")]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverageAttribute]
    public bool CanEdit
    {
        get => canEdit;
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        set
        {
            if (!global::System.Collections.Generic.EqualityComparer<bool>.Default.Equals(canEdit, value))
            {
                OnPropertyChanging(nameof(CanEdit));
                canEdit = value;
                OnPropertyChanged(nameof(CanEdit));
            }
        }
    }

    /// <inheritdoc/>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("CommunityToolkit.Mvvm.SourceGenerators.ObservablePropertyGenerator", "8.4.0.0")]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverageAttribute]
    public bool CanRemove
    {
        get => canRemove;
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        set
        {
            if (!global::System.Collections.Generic.EqualityComparer<bool>.Default.Equals(canRemove, value))
            {
                OnPropertyChanging(nameof(CanRemove));
                canRemove = value;
                OnPropertyChanged(nameof(CanRemove));
            }
        }
    }

    /// <inheritdoc/>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("CommunityToolkit.Mvvm.SourceGenerators.ObservablePropertyGenerator", "8.4.0.0")]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverageAttribute]
    public bool ShowPdf
    {
        get => showPdf;
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        set
        {
            if (!global::System.Collections.Generic.EqualityComparer<bool>.Default.Equals(showPdf, value))
            {
                OnPropertyChanging(nameof(ShowPdf));
                showPdf = value;
                OnPropertyChanged(nameof(ShowPdf));
            }
        }
    }

    /// <inheritdoc/>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("CommunityToolkit.Mvvm.SourceGenerators.ObservablePropertyGenerator", "8.4.0.0")]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverageAttribute]
    public Microsoft.Maui.Controls.UrlWebViewSource? PdfSource
    {
        get => pdfSource;
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        set
        {
            if (!global::System.Collections.Generic.EqualityComparer<Microsoft.Maui.Controls.UrlWebViewSource?>.Default.Equals(pdfSource, value))
            {
                OnPropertyChanging(nameof(PdfSource));
                pdfSource = value;
                OnPropertyChanged(nameof(PdfSource));
            }
        }
    }

    /// <inheritdoc/>
    [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("CommunityToolkit.Mvvm.SourceGenerators.ObservablePropertyGenerator", "8.4.0.0")]
    private void OnItemIdChanged(int value)
    {
        _ = Task.Run(() => this.LoadAsync(value));
    }

    /// <summary>Gets an <see cref="global::CommunityToolkit.Mvvm.Input.IAsyncRelayCommand"/> instance wrapping <see cref="SaveNotesAsync"/>.</summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("CommunityToolkit.Mvvm.SourceGenerators.RelayCommandGenerator", "8.4.0.0")]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverageAttribute]
    public global::CommunityToolkit.Mvvm.Input.IAsyncRelayCommand SaveNotesCommand { [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] get => saveNotesCommand ??= new global::CommunityToolkit.Mvvm.Input.AsyncRelayCommand(new global::System.Func<global::System.Threading.Tasks.Task>(SaveNotesAsync)); }

    /// <summary>Gets an <see cref="global::CommunityToolkit.Mvvm.Input.IAsyncRelayCommand"/> instance wrapping <see cref="OpenExternallyAsync"/>.</summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("CommunityToolkit.Mvvm.SourceGenerators.RelayCommandGenerator", "8.4.0.0")]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverageAttribute]
    public global::CommunityToolkit.Mvvm.Input.IAsyncRelayCommand OpenExternallyCommand { [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] get => openExternallyCommand ??= new global::CommunityToolkit.Mvvm.Input.AsyncRelayCommand(new global::System.Func<global::System.Threading.Tasks.Task>(OpenExternallyAsync)); }

    /// <summary>Gets an <see cref="global::CommunityToolkit.Mvvm.Input.IAsyncRelayCommand"/> instance wrapping <see cref="DeleteAsync"/>.</summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("CommunityToolkit.Mvvm.SourceGenerators.RelayCommandGenerator", "8.4.0.0")]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverageAttribute]
    public global::CommunityToolkit.Mvvm.Input.IAsyncRelayCommand DeleteCommand { [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] get => deleteCommand ??= new global::CommunityToolkit.Mvvm.Input.AsyncRelayCommand(new global::System.Func<global::System.Threading.Tasks.Task>(DeleteAsync)); }

    /// <summary>Gets an <see cref="global::CommunityToolkit.Mvvm.Input.IAsyncRelayCommand"/> instance wrapping <see cref="GoBackAsync"/>.</summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("CommunityToolkit.Mvvm.SourceGenerators.RelayCommandGenerator", "8.4.0.0")]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverageAttribute]
    public global::CommunityToolkit.Mvvm.Input.IAsyncRelayCommand GoBackCommand { [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] get => goBackCommand ??= new global::CommunityToolkit.Mvvm.Input.AsyncRelayCommand(new global::System.Func<global::System.Threading.Tasks.Task>(GoBackAsync)); }
}
