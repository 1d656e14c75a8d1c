/*
 * Lists the guide steps of the fixed step user and lets them be refreshed, added, edited, saved
 * inline and deleted. Refresh also reads edit access into CanEdit. Add stores an empty stub first,
 * then opens the edit page on its Id.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DeathNotice.Data;
using DeathNotice.Models;
using DeathNotice.Services;

namespace DeathNotice.ViewModels;

public partial class StepsViewModel : BaseViewModel
{
    private readonly AppDatabase _database;
    private readonly SessionService _session;
    private readonly DialogService _dialogs;

    [ObservableProperty]
    private bool canEdit;

    public ObservableCollection<GuideStep> Steps { get; } = new();

    public StepsViewModel(AppDatabase database, SessionService session, DialogService dialogs)
    {
        _database = database;
        _session = session;
        _dialogs = dialogs;
    }

    [RelayCommand]
    private async Task RefreshAsync()
    {
        CanEdit = await _session.HasEditAccessAsync();
        Steps.ReplaceWith(await _database.GetUserGuideStepsAsync(GuideUserConstants.StepUserId));
    }

    [RelayCommand]
    private async Task PersistAsync(GuideStep? step)
    {
        // Steps without a title are not stored.
        if (step == null || string.IsNullOrWhiteSpace(step.Title))
            return;

        step.UpdatedAt = DateTime.UtcNow.ToString("O");
        await _database.SaveStepAsync(step);
    }

    [RelayCommand]
    private async Task EditAsync(GuideStep? step)
    {
        if (step == null)
            return;

        var route = $"{Routes.StepEdit}?id={step.Id}";
        await Shell.Current.GoToAsync(route);
    }

    [RelayCommand]
    private async Task AddAsync()
    {
        // SortOrder equals the current count, placing the stub after the listed steps, e.g. 3
        // steps give order 3.
        var stub = new GuideStep
        {
            UserId = GuideUserConstants.StepUserId,
            Title = "",
            Body = "",
            SortOrder = Steps.Count,
            UpdatedAt = DateTime.UtcNow.ToString("O")
        };

        // The stub is stored before navigating, and the edit route carries its Id.
        await _database.SaveStepAsync(stub);
        await Shell.Current.GoToAsync($"{Routes.StepEdit}?id={stub.Id}");
    }

    [RelayCommand]
    private async Task DeleteAsync(GuideStep? step)
    {
        if (step == null)
            return;

        // Declining the confirmation leaves the step and list untouched.
        if (!await _dialogs.ConfirmAsync("Delete step", $"Delete '{step.Title}'?"))
            return;

        // The step is deactivated rather than removed from the database, then dropped from the
        // local list without a refresh.
        await _database.DeactivateStepAsync(step.Id);
        Steps.RemoveIfPresent(step);
    }
}
