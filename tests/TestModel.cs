using System;
using System.IO;
using Xunit;

// The tests share the process's environment variables, which stand for the host's options.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Dwg.UIFeature.Tests
{
    /// <summary>
    /// One model folder for the whole run, since the property handler reads its attribute files
    /// once per process. Its contentattributes.lst includes a file that lies in the firm folder, a
    /// later search path.
    /// </summary>
    internal static class TestModel
    {
        private static readonly string Folder = Create();

        /// <summary>
        /// Makes the model folder on the first call, and sets the options that point to it.
        /// </summary>
        public static string Open()
        {
            return Folder;
        }

        private static string Create()
        {
            var folder = Path.Combine(Path.GetTempPath(), "dwg-ui-tests-" + Guid.NewGuid().ToString("N"));
            var firm = Path.Combine(folder, "firm");
            Directory.CreateDirectory(Path.Combine(folder, "attributes"));
            Directory.CreateDirectory(firm);
            File.WriteAllText(Path.Combine(folder, "contentattributes.lst"), "// drawing attributes\n[INCLUDE types.lst]\n");
            File.WriteAllText(
                Path.Combine(firm, "types.lst"),
                "// name type\nCOPIES INTEGER\nAREA FLOAT\nOWNER CHARACTER\nPLOTTED INTEGER 0 0 0 0 Date dd.mm.yyyy\n");
            Environment.SetEnvironmentVariable("MODEL_PATH", folder);
            Environment.SetEnvironmentVariable("XS_FIRM", firm);
            return folder;
        }

        /// <summary>
        /// Unsets the advanced options a test set.
        /// </summary>
        public static void Unset(params string[] options)
        {
            foreach (var option in options)
                Environment.SetEnvironmentVariable(option, null);
        }
    }
}
