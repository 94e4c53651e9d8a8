/*
 * Keeps two in-memory lists, template records and conversion presets, each loaded from its own
 * JSON file when its manager is constructed and rewritten in full after every change. Both
 * managers pick the same base folder: the program's directory in portable mode, otherwise a
 * PandocGUI folder under roaming application data. TemplateManager creates its folder tree before
 * loading, while PresetManager creates its folder only when saving. A missing or unreadable file
 * gives an empty list; the next save first copies an unreadable file to a .bak file beside it. A
 * failed save shows a message box and leaves the in-memory list unchanged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace PandocGUI
{
    public class Template
    {
        public string Name { get; set; }
        public string Type { get; set; }
        public string FilePath { get; set; }
        public bool IsFavorite { get; set; }
        public DateTime LastUsed { get; set; }
        public string Description { get; set; }

        /// <summary>
        /// System.Text.Json calls this constructor and then sets only the keys found in the JSON,
        /// so fields missing from an older templates.json keep these defaults rather than null.
        /// </summary>
        public Template()
        {
            Name = "";
            Type = "";
            FilePath = "";
            IsFavorite = false;
            LastUsed = DateTime.MinValue;
            Description = "";
        }
    }

    public class ConversionPreset
    {
        public string Name { get; set; }
        public string InputFormat { get; set; }
        public string OutputFormat { get; set; }
        public string HtmlTemplate { get; set; }
        public string CssFile { get; set; }
        public string LatexTemplate { get; set; }
        public string DocxReference { get; set; }
        public string OdtReference { get; set; }
        public bool Standalone { get; set; }
        public bool TableOfContents { get; set; }
        public bool NumberSections { get; set; }
        public string AdditionalOptions { get; set; }

        /// <summary>
        /// Presets loaded from a file that lacks a field take these values, e.g. an entry without
        /// Standalone loads with Standalone true and OutputFormat "docx".
        /// </summary>
        public ConversionPreset()
        {
            Name = "";
            InputFormat = "auto (automatisch)";
            OutputFormat = "docx";
            HtmlTemplate = "";
            CssFile = "";
            LatexTemplate = "";
            DocxReference = "";
            OdtReference = "";
            Standalone = true;
            TableOfContents = false;
            NumberSections = false;
            AdditionalOptions = "";
        }
    }

    public class TemplateManager
    {
        private string templatesDir;
        private string configFile;
        private bool loadFailed;
        public List<Template> Templates { get; private set; }

        public TemplateManager(bool portableMode = false)
        {
            string baseDir = portableMode ?
                AppDomain.CurrentDomain.BaseDirectory :
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "PandocGUI");

            templatesDir = Path.Combine(baseDir, "Templates");
            configFile = Path.Combine(baseDir, "templates.json");
            Templates = new List<Template>();

            // Creating templatesDir also creates baseDir, so SaveTemplates can write configFile
            // without making the folder itself; it must run before any save.
            EnsureDirectories();
            LoadTemplates();
        }

        private void EnsureDirectories()
        {
            Directory.CreateDirectory(templatesDir);
            Directory.CreateDirectory(Path.Combine(templatesDir, "html"));
            Directory.CreateDirectory(Path.Combine(templatesDir, "latex"));
            Directory.CreateDirectory(Path.Combine(templatesDir, "docx-reference"));
            Directory.CreateDirectory(Path.Combine(templatesDir, "css"));
        }

        public void LoadTemplates()
        {
            // With no file, Templates keeps its current list: empty when called from the
            // constructor, unchanged when called again later.
            if (File.Exists(configFile))
            {
                try
                {
                    string json = File.ReadAllText(configFile);
                    // A file containing the JSON literal null deserializes to null, which is
                    // replaced by an empty list.
                    Templates = JsonSerializer.Deserialize<List<Template>>(json) ?? new List<Template>();
                }
                catch
                {
                    // A read or parse error gives an empty list; the next save keeps the file's
                    // contents as templates.json.bak before overwriting it.
                    Templates = new List<Template>();
                    loadFailed = true;
                }
            }
        }

        public void SaveTemplates()
        {
            try
            {
                var options = new JsonSerializerOptions { WriteIndented = true };
                string json = JsonSerializer.Serialize(Templates, options);
                if (loadFailed) File.Copy(configFile, configFile + ".bak", true);
                File.WriteAllText(configFile, json);
                loadFailed = false;
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show($"Fehler beim Speichern der Templates: {ex.Message}");
            }
        }

        /// <summary>
        /// The type is not checked, so "latex" gives Templates\latex, while a name
        /// EnsureDirectories did not create gives a path that may not exist.
        /// </summary>
        public string GetTemplatesDirectory(string type)
        {
            return Path.Combine(templatesDir, type);
        }

        public void AddTemplate(Template template)
        {
            Templates.Add(template);
            SaveTemplates();
        }

        public void RemoveTemplate(Template template)
        {
            // Template does not override Equals, so removal matches by reference; a copy with
            // equal fields is not removed, though the file is still rewritten.
            Templates.Remove(template);
            SaveTemplates();
        }

        /// <summary>
        /// Writes the whole list, so it stores changes the caller has already made to objects in
        /// Templates.
        /// </summary>
        public void UpdateTemplate(Template template)
        {
            SaveTemplates();
        }
    }

    public class PresetManager
    {
        private string configFile;
        private bool loadFailed;
        public List<ConversionPreset> Presets { get; private set; }

        public PresetManager(bool portableMode = false)
        {
            if (portableMode)
            {
                configFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "presets.json");
            }
            else
            {
                configFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "PandocGUI", "presets.json");
            }

            // Unlike TemplateManager, no folder is created here, so a fresh profile may have no
            // PandocGUI folder until the first save.
            Presets = new List<ConversionPreset>();

            LoadPresets();
        }

        public void LoadPresets()
        {
            if (File.Exists(configFile))
            {
                try
                {
                    string json = File.ReadAllText(configFile);
                    Presets = JsonSerializer.Deserialize<List<ConversionPreset>>(json) ?? new List<ConversionPreset>();
                }
                catch
                {
                    Presets = new List<ConversionPreset>();
                    loadFailed = true;
                }
            }
        }

        public void SavePresets()
        {
            try
            {
                var options = new JsonSerializerOptions { WriteIndented = true };
                string json = JsonSerializer.Serialize(Presets, options);
                // Without this, a first save on a fresh profile, with no earlier TemplateManager
                // run, would fail because the folder is missing.
                Directory.CreateDirectory(Path.GetDirectoryName(configFile) );
                if (loadFailed) File.Copy(configFile, configFile + ".bak", true);
                File.WriteAllText(configFile, json);
                loadFailed = false;
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show($"Fehler beim Speichern der Presets: {ex.Message}");
            }
        }

        public void AddPreset(ConversionPreset preset)
        {
            Presets.Add(preset);
            SavePresets();
        }

        public void RemovePreset(ConversionPreset preset)
        {
            // As with templates, removal matches by reference, because ConversionPreset does not
            // override Equals.
            Presets.Remove(preset);
            SavePresets();
        }
    }
}
