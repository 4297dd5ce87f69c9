using System.IO;
using System.Linq;
using System.Reflection;

namespace OneWireTool.Properties
{
    /// <summary>The build's date and the files shipped beside OneWireTool.exe.</summary>
    public static class Resources
    {
        private static Assembly Assembly => typeof(Resources).Assembly;
        private static string ExeDirectory => Path.GetDirectoryName(Assembly.Location);

        /// <summary>When the program was built (written by the build).</summary>
        public static string BuildDate => Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().First(a => a.Key == "BuildDate").Value;

        public static string HelpFilePath => Path.Combine(ExeDirectory, "Manual.txt");
        public static string ChangelogFilePath => Path.Combine(ExeDirectory, "Changelog.txt");
        public static string FirmwareLoaderFilePath => Path.Combine(ExeDirectory, "FirmwareLoader.exe");
    }
}
