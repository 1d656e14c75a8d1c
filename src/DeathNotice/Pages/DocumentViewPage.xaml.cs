/*
 * Displays one document's kind, body, optional PDF preview and notes, with the page title bound to
 * the view model's DocumentTitle. Unlike the list pages, it neither subscribes to the profile
 * service nor reloads on appearing, so its content arrives only through the id query property.
 */
namespace DeathNotice.Pages;

using Microsoft.Maui.Controls;
using DeathNotice.ViewModels;
using DeathNotice.Components;

[QueryProperty(nameof(ItemId), "id")]
public class DocumentViewPage : ContentPage
{
    public string ItemId
    {
        set
        {
            if (BindingContext is DocumentViewViewModel vm)
                vm.LoadItemCommand.Execute(value);
        }
    }

    public DocumentViewPage()
    {
        InitializeComponent();
    }

    public DocumentViewPage(DocumentViewViewModel vm) : this()
    {
        BindingContext = vm;
        this.SetBinding(TitleProperty, nameof(vm.DocumentTitle));
        // The embedded preview has a fixed 500-unit height and is visible only while ShowPdf is
        // true.
        Content = new ScrollView
        {
            Content = PageParts.Stack(
                PageParts.Text(nameof(vm.Kind), 12),
                PageParts.Text(nameof(vm.Body)),
                new WebView { HeightRequest = 500 }.With(w => w.SetBinding(WebView.SourceProperty, nameof(vm.PdfSource))).Shown(nameof(vm.ShowPdf)),
                PageParts.Notes("Notes", nameof(vm.Notes)),
                PageParts.Action("Save notes", vm.SaveNotesCommand).Shown(nameof(vm.CanEdit)),
                PageParts.Action("Open file", vm.OpenExternallyCommand),
                PageParts.Action("Delete", vm.DeleteCommand).Shown(nameof(vm.CanRemove)),
                PageParts.Action("Back", vm.GoBackCommand))
        };
    }

    private void InitializeComponent()
    {
        SetDynamicResource(BackgroundColorProperty, "ColorDefaultCell");
    }
}
