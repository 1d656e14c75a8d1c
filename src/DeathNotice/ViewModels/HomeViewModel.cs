/*
 * Drives the home screen: it fills the greeting, progress line and one "next step" card from the
 * app database, and marks that step done when the user ticks its checkbox. RefreshAsync reads the
 * primary directory listing, the onboarding record, the guide steps for the chosen language and
 * the completed slugs, then decides which step, if any, to show. Ticking the box goes through
 * OnNextStepCheckedChanged to CompleteCurrentStepAsync, which saves progress and refreshes again.
 * The _suppressCheck flag, set during a refresh, stops the refresh's own checkbox resets from
 * starting another completion.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DeathNotice.Data;
using DeathNotice.Helpers;
using DeathNotice.Models;
using System.Diagnostics;

namespace DeathNotice.ViewModels;

public partial class HomeViewModel : BaseViewModel
{
    private readonly AppDatabase _database;

    /// <summary>
    /// The toolkit generates a public property from each field, for example greeting becomes
    /// Greeting, and raises change notification when it is set.
    /// </summary>
    [ObservableProperty]
    private string greeting;

    [ObservableProperty]
    private string welcomeTitle;

    [ObservableProperty]
    private string welcomeMessage;

    [ObservableProperty]
    private string progressText;

    [ObservableProperty]
    private string nextStepTitle;

    [ObservableProperty]
    private string nextStepBody;

    /// <summary>
    /// Set to true only when RefreshAsync has picked an unlocked guide step to show.
    /// </summary>
    [ObservableProperty]
    private bool hasNextStep;

    /// <summary>
    /// Two-way state of the step checkbox; becoming true with a step shown starts completion
    /// through OnNextStepCheckedChanged.
    /// </summary>
    [ObservableProperty]
    private bool nextStepChecked;

    private readonly string _versionText = "Death Notice App v" + AppConfig.AppVersion;

    public string VersionText => _versionText;

    /// <summary>
    /// Id of the guide step on the card; 0 means no step, and both the change hook and
    /// CompleteCurrentStepAsync then do nothing.
    /// </summary>
    private int _nextStepId;
    /// <summary>
    /// True while RefreshAsync assigns properties, so its own NextStepChecked = false resets are
    /// ignored.
    /// </summary>
    private bool _suppressCheck;

    /// <summary>
    /// These texts show until RefreshAsync first succeeds.
    /// </summary>
    public HomeViewModel(AppDatabase database)
    {
        _database = database;

        Greeting = "Hello!";
        WelcomeTitle = "I'm really sorry for your loss.";
        WelcomeMessage = "This guide keeps the important death-notice tasks in one calm place for complete peace of mind.";
        ProgressText = "Let's get started!";
        NextStepTitle = "Create your first plan";
        NextStepBody = "Start with the first item on your guide.";
    }

    /// <summary>
    /// Generated hook called after NextStepChecked changes; only a change to true counts.
    /// </summary>
    partial void OnNextStepCheckedChanged(bool value)
    {
        if (_suppressCheck) return;
        if (value && _nextStepId != 0)
        {
            // Fire-and-forget because the setter is synchronous; CompleteCurrentStepAsync catches
            // its own exceptions.
            _ = CompleteCurrentStepAsync();
        }
    }

    [RelayCommand]
    private async Task RefreshAsync()
    {
        // If the localized list has fewer rows than this, for example 20 French steps, the English
        // list is used instead.
        const int expectedGuideSteps = 26;

        try
        {
            var profile = Preferences.Get(Constants.LanguageKey, "English");
            var lang = AppConstants.GetLanguageCode(profile);

            var favourite = await _database.GetPrimaryDirectoryListingsAsync();
            var nextStep = await _database.GetNextStepForOnboardingAsync();

            // Set before any property changes and cleared in finally, so the early return below
            // also clears it.
            _suppressCheck = true;

            // This branch leaves HasNextStep and _nextStepId as they were.
            if (favourite == null)
            {
                Debug.WriteLine("HomeViewModel: no PRIMARY directory listing found");
                WelcomeTitle = "I'm really sorry for your loss";
                WelcomeMessage = "This guide is here to help you through the next steps, calmly and one at a time, so nothing gets missed at a difficult time.";
                ProgressText = "Let's get started!";
                NextStepTitle = "Create these plans";
                NextStepBody = "Start with the first item on your guide.";
                return;
            }

            var guideSteps = await _database.GetGuideStepsAsync(lang);
            if (guideSteps.Count < expectedGuideSteps)
                guideSteps = await _database.GetGuideStepsAsync("en");

            // Case-insensitive, so a slug stored in different casing still counts as completed.
            var completedSteps = (await _database.GetCompletedGuideSlugsAsync()).ToHashSet(StringComparer.OrdinalIgnoreCase);

            // Per-slug step details read from the onboarding record's JSON; empty when the JSON is
            // blank or ReadMap returns null.
            var stepIndex = string.IsNullOrWhiteSpace(nextStep.DetailsJson)
                ? new Dictionary<string, GuideStepDetails>(StringComparer.OrdinalIgnoreCase)
                : (GuideStepDetailsHelper.ReadMap(nextStep.DetailsJson) ?? new Dictionary<string, GuideStepDetails>(StringComparer.OrdinalIgnoreCase));

            // Default to no unlocked step — only shown once a star has been explicitly earned
            GuideStep nextGuide = null;

            // The || short-circuits, so the later listing checks run only while earlier ones
            // return false.
            var profileExists =
                await _database.HasAnyAccountListingAsync(FavouriteCategoryRules.AccountCategories) ||
                await _database.HasAnyDocumentListingAsync(FavouriteCategoryRules.DocumentCategories) ||
                await _database.HasAnyContactListingAsync(FavouriteCategoryRules.ContactCategories);

            if (profileExists)
            {
                Debug.WriteLine("HomeViewModel: primary + details found");

                var totalCount = guideSteps.Count;
                // Counts only slugs in the current list, so completed slugs from other lists do
                // not inflate the total.
                var completed = guideSteps.Count(s => completedSteps.Contains(s.Slug));

                // First overall incomplete step — may be locked or unlocked
                var firstIncompleteIndex = guideSteps
                    .Select((step, index) => (step, index))
                    .FirstOrDefault(x => !completedSteps.Contains(x.step.Slug), (null, -1)).index;

                // The (null, -1) fallback makes the index -1 when every step is complete, so
                // firstIncomplete is null and no step is shown. Example: slugs A, B, C with A and
                // C done gives index 1, step B.
                var firstIncomplete = firstIncompleteIndex >= 0 ? guideSteps[firstIncompleteIndex] : null;

                // Only show the A Few Days walkthrough when ALL preceding steps are complete
                if (firstIncomplete?.Slug == "Get_your_a_few_days")
                {
                    var allBeforeComplete = guideSteps
                        .Take(firstIncompleteIndex)
                        .All(s => completedSteps.Contains(s.Slug));

                    if (allBeforeComplete)
                    {
                        nextGuide = firstIncomplete;
                        Debug.WriteLine($"HomeViewModel: all earlier steps done, showing A Few Days step: {firstIncomplete.Slug}");
                    }
                }
                else
                {
                    // Normal: only show step if it has explicitly earned (non-null) unlock status
                    if (firstIncomplete != null && stepIndex.TryGetValue(firstIncomplete.Slug, out var sd) && sd.UnlockStatus != null)
                    {
                        // Reached only when the slug has an entry in stepIndex with a non-null
                        // UnlockStatus; any other incomplete step leaves the summary card.
                        nextGuide = firstIncomplete;
                        Debug.WriteLine($"HomeViewModel: next step candidate: {firstIncomplete.Slug}");
                    }
                }

                WelcomeTitle = "I'm really sorry for your loss";
                WelcomeMessage = "This guide is here to help you through the next steps, calmly and one at a time, so nothing gets missed at a difficult time.";
                // For example, 10 completed out of 26 steps gives "Step 10 of 26 complete".
                ProgressText = $"Step {completed} of {totalCount} complete";

                if (nextGuide != null)
                {
                    NextStepTitle = nextGuide.Title;
                    NextStepBody = string.IsNullOrWhiteSpace(nextGuide.Body)
                        ? "Continue with the next part of your death notice process."
                        : nextGuide.Body;
                    HasNextStep = true;
                    // Remembered so CompleteCurrentStepAsync knows which step the user ticked.
                    _nextStepId = nextGuide.Id;
                    // Clears the box for the new step; _suppressCheck keeps this from triggering
                    // completion.
                    NextStepChecked = false;
                }
                else
                {
                    // Reached both when every step is complete and when the first incomplete step
                    // has no unlock status.
                    NextStepTitle = "Review completed steps";
                    NextStepBody = "You have completed all available steps. Check your decisions and review any saved information.";
                    HasNextStep = false;
                    _nextStepId = 0;
                    NextStepChecked = false;
                }
            }
            else
            {
                // The count is only written to the debug log.
                int allCount = await _database.GetTotalTableCountAsync();
                Debug.WriteLine($"HomeViewModel Count: {allCount}");

                WelcomeTitle = "I'm really sorry for your loss";
                WelcomeMessage = "This guide is here to help you through the next steps, calmly and one at a time, so nothing gets missed at a difficult time.";
                ProgressText = "Let's get started!";
                NextStepTitle = "Create your first plan";
                NextStepBody = "Start with the first item on your guide.";
                HasNextStep = false;
                _nextStepId = 0;
                NextStepChecked = false;
            }
        }
        catch (Exception ex)
        {
            // Any failure during loading falls back to the default card with no step.
            Debug.WriteLine($"HomeViewModel failed: {ex}");

            WelcomeTitle = "I'm really sorry for your loss";
            WelcomeMessage = "This guide is here to help you through the next steps, calmly and one at a time, so nothing gets missed at a difficult time.";
            ProgressText = "Let's get started!";
            NextStepTitle = "Create your first plan";
            NextStepBody = "Start with the first item on your guide.";
            HasNextStep = false;
            _nextStepId = 0;
            NextStepChecked = false;
        }
        finally
        {
            // Runs on every exit path, including the early return and exceptions, so later ticks
            // are not ignored.
            _suppressCheck = false;
        }
    }

    private async Task CompleteCurrentStepAsync()
    {
        const int expectedGuideSteps = 26;

        try
        {
            // Checked again because the id may have changed since the checkbox handler ran.
            if (_nextStepId == 0) return;

            var profile = Preferences.Get(Constants.LanguageKey, "English");
            var lang = AppConstants.GetLanguageCode(profile);

            // Uses the same list choice as RefreshAsync so _nextStepId resolves to the same step.
            var guideSteps = await _database.GetGuideStepsAsync(lang);
            if (guideSteps.Count < expectedGuideSteps)
                guideSteps = await _database.GetGuideStepsAsync("en");

            var currentGuide = guideSteps.FirstOrDefault(s => s.Id == _nextStepId);
            if (currentGuide == null)
            {
                // fall back to the legacy onboarding table when no guide step matches
                var currentLegacy = (await _database.GetOnboardingProgressAsync()).FirstOrDefault(o => o.Id == _nextStepId);
                // The matching legacy record is saved back as it was read.
                if (currentLegacy != null)
                    await _database.SaveOnboardingProgressAsync(currentLegacy);

                // The finally block also calls RefreshAsync, so this path refreshes twice.
                await RefreshAsync();
                return;
            }

            // Get the next step in the guide list regardless of completion status
            var nextStep = guideSteps.SkipWhile(s => s.Id != _nextStepId).Skip(1).FirstOrDefault();

            // The following step is taken by list position, done or not. Example: ids 5, 6, 7 with
            // current 6 gives 7; with current 7 there is none, so the current slug and id are
            // passed as the next step too.
            if (nextStep != null)
            {
                // Save both current completion and the new next step
                await _database.SaveGuideProgressAsync(currentGuide.Slug, _nextStepId, nextStep.Slug, nextStep.Id);
            }
            else
            {
                // none left - only mark current complete
                await _database.SaveGuideProgressAsync(currentGuide.Slug, _nextStepId, currentGuide.Slug, currentGuide.Id);
            }
        }
        catch (Exception ex)
        {
            // Errors are only logged; the refresh in finally still reloads the card and resets the
            // checkbox.
            Debug.WriteLine($"CompleteCurrentStepAsync failed: {ex}");
        }
        finally
        {
            // Reloads the card so the newly saved progress and next step appear.
            await RefreshAsync();
        }
    }

    [RelayCommand]
    private async Task OpenStepsAsync()
    {
        try
        {
            // The "//" prefix makes this an absolute Shell route rather than a push onto the
            // current stack.
            await Shell.Current.GoToAsync("//GuideView");
        }
        catch (Exception ex)
        {
            Debug.WriteLine($"HomeViewModel.OpenStepsAsync failed: {ex}");
        }
    }

    [RelayCommand]
    private async Task OpenAccountsAsync()
    {
        try
        {
            // The category goes in the query string escaped, so "Online Banking" becomes
            // "Online%20Banking".
            await Shell.Current.GoToAsync($"//AccountListView?category={Uri.EscapeDataString("Online Banking")}");
        }
        catch (Exception ex)
        {
            Debug.WriteLine($"HomeViewModel.OpenAccountsAsync failed: {ex}");
        }
    }

    [RelayCommand]
    private async Task OpenDocumentsAsync()
    {
        try
        {
            // Opens the document list filtered to the escaped "Wills" category; failures are only
            // logged.
            await Shell.Current.GoToAsync($"//DocumentListView?category={Uri.EscapeDataString("Wills")}");
        }
        catch (Exception ex)
        {
            Debug.WriteLine($"HomeViewModel.OpenDocumentsAsync failed: {ex}");
        }
    }

    [RelayCommand]
    private async Task OpenContactsAsync()
    {
        try
        {
            // Opens the contact list filtered to the escaped "Banks" category; failures are only
            // logged.
            await Shell.Current.GoToAsync($"//ContactListView?category={Uri.EscapeDataString("Banks")}");
        }
        catch (Exception ex)
        {
            Debug.WriteLine($"HomeViewModel.OpenContactsAsync failed: {ex}");
        }
    }
}
