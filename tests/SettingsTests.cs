/*
 * Round-trips export Settings through Save and Load by name. Settings, their mapping rules and the
 * layer template must come back as saved. A name saved in both the model's attributes folder and
 * the XS_PROJECT folder must be listed once and loaded from the model's copy. The field
 * initializer opens the shared model, and Dispose clears the options a test set.
 */
using System;
using System.IO;
using System.Linq;
using Dwg.ObjectMapping;
using Dwg.UI.Settings;
using Xunit;

namespace Dwg.UIFeature.Tests
{
    public class SettingsTests : IDisposable
    {
        private readonly string modelFolder = TestModel.Open();

        public void Dispose()
        {
            TestModel.Unset("XS_DWG_EXPORT_UPDATE_TS_LINEWORK_OPTION", "XS_PROJECT");
        }

        private static string Describe(MappingRule rule)
        {
            // Joins a rule's filter and setting fields with |, in the order the Setting
            // constructor takes them, so rules compare as strings; an empty filter name shows as
            // ||.
            return string.Join(
                "|", rule.Filter.ObjectType, rule.Filter.GroupingStyle, rule.Filter.FilterName, rule.Setting.IncludeInExport, rule.Setting.Color,
                rule.Setting.LineStyle, rule.Setting.LineWeight, rule.Setting.PaperSpace, rule.Setting.LayerName);
        }

        private static Settings NewSettings(string prefix)
        {
            var rules = new ObjectMappingRules { LayerTemplate = "template.dwt" };
            rules.MappingRules.Add(new MappingRule(
                new Filter("Part", GroupingStyle.Block, "Beams"),
                new Setting(true, AttributeStyle.DefaultImporting, AttributeStyle.KeepUntouched, AttributeStyle.DefaultImporting, true, "STEEL")));
            rules.MappingRules.Add(new MappingRule(
                new Filter("DrawingObject", GroupingStyle.None, string.Empty),
                new Setting(false, AttributeStyle.KeepUntouched, AttributeStyle.DefaultImporting, AttributeStyle.KeepUntouched, false, "0")));
            return new Settings
                {
                    FileExtension = ".dxf",
                    FilePrefix = prefix,
                    FileSuffix = "_S",
                    FileVersion = "Dwg.UI.DwgFileVersion.vAC18",
                    SnapshotScale = "2.5",
                    OpenFolderWhenDone = true,
                    UpdateExisting = true,
                    SnapshotToModelSpace = true,
                    EmbedImages = true,
                    WithoutBlocks = true,
                    CoordinateStringToUse = "Basepoint Grid A",
                    Rules = rules
                };
        }

        [Fact]
        public void SavedSettingsAreListedAndLoadBackWithTheirRules()
        {
            // With the update option on, the saved UpdateExisting true loads back as true; the
            // second test, run with the option off, expects false instead.
            Environment.SetEnvironmentVariable("XS_DWG_EXPORT_UPDATE_TS_LINEWORK_OPTION", "true");
            NewSettings("P_").Save("job");

            var loaded = new Settings();
            // SettingFiles lists a saved setting by its bare name, without folder or .dwgsetting
            // extension.
            Assert.Contains("job", loaded.SettingFiles());
            loaded.Load("job");

            // The scalar settings are compared as one array, so a mismatch shows every field side
            // by side.
            Assert.Equal(
                new object[] { ".dxf", "P_", "_S", "Dwg.UI.DwgFileVersion.vAC18", "2.5", true, true, true, true, true, "Basepoint Grid A" },
                new object[]
                    {
                        loaded.FileExtension, loaded.FilePrefix, loaded.FileSuffix, loaded.FileVersion, loaded.SnapshotScale, loaded.OpenFolderWhenDone,
                        loaded.UpdateExisting, loaded.SnapshotToModelSpace, loaded.EmbedImages, loaded.WithoutBlocks, loaded.CoordinateStringToUse
                    });
            Assert.Equal(
                new[]
                    {
                        "Part|Block|Beams|True|DefaultImporting|KeepUntouched|DefaultImporting|True|STEEL",
                        "DrawingObject|None||False|KeepUntouched|DefaultImporting|KeepUntouched|False|0"
                    },
                loaded.Rules.MappingRules.Select(Describe));
            Assert.Equal("template.dwt", loaded.Rules.LayerTemplate);
        }

        [Fact]
        public void NameInTwoDataFoldersLoadsFromTheFirstWithoutUpdateUnlessTheOptionAllows()
        {
            var project = Path.Combine(modelFolder, "project");
            Directory.CreateDirectory(project);
            var settings = NewSettings("from project");
            settings.Save("shared");
            // Save writes into the model's attributes folder. Copying that file gives the project
            // folder a version with the "from project" prefix before the model's copy is
            // overwritten.
            File.Copy(Path.Combine(modelFolder, "attributes", "shared.dwgsetting"), Path.Combine(project, "shared.dwgsetting"), true);
            settings.FilePrefix = "from model";
            settings.Save("shared");
            Environment.SetEnvironmentVariable("XS_PROJECT", project);

            var loaded = new Settings();
            // The name exists in two folders but is listed only once.
            Assert.Single(loaded.SettingFiles(), "shared");
            loaded.Load("shared");

            // The model folder's copy wins over the project folder's. UpdateExisting was saved as
            // true but loads as false, because the update option is not set here.
            Assert.Equal("from model", loaded.FilePrefix);
            Assert.False(loaded.UpdateExisting);
        }
    }
}
