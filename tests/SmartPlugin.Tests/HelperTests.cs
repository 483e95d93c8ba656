/*
 * Checks three helpers of the plugin: Log.lang's choice of text by Log.ServLang, the path of
 * Log.Info and Log.Error into the dated log file, and Common.CheckForUpdate against a
 * PluginUpdateService hosted in-process at Plugin.CloudServer. The update tests build their
 * fixtures at run time. They compile an assembly that holds only a chosen version, and a small
 * updater that writes a marker file next to its first argument. The outcome therefore shows up in
 * the file system.
 */
using System;
using System.CodeDom.Compiler;
using System.IO;
using System.ServiceModel;
using Microsoft.CSharp;
using PluginService;
using Xunit;

namespace SmartPlugin.Tests
{
    public class HelperTests
    {
        [Fact]
        public void LangPicksTheTextOfTheLanguageAndFormatsIt()
        {
            // ServLang is shared static state, so it is saved here and restored in finally;
            // otherwise other tests would see the language this one sets.
            string saved = Log.ServLang;
            try
            {
                Log.ServLang = "ru";
                // With ServLang "ru" the first text is chosen; with "en" the second. The chosen
                // text is then formatted with the arguments.
                Assert.Equal("Стол 5", Log.lang("Стол {0}", "Table {0}", 5));
                Log.ServLang = "en";
                Assert.Equal("Table 5", Log.lang("Стол {0}", "Table {0}", 5));
                // Six values passed as one object array exercise the params form; the first text
                // is never formatted here, so a dash does.
                Assert.Equal("1 2 3 4 5 6", Log.lang("-", "{0} {1} {2} {3} {4} {5}", new object[] { 1, 2, 3, 4, 5, 6 }));
            }
            finally
            {
                Log.ServLang = saved;
            }
        }

        [Fact]
        public void LogCallsReachThePluginLogWithTheCallersName()
        {
            using (new PluginHost())
            {
                Log.Info("info marker");
                Log.Error("error marker", new InvalidOperationException("the cause"));
                string log;
                // The file is opened with FileShare.ReadWrite because the plugin's log writer may
                // still hold it open while the host is up. Its name is PluginName, an underscore,
                // then Plugin._logDate as yyyy-MM-dd, then ".log".
                using (StreamReader reader = new StreamReader(new FileStream(Path.Combine(Plugin.PluginPath, Plugin.PluginName + "_" + Plugin._logDate.ToString("yyyy-MM-dd") + ".log"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                    log = reader.ReadToEnd();
                // The level is followed by two spaces, then the calling method's name and an
                // opening parenthesis. So a log line is expected to name the test method that made
                // the call.
                Assert.Contains("INFO  LogCallsReachThePluginLogWithTheCallersName(", log);
                Assert.Contains("): info marker", log);
                Assert.Contains("): error marker", log);
                Assert.Contains("the cause", log);
            }
        }

        private static void Compile(string output, string source)
        {
            // GenerateExecutable follows the extension, so one helper builds both the .dll fixture
            // and the .exe updater. Any compile error fails the test through Assert.Empty.
            CompilerParameters parameters = new CompilerParameters { GenerateExecutable = output.EndsWith(".exe"), OutputAssembly = output };
            CompilerResults results = new CSharpCodeProvider().CompileAssemblyFromSource(parameters, source);
            Assert.Empty(results.Errors);
        }

        private static void CheckForUpdate(string pluginVersion)
        {
            // A folder named by a new Guid keeps each run's fixtures apart.
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            // The assembly's simple name comes from the output file name, which the later
            // assertion on its Name relies on.
            Compile(Path.Combine(folder, Plugin.PluginName + ".dll"), "[assembly: System.Reflection.AssemblyVersion(\"" + pluginVersion + "\")]");
            Compile(Path.Combine(folder, "PluginUpdater.exe"), "class Updater { static void Main(string[] args) { System.IO.File.WriteAllText(args[0] + \".ran\", \"ran\"); } }");
            // Outputs of earlier runs are deleted first so the assertions see only what this call
            // writes.
            File.Delete(Plugin.plug_updater);
            File.Delete(Plugin.new_plugin);
            File.Delete(Plugin.new_plugin + ".ran");
            // The service answers at the address the plugin asks and is closed when the block
            // ends, after the check has returned.
            using (ServiceHost service = PluginUpdateService.Open(folder, Plugin.CloudServer))
                Common.CheckForUpdate();
        }

        [Fact]
        public void CheckForUpdateWritesANewerPluginAndStartsTheUpdater()
        {
            CheckForUpdate("99.0.0.0");
            Assert.Equal(Plugin.PluginName, System.Reflection.AssemblyName.GetAssemblyName(Plugin.new_plugin).Name);
            Assert.True(File.Exists(Plugin.plug_updater));
            // The updater runs as a separate process, so the test polls for its marker up to 300
            // times at 100 ms, about 30 seconds.
            for (int i = 0; i < 300 && !File.Exists(Plugin.new_plugin + ".ran"); i++) System.Threading.Thread.Sleep(100);
            Assert.True(File.Exists(Plugin.new_plugin + ".ran"));
        }

        [Fact]
        public void CheckForUpdateWritesNothingWithoutANewerPlugin()
        {
            CheckForUpdate("0.1.0.0");
            Assert.False(File.Exists(Plugin.plug_updater));
            Assert.False(File.Exists(Plugin.new_plugin));
        }
    }
}
