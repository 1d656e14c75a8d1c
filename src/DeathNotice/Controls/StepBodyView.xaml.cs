using System;
using System.Text.RegularExpressions;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace DeathNotice.Controls;

public partial class StepBodyView : ContentView
{
    public StepBodyView()
    {
        InitializeComponent();
    }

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

        LinkRow.Children.Clear();
        if (string.IsNullOrWhiteSpace(body))
        {
            return;
        }

        var matches = Regex.Matches(body, @"https?://[^\s]+");
        if (matches.Count == 0)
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
                LinkRow.Children.Add(new Label
                {
                    Text = body[lastIndex..match.Index],
                    FontSize = 15,
                    TextColor = Color.FromArgb("#1F2937")
                });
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
            LinkRow.Children.Add(new Label
            {
                Text = body[lastIndex..],
                FontSize = 15,
                TextColor = Color.FromArgb("#1F2937")
            });
        }
    }
}
