/*
 * Checks how StepBodyView splits a step body into labels, and checks four value converters,
 * without starting the app. A view is set up by assigning Body, and its labels are read in order
 * from the layout held in its Content.
 */
using DeathNotice.Controls;
using DeathNotice.Converters;
using Microsoft.Maui.ApplicationModel;
using System.Globalization;

namespace DeathNotice.Tests;

public class ControlTests
{
    /// <summary>
    /// Assumes Content is a layout whose children are all labels; Cast throws otherwise.
    /// </summary>
    private static List<Label> Labels(StepBodyView view) => ((Layout)view.Content!).Children.Cast<Label>().ToList();

    [Fact]
    public void StepBodyView_shows_plain_text_in_one_label()
    {
        var view = new StepBodyView { Body = "Call Jane first." };
        Assert.Equal(["Call Jane first."], Labels(view).Select(l => l.Text));
    }

    [Fact]
    public void StepBodyView_turns_links_into_tappable_labels_that_open_the_url()
    {
        var view = new StepBodyView { Body = "See https://example.com/a for details" };
        var labels = Labels(view);
        Assert.Equal(["See ", "https://example.com/a", " for details"], labels.Select(l => l.Text));
        var link = labels[1];
        Assert.Equal(TextDecorations.Underline, link.TextDecorations);
        // SendTapped fires the recognizer directly, and the open request shows up in
        // HostScreen.Reports.
        link.GestureRecognizers.OfType<TapGestureRecognizer>().Single().SendTapped(link);
        Assert.Contains("would open https://example.com/a", HostScreen.Reports);
    }

    [Fact]
    public void StepBodyView_without_links_enabled_or_body_shows_plain_or_nothing()
    {
        // With links off, a URL still splits the text into three labels, but none of them is
        // tappable; a blank Body leaves no label at all.
        var view = new StepBodyView { LinksEnabled = false, Body = "Go to https://example.com now" };
        Assert.All(Labels(view), l => Assert.Empty(l.GestureRecognizers));
        Assert.Equal(3, Labels(view).Count);
        view.Body = "  ";
        Assert.Empty(Labels(view));
    }

    [Fact]
    public void Converters_invert_check_and_test_blankness()
    {
        var c = CultureInfo.InvariantCulture;
        Assert.Equal(false, new InvertedBoolConverter().Convert(true, typeof(bool), null, c));
        // InvertedBoolConverter passes a non-bool through unchanged, while InverseBoolConverter
        // gives false for the same input.
        Assert.Equal("text", new InvertedBoolConverter().Convert("text", typeof(bool), null, c));
        Assert.Equal(false, new InverseBoolConverter().Convert("text", typeof(bool), null, c));
        Assert.Equal("✓", new BoolToCheckConverter().Convert(true, typeof(string), null, c));
        Assert.Equal(false, new BoolToCheckConverter().ConvertBack("", typeof(bool), null, c));
        Assert.Equal(false, new IsNotBlankConverter().Convert("  ", typeof(bool), null, c));
        Assert.Equal(true, new IsNotBlankConverter().Convert("x", typeof(bool), null, c));
    }
}
