/*
 * Declares the SQLite tables of the household guide and the types read from them: people and their
 * links to guide sections, the sections, items, file links, the onboarding row and settings.
 * Attributes from the SQLite library mark primary keys, auto-increment Ids and properties left out
 * of the tables. PersonListItem maps onto the Person table itself rather than a table of its own.
 * GuideSettings is stored as JSON, with two properties excluded, and the enums at the end name
 * access states, log-in levels and sensitive action scopes.
 */
using System.Text.Json.Serialization;
using SQLite;

namespace DeathNotice.Models;

/// <summary>A person of the household guide (people.csv). PersonListItem reads the same table.</summary>
public class Person
{
    /// <summary>
    /// SQLite assigns the Id on insert.
    /// </summary>
    [PrimaryKey]
    [AutoIncrement]
    public int Id { get; set; }

    public string FullName { get; set; } = "";

    public string DisplayName { get; set; } = "";

    public string Phone { get; set; } = "";

    public string Relationship { get; set; } = "";

    public string Notes { get; set; } = "";

    public bool PreferredContact { get; set; }

    public bool Active { get; set; } = true;

    public string UpdatedAt { get; set; } = "";
}

[Table(nameof(Person))]
public sealed class PersonListItem : Person
{
    /// <summary>
    /// Ignore keeps this computed alias out of the columns, and it always equals PreferredContact.
    /// </summary>
    [Ignore]
    public bool IsPrimaryContact => PreferredContact;
}

public sealed class PersonLink
{
    [PrimaryKey]
    [AutoIncrement]
    public int Id { get; set; }

    public int PersonId { get; set; }

    public int CategoryId { get; set; }

    public int ItemId { get; set; }

    public string RoleLabel { get; set; } = "";

    public string Notes { get; set; } = "";

    public bool NotifyAllowed { get; set; }

    /// <summary>
    /// Link queries such as HasAnyContactListingAsync skip rows whose Active is false. Unlike
    /// Person, a new link starts inactive.
    /// </summary>
    public bool Active { get; set; }

    public string UpdatedAt { get; set; } = "";
}

/// <summary>A section of the household guide (categories.csv); not an account category.</summary>
public sealed class Category
{
    [PrimaryKey]
    [AutoIncrement]
    public int Id { get; set; }

    public string Name { get; set; } = "";

    public string Details { get; set; } = "";

    public string FolderName { get; set; } = "";

    public string VisibilityScope { get; set; } = "";

    public int SortOrder { get; set; }

    public bool Active { get; set; }

    public string UpdatedAt { get; set; } = "";
}

public sealed class GuideItem
{
    [PrimaryKey]
    [AutoIncrement]
    public int Id { get; set; }

    public int CategoryId { get; set; }

    public string Name { get; set; } = "";

    public string Details { get; set; } = "";

    public string Location { get; set; } = "";

    public string FolderName { get; set; } = "";

    public string StepsSummary { get; set; } = "";

    public int SortOrder { get; set; }

    public bool Active { get; set; }

    public string UpdatedAt { get; set; } = "";

    /// <summary>
    /// Ignore keeps the section name out of the table, so rows read back have it empty until code
    /// sets it.
    /// </summary>
    [Ignore]
    public string CategoryName { get; set; } = "";
}

public sealed class GuideFileLink
{
    [PrimaryKey]
    [AutoIncrement]
    public int Id { get; set; }

    public string AssetUrl { get; set; } = "";

    public string Category { get; set; } = "";

    public int SortOrder { get; set; }
}

/// <summary>The one onboarding row: the next step's title and, by slug, what each step has earned.</summary>
public sealed class OnboardingProgress
{
    [PrimaryKey]
    [AutoIncrement]
    public int Id { get; set; }

    public string Title { get; set; } = "";

    /// <summary>
    /// Holds a JSON object from step slug to GuideStepDetails, for example
    /// {"intro":{"UnlockStatus":"unlocked"}}. It is empty until first written.
    /// </summary>
    public string DetailsJson { get; set; } = "";
}

public sealed class GuideSettings
{
    /// <summary>
    /// The language code used when no settings JSON is stored.
    /// </summary>
    public string DisplayLanguage { get; set; } = "en";

    public bool NotificationsEnabled { get; set; }

    public string RecipientName { get; set; } = "";

    public string AuthorName { get; set; } = "";

    public string WelcomeTitle { get; set; } = "";

    public string WelcomeMessage { get; set; } = "";

    /// <summary>The phone region and unlock hint kept under their own keys, read with the settings.</summary>
    [JsonIgnore] public string? PhoneRegionCode { get; set; }

    [JsonIgnore] public string UnlockHint { get; set; } = "";
}

public sealed class ApplicationSetting
{
    public string? DefaultPhoneRegionCode { get; init; }
}

public enum AccessState { View, Edit }

public enum LogInLevel { Viewer, Master }

public enum SensitiveActionScope { VitalContacts, VitalDocuments }
