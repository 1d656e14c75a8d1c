using DeathNotice.ViewModels;

namespace DeathNotice.Pages;

[QueryProperty(nameof(ItemId), "id")]
public sealed class StepEditPage : ContentPage
{
    /// <summary>
    /// Kept so the ItemId setter, called by the shell after construction, reaches the view model
    /// without casting.
    /// </summary>
    private readonly StepEditViewModel _vm;

    public StepEditPage(StepEditViewModel vm)
    {
        BindingContext = _vm = vm;
        Title = "Step";
        Content = new ScrollView
        {
            Content = PageParts.Stack(
                PageParts.Field("Title", nameof(vm.StepTitle)),
                PageParts.Notes("Body", nameof(vm.Body)),
                PageParts.Field("Order", nameof(vm.SortOrderText)),
                Choice("Account to link", vm.Accounts, nameof(vm.SelectedAccount)),
                PageParts.Action("Insert account link", vm.InsertAccountLinkCommand),
                Choice("Contact to link", vm.Contacts, nameof(vm.SelectedContact)),
                PageParts.Action("Insert contact link", vm.InsertContactLinkCommand),
                PageParts.Row(PageParts.Action("Save", vm.SaveCommand), PageParts.Action("Cancel", vm.CancelCommand)))
        };
    }

    public string ItemId
    {
        // A missing or non-numeric id becomes 0.
        set => _vm.ItemId = int.TryParse(value, out var id) ? id : 0;
    }

    /// <summary>
    /// Items display their GuideLinkPickItem Title; the chosen item is written to the named
    /// view-model property.
    /// </summary>
    private static Picker Choice(string title, System.Collections.IList items, string selected)
        => new Picker { Title = title, ItemsSource = items, ItemDisplayBinding = new Binding(nameof(GuideLinkPickItem.Title)) }
            .With(p => p.SetBinding(Picker.SelectedItemProperty, selected));
}
