using DeathNotice.ViewModels;

namespace DeathNotice.Pages;

/// <summary>Accounts by category, two cards a row.</summary>
public sealed class AccountsPage : ContentPage
{
    public AccountsPage(AccountsViewModel vm)
    {
        BindingContext = vm;
        Title = "Accounts";
        DesktopShell.AttachInPageNav(this);
        Content = new ScrollView
        {
            Content = PageParts.Stack(
                PageParts.Action("Add account", vm.AddCommand),
                new Label { Text = "No accounts yet." }.Shown(nameof(vm.HasAccounts), inverse: true),
                PageParts.List(nameof(vm.Groups), () => PageParts.Stack(
                    PageParts.Text(nameof(AccountGroup.Name), 17),
                    PageParts.List(nameof(AccountGroup.Rows), () => PageParts.Row(
                        Card(nameof(AccountCardRow.Left)),
                        Card(nameof(AccountCardRow.Right)).Shown(nameof(AccountCardRow.HasRight)))))))
        };
    }

    /// <summary>
    /// Binds paths such as "Left.Title". The command parameter is the side's AccountListItem
    /// itself.
    /// </summary>
    private static Button Card(string side) => new Button()
        .With(b => b.SetBinding(Button.TextProperty, side + "." + nameof(AccountListItem.Title)))
        .With(b => b.SetBinding(Button.CommandProperty, side + "." + nameof(AccountListItem.OpenCommand)))
        .With(b => b.SetBinding(Button.CommandParameterProperty, side));

    /// <summary>
    /// Refreshes on every appearance, so the list shows accounts added or edited elsewhere.
    /// </summary>
    protected override void OnAppearing()
    {
        base.OnAppearing();
        ((AccountsViewModel)BindingContext).RefreshCommand.Execute(null);
    }
}

/// <summary>
/// The query key is "id" here but "itemId" for AccountDetailPage, so routes to each page must use
/// the matching key.
/// </summary>
[QueryProperty(nameof(ItemId), "id")]
public sealed class AccountEditPage : ContentPage
{
    private readonly AccountEditViewModel _vm;

    public AccountEditPage(AccountEditViewModel vm)
    {
        BindingContext = _vm = vm;
        Title = "Account";
        Content = new ScrollView
        {
            Content = PageParts.Stack(
                PageParts.Field("Title", nameof(vm.AccountTitle)),
                PageParts.Field("Category", nameof(vm.Category)),
                new Picker { Title = "Categories", ItemsSource = vm.Categories }.With(p => p.SetBinding(Picker.SelectedItemProperty, nameof(vm.Category))),
                PageParts.Field("Website", nameof(vm.WebsiteUrl)),
                PageParts.Field("Username", nameof(vm.Username)),
                PageParts.Field("Password", nameof(vm.Password), password: true),
                PageParts.Field("Account number", nameof(vm.AccountNumber)),
                PageParts.Notes("Notes", nameof(vm.Notes)),
                PageParts.Row(PageParts.Action("Save", vm.SaveCommand), PageParts.Action("Cancel", vm.CancelCommand)))
        };
    }

    public string ItemId
    {
        // A missing or non-numeric id becomes 0.
        set => _vm.ItemId = int.TryParse(value, out var id) ? id : 0;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // Runs the load only when no valid id came with the navigation.
        if (_vm.ItemId == 0)
            _vm.LoadCommand.Execute(null);
    }
}

[QueryProperty(nameof(ItemId), "itemId")]
public sealed class AccountDetailPage : ContentPage
{
    public AccountDetailPage(AccountDetailViewModel vm)
    {
        BindingContext = vm;
        // The page title follows the account title as it loads.
        this.SetBinding(TitleProperty, nameof(vm.AccountTitle));
        Content = new ScrollView
        {
            Content = PageParts.Stack(
                PageParts.Text(nameof(vm.Category)),
                PageParts.Row(PageParts.Text(nameof(vm.WebsiteUrl)), PageParts.Action("Open website", vm.OpenWebsiteCommand)),
                PageParts.Row(PageParts.Text(nameof(vm.Username)), PageParts.Action("Copy username", vm.CopyUsernameCommand)),
                PageParts.Row(PageParts.Text(nameof(vm.PasswordDisplay)),
                    new Button { Command = vm.TogglePasswordCommand }.With(b => b.SetBinding(Button.TextProperty, nameof(vm.PasswordToggleText))),
                    PageParts.Action("Copy password", vm.CopyPasswordCommand)),
                PageParts.Row(PageParts.Text(nameof(vm.AccountNumber)), PageParts.Action("Copy account number", vm.CopyAccountNumberCommand)),
                PageParts.Text(nameof(vm.Notes)),
                PageParts.Row(PageParts.Action("Edit", vm.EditCommand), PageParts.Action("Delete", vm.DeleteCommand)).Shown(nameof(vm.CanEdit)),
                new Button { Command = vm.GoBackCommand }.With(b => b.SetBinding(Button.TextProperty, nameof(vm.BackButtonText))))
        };
    }

    public string ItemId
    {
        // A missing or non-numeric id becomes 0, as on the edit page.
        set => ((AccountDetailViewModel)BindingContext).ItemId = int.TryParse(value, out var id) ? id : 0;
    }

    /// <summary>Coming back from the editor shows the account as saved.</summary>
    protected override void OnAppearing()
    {
        base.OnAppearing();
        // The first appearance is skipped and later ones reload. _appeared is set only after this
        // check, so returning from the editor reloads but the initial show does not.
        if (_appeared && BindingContext is AccountDetailViewModel vm)
            _ = vm.LoadAsync(vm.ItemId);
        _appeared = true;
    }

    private bool _appeared;
}

public sealed class CategoriesPage : ContentPage
{
    public CategoriesPage(CategoriesViewModel vm)
    {
        BindingContext = vm;
        Title = "Categories";
        Content = new ScrollView
        {
            Content = PageParts.Stack(
                PageParts.Text(nameof(vm.LoadingText)).Shown(nameof(vm.IsBusy)),
                PageParts.Row(PageParts.Field("New category", nameof(vm.NewCategoryName)), PageParts.Action("Add", vm.AddCommand)).Shown(nameof(vm.CanEdit)),
                PageParts.List(nameof(vm.Categories), () => PageParts.Row(
                    PageParts.Text(nameof(Models.AccountCategory.Name)),
                    PageParts.ItemAction("Rename", vm.EditCommand),
                    PageParts.ItemAction("Delete", vm.DeleteCommand))),
                PageParts.Action("Back", vm.GoBackCommand))
        };
    }

    /// <summary>
    /// Reloads on each appearance, so categories renamed or deleted elsewhere show up.
    /// </summary>
    protected override void OnAppearing()
    {
        base.OnAppearing();
        ((CategoriesViewModel)BindingContext).RefreshCommand.Execute(null);
    }
}
