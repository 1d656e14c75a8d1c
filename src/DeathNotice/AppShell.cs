/*
 * Builds the app's navigation from six top-level shell items and a set of registered routes for
 * pages pushed on top of them. Each item creates its page from a DataTemplate only when the item
 * is first shown. The gate item is added first, so it is the one the shell shows at start.
 */
using DeathNotice.Pages;

namespace DeathNotice;

/// <summary>The app's shell: the gate first, the pages the code opens by absolute route, and the pushed routes.</summary>
public sealed class AppShell : Shell
{
    public AppShell()
    {
        Items.Add(Item<GatePage>("gate", "Death Notice"));
        Items.Add(Item<HomePage>("menu", "Home"));
        Items.Add(Item<StepsPage>("GuideView", "Steps"));
        Items.Add(Item<AccountsPage>("AccountListView", "Accounts"));
        Items.Add(Item<DocumentsPage>("DocumentListView", "Documents"));
        Items.Add(Item<ContactsPage>("ContactListView", "Contacts"));

        Routing.RegisterRoute("accountdetail", typeof(AccountDetailPage));
        Routing.RegisterRoute("accountedit", typeof(AccountEditPage));
        // The addoredit route opens the same edit page as accountedit, so either name reaches it.
        Routing.RegisterRoute(PageRoutes.AddOrEdit, typeof(AccountEditPage));
        Routing.RegisterRoute(nameof(ContactEditPage), typeof(ContactEditPage));
        Routing.RegisterRoute(nameof(Views.DocumentEditorPage), typeof(Views.DocumentEditorPage));
        Routing.RegisterRoute(nameof(DocumentViewPage), typeof(DocumentViewPage));
        Routing.RegisterRoute(Routes.StepEdit, typeof(StepEditPage));
        Routing.RegisterRoute(AppRoutes.Contacts, typeof(ContactsPage));
        Routing.RegisterRoute(AppRoutes.Categories, typeof(CategoriesPage));
    }

    /// <summary>
    /// Route is the name that absolute navigation such as //menu goes by, and the template defers
    /// building the page until the item is shown.
    /// </summary>
    private static ShellContent Item<TPage>(string route, string title) where TPage : Page
        => new() { Route = route, Title = title, ContentTemplate = new DataTemplate(typeof(TPage)) };
}
