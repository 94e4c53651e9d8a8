/*
 * Checks how TemplateManager and PresetManager keep their lists in templates.json and
 * presets.json. Each test builds managers against its own empty config folder, changes a list,
 * then reads the result back through a fresh manager or straight from disk. The constructor sets
 * the environment variable before any test body creates a manager, and Dispose deletes the folder
 * afterwards, so each test starts with no files. Only the portable test writes elsewhere, and it
 * cleans up after itself.
 */
using System;
using System.IO;
using System.Linq;
using PandocGUI;
using Xunit;

// One class, so the tests run one after another: each points XDG_CONFIG_HOME, which Mono reads
// for ApplicationData, at a fresh folder and never touches the real profile.
public class ConfigManagerTests : IDisposable
{
    /// <summary>
    /// A new GUID per instance, and xUnit creates one instance per test, so no two tests share a
    /// folder.
    /// </summary>
    readonly string home = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
    /// <summary>
    /// The tests build expected paths from this folder rather than asking the managers where they
    /// write.
    /// </summary>
    string Dir => Path.Combine(home, "PandocGUI");

    public ConfigManagerTests() => Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", home);

    public void Dispose()
    {
        // Guarded because some tests never save and so never create the folder; the recursive
        // delete removes the Templates tree and both JSON files.
        if (Directory.Exists(home)) Directory.Delete(home, true);
    }

    [Fact]
    public void TemplatesAreRewrittenOnEveryChangeAndLoadedBack()
    {
        var manager = new TemplateManager();
        // Constructing the manager alone must create all four type folders, before any save.
        foreach (var type in new[] { "html", "latex", "docx-reference", "css" })
            Assert.True(Directory.Exists(Path.Combine(Dir, "Templates", type)));
        var a = new Template { Name = "A" };
        var b = new Template { Name = "B" };
        manager.AddTemplate(a);
        manager.AddTemplate(b);
        manager.RemoveTemplate(a);
        b.IsFavorite = true;
        manager.UpdateTemplate(b);
        // A fresh manager reads only B with its favourite flag, which shows that the add, remove
        // and update calls each rewrote the file.
        Assert.True(new TemplateManager().Templates.Single().IsFavorite);

        // The file is replaced behind the manager's back, so LoadTemplates must swap the in-memory
        // list for what is on disk.
        File.WriteAllText(Path.Combine(Dir, "templates.json"), "[{\"Name\":\"C\"}]");
        manager.LoadTemplates();
        Assert.Equal("C", manager.Templates.Single().Name);
    }

    [Fact]
    public void TemplatesDirectoryOfATypeLiesUnderTemplates()
    {
        Assert.Equal(Path.Combine(Dir, "Templates", "latex"), new TemplateManager().GetTemplatesDirectory("latex"));
    }

    [Fact]
    public void PresetsAreRewrittenOnEveryChangeAndTheFirstSaveMakesTheFolder()
    {
        var manager = new PresetManager();
        // Unlike TemplateManager, constructing a PresetManager creates no folder; the first
        // AddPreset creates it.
        Assert.False(Directory.Exists(Dir));
        var preset = new ConversionPreset { Name = "P", OutputFormat = "pdf" };
        manager.AddPreset(preset);
        Assert.True(File.Exists(Path.Combine(Dir, "presets.json")));
        Assert.Equal("pdf", new PresetManager().Presets.Single().OutputFormat);
        manager.RemovePreset(preset);
        Assert.Empty(new PresetManager().Presets);
    }

    [Fact]
    public void PortableModeKeepsBothFilesInTheProgramsDirectory()
    {
        // Portable managers write next to the test binary, outside the temp home that Dispose
        // deletes, so the finally block removes both files and the Templates folder itself.
        string baseDir = AppDomain.CurrentDomain.BaseDirectory;
        try
        {
            new TemplateManager(true).AddTemplate(new Template());
            new PresetManager(true).AddPreset(new ConversionPreset());
            Assert.True(File.Exists(Path.Combine(baseDir, "templates.json")));
            Assert.True(File.Exists(Path.Combine(baseDir, "presets.json")));
            Assert.False(Directory.Exists(Dir));
        }
        finally
        {
            File.Delete(Path.Combine(baseDir, "templates.json"));
            File.Delete(Path.Combine(baseDir, "presets.json"));
            Directory.Delete(Path.Combine(baseDir, "Templates"), true);
        }
    }

    [Fact]
    public void FieldsMissingFromAnOlderFileKeepTheirDefaults()
    {
        Directory.CreateDirectory(Dir);
        File.WriteAllText(Path.Combine(Dir, "templates.json"), "[{\"Name\":\"T\"}]");
        File.WriteAllText(Path.Combine(Dir, "presets.json"), "[{\"Name\":\"P\"}]");
        var template = new TemplateManager().Templates.Single();
        var preset = new PresetManager().Presets.Single();
        // A file that gives only Name leaves Type as an empty string and LastUsed as
        // DateTime.MinValue; a preset keeps docx output and Standalone true.
        Assert.Equal(("T", "", DateTime.MinValue), (template.Name, template.Type, template.LastUsed));
        Assert.Equal(("P", "docx", true), (preset.Name, preset.OutputFormat, preset.Standalone));
    }

    /// <summary>
    /// Both a JSON literal null and text that fails to parse must give an empty list rather than an
    /// exception.
    /// </summary>
    [Theory]
    [InlineData("null")]
    [InlineData("{ not json")]
    public void ANullOrUnreadableFileGivesAnEmptyList(string json)
    {
        Directory.CreateDirectory(Dir);
        File.WriteAllText(Path.Combine(Dir, "templates.json"), json);
        File.WriteAllText(Path.Combine(Dir, "presets.json"), json);
        Assert.Empty(new TemplateManager().Templates);
        Assert.Empty(new PresetManager().Presets);
    }

    [Fact]
    public void TheFirstSaveAfterAFailedLoadKeepsTheUnreadFileAsBak()
    {
        Directory.CreateDirectory(Dir);
        File.WriteAllText(Path.Combine(Dir, "templates.json"), "[{ broken");
        File.WriteAllText(Path.Combine(Dir, "presets.json"), "[{ broken");
        var templates = new TemplateManager();
        // Two saves run, yet the .bak still holds the broken text, so only the first save after
        // the failed load copies the file. The count of two shows the new file reads back.
        templates.AddTemplate(new Template());
        templates.AddTemplate(new Template());
        new PresetManager().AddPreset(new ConversionPreset());
        Assert.Equal("[{ broken", File.ReadAllText(Path.Combine(Dir, "templates.json.bak")));
        Assert.Equal("[{ broken", File.ReadAllText(Path.Combine(Dir, "presets.json.bak")));
        Assert.Equal(2, new TemplateManager().Templates.Count);
    }

    [Fact]
    public void ReloadingWithNoFileKeepsTheList()
    {
        var manager = new TemplateManager();
        manager.AddTemplate(new Template());
        File.Delete(Path.Combine(Dir, "templates.json"));
        // With the file gone, LoadTemplates keeps the entry already in memory instead of clearing
        // the list.
        manager.LoadTemplates();
        Assert.Single(manager.Templates);
    }

    [Fact]
    public void RemovingAnEqualCopyKeepsTheEntryButStillRewritesTheFile()
    {
        var templates = new TemplateManager();
        var presets = new PresetManager();
        templates.AddTemplate(new Template { Name = "T" });
        presets.AddPreset(new ConversionPreset { Name = "P" });
        templates.Templates[0].Name = "T2";
        presets.Presets[0].Name = "P2";
        // A new object with equal fields does not remove the stored entry, yet reading back T2
        // shows that the call still saved the renamed list.
        templates.RemoveTemplate(new Template { Name = "T2" });
        presets.RemovePreset(new ConversionPreset { Name = "P2" });
        Assert.Equal("T2", new TemplateManager().Templates.Single().Name);
        Assert.Equal("P2", new PresetManager().Presets.Single().Name);
    }
}
