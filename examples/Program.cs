// Does what the converter's main program does with the library: adds a template and a preset,
// then prints both lists as they stand in templates.json and presets.json.
// Usage: Example.exe [--portable] TEMPLATE-NAME TEMPLATE-TYPE PRESET-NAME OUTPUT-FORMAT
using System;
using System.IO;
using System.Linq;
using PandocGUI;

class Program
{
    static void Main(string[] args)
    {
        bool portable = args.Length > 0 && args[0] == "--portable";
        string[] a = args.Skip(portable ? 1 : 0).ToArray();
        var templates = new TemplateManager(portable);
        var presets = new PresetManager(portable);

        templates.AddTemplate(new Template
        {
            Name = a[0],
            Type = a[1],
            FilePath = Path.Combine(templates.GetTemplatesDirectory(a[1]), a[0]),
            LastUsed = DateTime.Now
        });
        presets.AddPreset(new ConversionPreset { Name = a[2], OutputFormat = a[3] });

        foreach (var t in templates.Templates)
            Console.WriteLine($"Template: {t.Name} ({t.Type}) {t.FilePath}");
        foreach (var p in presets.Presets)
            Console.WriteLine($"Preset: {p.Name} -> {p.OutputFormat}");
    }
}
