/*
 * Small value converters for bindings. Two flip booleans, one turns a flag into a check mark, and
 * one turns text into a has-content flag. Each ConvertBack undoes its Convert where it can.
 */
using System.Globalization;

namespace DeathNotice.Converters;

public sealed class InvertedBoolConverter : IValueConverter
{
    /// <summary>
    /// A value that is not a boolean passes through unchanged in both directions.
    /// </summary>
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        => value is bool b ? !b : value;
    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        => value is bool b ? !b : value;
}

public sealed class BoolToCheckConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        => value is true ? "✓" : "";
    /// <summary>
    /// Gives false only for an empty string. Any other value, null included, maps back to true.
    /// </summary>
    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        => !(value is string s && string.IsNullOrEmpty(s));
}

/// <summary>Inverse of a boolean, for bindings the binding engine cannot invert itself.</summary>
public sealed class InverseBoolConverter : IValueConverter
{
    /// <summary>
    /// Unlike InvertedBoolConverter, a null or non-boolean value gives false rather than passing
    /// through.
    /// </summary>
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        => value is bool b ? !b : false;
    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        => value is bool b ? !b : false;
}

public sealed class IsNotBlankConverter : IValueConverter
{
    /// <summary>
    /// Null, empty or whitespace-only text gives false.
    /// </summary>
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        => value is string s && !string.IsNullOrWhiteSpace(s);
    /// <summary>
    /// Only a boxed true maps back to true.
    /// </summary>
    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        => value is true;
}
