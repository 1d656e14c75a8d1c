/*
 * Renders a step's body text into LinkRow as a sequence of labels. Web URLs become tappable labels
 * that open externally, and account or contact tokens found by StepLinkMarkup become labels that
 * navigate inside the Shell. Setting either Body or LinksEnabled clears the row and rebuilds it
 * from scratch. Token labels start hidden and get their text later from the database, so a token
 * whose record is missing never shows. With LinksEnabled false, URLs are plain text and token
 * labels get no tap handler.
 */
using System;
using System.Text.RegularExpressions;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using DeathNotice.Data;
using DeathNotice.Pages;
using DeathNotice.Services;

namespace DeathNotice.Controls;

public partial class StepBodyView : ContentView
{
    public StepBodyView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Write-only; Rebuild reads the current value back through GetValue.
    /// </summary>
    public string Body
    {
        set => SetValue(BodyProperty, value);
    }

    public bool LinksEnabled
    {
        set => SetValue(LinksEnabledProperty, value);
    }

    public static readonly BindableProperty BodyProperty =
        BindableProperty.Create(
            nameof(Body),
            typeof(string),
            typeof(StepBodyView),
            default(string),
            propertyChanged: OnBodyChanged);

    /// <summary>
    /// Shares OnBodyChanged with Body, so toggling links rebuilds using the current body.
    /// </summary>
    public static readonly BindableProperty LinksEnabledProperty =
        BindableProperty.Create(
            nameof(LinksEnabled),
            typeof(bool),
            typeof(StepBodyView),
            defaultValue: true,
            propertyChanged: OnBodyChanged);

    private static void OnBodyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is StepBodyView view)
        {
            view.Rebuild();
        }
    }

    private void Rebuild()
    {
        var body = (string)GetValue(BodyProperty);
        var linksEnabled = (bool)GetValue(LinksEnabledProperty);

        // Clearing first means each rebuild replaces the previous labels; an empty or whitespace
        // body leaves the row empty.
        LinkRow.Children.Clear();
        if (string.IsNullOrWhiteSpace(body))
        {
            return;
        }

        var matches = Regex.Matches(body, @"https?://[^\s]+");
        // When there is neither a URL nor a token segment, a single label holds the whole body.
        if (matches.Count == 0 && StepLinkMarkup.Parse(body).All(s => s.Kind is null))
        {
            BodyLabel = new Label
            {
                Text = body,
                FontSize = 15,
                TextColor = Color.FromArgb("#1F2937")
            };
            LinkRow.Children.Add(BodyLabel);
            return;
        }

        var lastIndex = 0;
        foreach (Match match in matches)
        {
            if (match.Index > lastIndex)
            {
                AddText(body[lastIndex..match.Index], linksEnabled);
            }

            if (linksEnabled)
            {
                var url = match.Value;
                var link = new Label
                {
                    Text = url,
                    TextColor = Color.FromArgb("#1769E0"),
                    TextDecorations = TextDecorations.Underline
                };
                var tap = new TapGestureRecognizer();
                // The Uri is built from the captured url only when the label is tapped.
                tap.Tapped += async (sender, e) =>
                    await Launcher.Default.OpenAsync(new Uri(url));
                link.GestureRecognizers.Add(tap);
                LinkRow.Children.Add(link);
            }
            else
            {
                LinkRow.Children.Add(new Label
                {
                    Text = match.Value,
                    FontSize = 15,
                    TextColor = Color.FromArgb("#1F2937")
                });
            }

            lastIndex = match.Index + match.Length;
        }

        if (lastIndex < body.Length)
        {
            AddText(body[lastIndex..], linksEnabled);
        }
    }

    /// <summary>Plain text whose account and contact tokens show as links named by their record, never as token text.</summary>
    private void AddText(string text, bool linksEnabled)
    {
        foreach (var segment in StepLinkMarkup.Parse(text))
        {
            if (segment.Kind is not { } kind)
            {
                LinkRow.Children.Add(new Label
                {
                    Text = segment.Text,
                    FontSize = 15,
                    TextColor = Color.FromArgb("#1F2937")
                });
                continue;
            }

            var link = new Label
            {
                IsVisible = false,
                TextColor = Color.FromArgb("#1769E0"),
                TextDecorations = TextDecorations.Underline
            };
            if (linksEnabled)
            {
                // Accounts route to accountdetail with itemId; contacts route to ContactEditPage
                // with id.
                var route = kind == StepLinkKind.Account ? $"accountdetail?itemId={segment.Id}" : $"{nameof(ContactEditPage)}?id={segment.Id}";
                var tap = new TapGestureRecognizer();
                tap.Tapped += async (sender, e) =>
                    await Shell.Current.GoToAsync(route);
                link.GestureRecognizers.Add(tap);
            }
            LinkRow.Children.Add(link);
            // Not awaited, so the label keeps its place in the row while its name loads; a token
            // segment is expected to carry an Id.
            _ = NameLinkAsync(link, kind, segment.Id!.Value);
        }
    }

    /// <summary>Names a link by the account's title or the contact's name; a link whose record is gone stays hidden.</summary>
    private static async Task NameLinkAsync(Label link, StepLinkKind kind, int id)
    {
        var database = App.Services.GetRequiredService<AppDatabase>();
        // A missing record leaves Text null, which hides the label on the next line.
        link.Text = kind == StepLinkKind.Account ? (await database.GetAccountEntryAsync(id))?.Title : (await database.GetContactAsync(id))?.Name;
        link.IsVisible = !string.IsNullOrEmpty(link.Text);
    }
}
