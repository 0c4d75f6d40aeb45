/*
 * Runs the example under mono in a fresh temporary folder per test and checks its exit code, its
 * output and the proxy DLL it leaves there. The constructor copies the executable, the subassembly
 * DLL and the template into that folder, each test edits or deletes the template before calling
 * Run, and Dispose deletes the folder. The tests cover the first compile, reuse and recompile
 * decided by the template's write time, a missing template and a template that does not compile.
 */
namespace Tests
{
    using System.Diagnostics;
    using Xunit;

    // Each case runs the example in a new folder, as the static constructor runs once a process.
    public class SubassemblyTests : IDisposable
    {
        /// <summary>
        /// Suffix shared by every expected line after the method name; the recompile case expects
        /// it followed by " changed".
        /// </summary>
        private const string Values = ": Graben_verbaut_Bettungstyp_3_variabel_V2021 318aa245302f4b7493a2f556f4bb8ccb.xaml 13.2.1758.0";

        private static readonly string[] Answers =
        {
            "GetLogicalNames" + Values, "GetInputParameters" + Values, "GetOutputParameters" + Values, "Draw" + Values
        };

        // tests/bin/<Configuration>
        private static readonly DirectoryInfo Build = new DirectoryInfo(AppContext.BaseDirectory).Parent!;

        /// <summary>
        /// xUnit builds a new instance per test, so each case gets its own empty folder.
        /// </summary>
        private readonly string _folder = Directory.CreateTempSubdirectory().FullName;

        private string Template => Path.Combine(_folder, "ProxyDllTemplate.tpl");

        private string Proxy => Path.Combine(_folder, "318aa245302f4b7493a2f556f4bb8ccb_Proxy.dll");

        public SubassemblyTests()
        {
            // For example, with Build at tests/bin/Debug this resolves to example/bin/Debug/net48.
            string example = Path.Combine(Build.Parent!.Parent!.FullName, "..", "example", "bin", Build.Name, "net48");
            foreach (string file in new[] { "Example.exe", "318aa245302f4b7493a2f556f4bb8ccb.dll", "ProxyDllTemplate.tpl" })
            {
                File.Copy(Path.Combine(example, file), Path.Combine(_folder, file));
            }
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        private (int ExitCode, string Output) Run()
        {
            var start = new ProcessStartInfo("mono", "Example.exe") { WorkingDirectory = _folder, RedirectStandardOutput = true, RedirectStandardError = true };
            using Process run = Process.Start(start)!;
            // Stderr is appended after stdout so compiler messages can be searched; WaitForExit
            // must come before reading ExitCode.
            string output = run.StandardOutput.ReadToEnd() + run.StandardError.ReadToEnd();
            run.WaitForExit();
            return (run.ExitCode, output);
        }

        /// <summary>
        /// RemoveEmptyEntries drops the empty piece after the final newline, so four printed lines
        /// match the four Answers.
        /// </summary>
        private static string[] Lines(string output) => output.Split('\n', StringSplitOptions.RemoveEmptyEntries);

        [Fact]
        public void FirstUseCompilesTheTemplateAndTheCallsReachTheProxy()
        {
            var (exitCode, output) = Run();

            Assert.Equal(0, exitCode);
            Assert.Equal(Answers, Lines(output));
            Assert.True(File.Exists(Proxy));
        }

        [Fact]
        public void ProxyIsCompiledAgainOnlyWhenTheTemplateIsNewer()
        {
            Run();
            DateTime proxyWritten = File.GetLastWriteTime(Proxy);
            File.WriteAllText(Template, File.ReadAllText(Template).Replace("%Version_Proxy%", "%Version_Proxy% changed"));

            // With the template an hour older than the proxy, the edit is ignored and the old
            // output remains.
            File.SetLastWriteTime(Template, proxyWritten.AddHours(-1));
            Assert.Equal(Answers, Lines(Run().Output));

            // An hour newer makes the edited template take effect, adding " changed" to each line.
            File.SetLastWriteTime(Template, proxyWritten.AddHours(1));
            Assert.Equal(Answers.Select(answer => answer + " changed"), Lines(Run().Output));

            // Without a template the run must fail before any call succeeds, and the proxy keeps
            // its write time.
            File.Delete(Template);
            proxyWritten = File.GetLastWriteTime(Proxy);
            var (exitCode, output) = Run();
            Assert.NotEqual(0, exitCode);
            Assert.DoesNotContain(Values, output);
            Assert.Equal(proxyWritten, File.GetLastWriteTime(Proxy));
        }

        [Fact]
        public void TemplateThatDoesNotCompileFails()
        {
            File.WriteAllText(Template, "not C#");

            var (exitCode, output) = Run();

            Assert.NotEqual(0, exitCode);
            Assert.Contains("Failed to compile assembly from source!", output);
        }
    }
}
