/*
 * Reads the packaged seed: SeedCsvReader turns a CSV stream into SeedRow objects keyed by header
 * name, which the database import reads column by column, with defaults for blank fields.
 * GuideManifest parses the list of shipped guide files and compares it with the documents' paths.
 * GuideContentBuilder takes body text and word counts from text-type files. The remaining helpers
 * normalise extensions, match names by whole words and report the UI culture's native name.
 */
using System.Globalization;
using System.Text;
using DeathNotice.Models;

namespace DeathNotice.Data;

/// <summary>What the packaged household-guide seed is and where it lives in the raw assets.</summary>
public static class SeedData
{
    public const string ImportStamp = "2026-12-01T00:00:00Z";
    public const string ScopeMine = "mine";
    public const int SeedVersion = 1;
    public const string PackagedSeedSnapshotPath = GuidePaths.DatabaseFileName;
    public const string SeedFolder = GuidePaths.PackagedSeedFolder;
}

/// <summary>One row of a seed CSV, read by column name.</summary>
public sealed class SeedRow(IReadOnlyDictionary<string, string> values)
{
    /// <summary>
    /// A missing or empty active column counts as active. Only "0" or "false", with case counted,
    /// mark a row inactive, so "False" stays active.
    /// </summary>
    public bool Active => Get("active", "1") is not ("0" or "false");

    /// <summary>
    /// A missing column reads as an empty string, never null.
    /// </summary>
    public string Get(string column) => values.GetValueOrDefault(column, "");

    public string Get(string column, string defaultValue)
        => values.TryGetValue(column, out var value) && value.Length > 0 ? value : defaultValue;
}

/// <summary>Reads a seed CSV (header row, commas, double-quoted fields with "" escapes).</summary>
public static class SeedCsvReader
{
    /// <summary>
    /// A null stream gives no rows, and disposing the reader closes the stream. The first record is
    /// the header, trimmed. Blank lines and rows of only empty fields are dropped. A short row is
    /// padded with empty values: header a,b,c with row 1,2 gives c = "". Fields beyond the header
    /// are ignored, and a repeated header name makes ToDictionary throw.
    /// </summary>
    public static IReadOnlyList<SeedRow> Read(Stream? csv)
    {
        if (csv is null) return [];
        using var reader = new StreamReader(csv);
        var records = Parse(reader.ReadToEnd());
        if (records.Count == 0) return [];
        var header = records[0].Select(h => h.Trim()).ToArray();
        return records.Skip(1)
            .Where(r => r.Any(f => f.Length > 0))
            .Select(r => new SeedRow(header.Select((h, i) => (h, v: i < r.Count ? r[i] : "")).ToDictionary(x => x.h, x => x.v)))
            .ToList();
    }

    /// <summary>
    /// Works as a character-by-character state machine. Inside quotes, "" becomes one quote and a
    /// lone quote ends the quoting, so quoted fields can hold commas and newlines. Outside quotes,
    /// a comma ends a field and a newline ends a record. A \r is trimmed only from the field that
    /// ends a record.
    /// </summary>
    private static List<List<string>> Parse(string text)
    {
        var records = new List<List<string>>();
        var record = new List<string>();
        var field = new StringBuilder();
        var quoted = false;
        for (var i = 0; i < text.Length; i++)
        {
            var c = text[i];
            if (quoted)
            {
                if (c == '"' && i + 1 < text.Length && text[i + 1] == '"') { field.Append('"'); i++; }
                else if (c == '"') quoted = false;
                else field.Append(c);
            }
            else if (c == '"') quoted = true;
            else if (c == ',') { record.Add(field.ToString()); field.Clear(); }
            else if (c == '\n')
            {
                record.Add(field.ToString().TrimEnd('\r'));
                records.Add(record);
                record = [];
                field.Clear();
            }
            else field.Append(c);
        }
        // Keeps a last record that has no trailing newline. Text ending with a newline adds
        // nothing here.
        if (field.Length > 0 || record.Count > 0)
        {
            record.Add(field.ToString().TrimEnd('\r'));
            records.Add(record);
        }
        return records;
    }
}

public sealed record ManifestEntry(string RelativePath);

/// <summary>The side-loaded files.txt: one relative guide-file path a line.</summary>
public static class GuideManifest
{
    /// <summary>
    /// Blank lines, and lines starting with # after leading spaces, yield null. Other lines are
    /// trimmed and have backslashes turned into slashes, so " docs\will.pdf " gives
    /// "docs/will.pdf".
    /// </summary>
    public static ManifestEntry? ParseLine(string line)
        => string.IsNullOrWhiteSpace(line) || line.TrimStart().StartsWith('#') ? null : new ManifestEntry(line.Trim().Replace('\\', '/'));

    /// <summary>True when the manifest lists exactly the files the documents point at.</summary>
    public static bool Matches(ManifestEntry[] manifest, GuideDocument[] documents)
    {
        var listed = manifest.Select(m => m.RelativePath).ToHashSet(StringComparer.OrdinalIgnoreCase);
        // Each document path is made relative to the guide files folder with forward slashes, and
        // an empty FilePath becomes "". Both sets ignore case and duplicates, so one extra or
        // missing file on either side fails the match.
        var files = documents.Select(d => string.IsNullOrEmpty(d.FilePath) ? "" : Path.GetRelativePath(GuidePaths.GuideFilesFolder, d.FilePath).Replace('\\', '/'))
            .ToHashSet(StringComparer.OrdinalIgnoreCase);
        return listed.SetEquals(files);
    }
}

public sealed record GuideContent(string BodyMarkdown, int WordCount);

/// <summary>The readable text of a shipped guide file: text and markdown files as they are; others have none.</summary>
public static class GuideContentBuilder
{
    private static readonly string[] TextExtensions = ["md", "txt", "csv"];

    public static GuideContent Extract(string filePath)
    {
        if (!File.Exists(filePath) || !TextExtensions.Contains(GuideAttachmentClassification.NormalizeExtension(Path.GetExtension(filePath))))
            return new GuideContent("", 0);
        var body = File.ReadAllText(filePath).Trim();
        // Words are split on any whitespace (a null separator array) and empty entries are
        // dropped, so "Call  the bank" counts 3.
        return new GuideContent(body, body.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries).Length);
    }
}

public static class GuideAttachmentClassification
{
    /// <summary>
    /// For example, " .PDF" gives "pdf", so forms with and without the dot compare equal.
    /// </summary>
    public static string NormalizeExtension(string extension) => extension.Trim().TrimStart('.').ToLowerInvariant();
}

/// <summary>
/// Splits the name on spaces, hyphens, commas, dots and apostrophes, so "Ann-Lee Ross" matches
/// "lee" but not "an". A null name matches nothing.
/// </summary>
public static class PersonNameSearch
{
    /// <summary>True when one word of the name is the query, ignoring case.</summary>
    public static bool NameMatches(string name, string query)
        => (name ?? "").Split([' ', '-', ',', '.', '\''], StringSplitOptions.RemoveEmptyEntries)
            .Any(word => string.Equals(word, query.Trim(), StringComparison.OrdinalIgnoreCase));
}

public static class AppLanguageCatalog
{
    /// <summary>
    /// Follows CurrentUICulture at each read, not a stored language.
    /// </summary>
    public static string NativeSeedTitle => CultureInfo.CurrentUICulture.NativeName;
}
