// A second phone: the Device program as its own process with its own HOME, driven by typed commands.
using System.Diagnostics;
using System.Text;

namespace DorlaFen.Tests
{
    public sealed class PhoneProcess : IDisposable
    {
        readonly Process process;
        public readonly string Home;
        public string Screen { get; private set; }

        public PhoneProcess(string home = null)
        {
            Home = home ?? Path.Combine(Path.GetTempPath(), "dorlafen-phone-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Home);
            var psi = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Device.dll"))
            {
                RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false,
                WorkingDirectory = AppContext.BaseDirectory,
            };
            foreach (var (k, v) in AppFixture.Settings(AppFixture.Url, Home)) psi.Environment[k] = v;
            process = Process.Start(psi);
            Screen = ReadToPrompt();
        }

        // Types one command and returns what the phone prints for it.
        public string Do(string command)
        {
            process.StandardInput.WriteLine(command);
            return Screen = ReadToPrompt();
        }

        string ReadToPrompt()
        {
            var sb = new StringBuilder();
            string line;
            while ((line = process.StandardOutput.ReadLine()) != null && line != "> ") sb.AppendLine(line);
            return sb.ToString();
        }

        // Registers a new user on this phone through the login screen; the phone then shows MainActivity.
        public PhoneProcess Register(string name, string email, string password = "password1")
        {
            foreach (var line in new[] { "tap btnTabRegister", "type editName " + name, "type editUsername " + email, "type editPassword " + password, "tap btnLogin", "wait" })
                Do(line);
            return this;
        }

        public void Dispose()
        {
            try { process.StandardInput.WriteLine("quit"); if (!process.WaitForExit(5000)) process.Kill(); } catch { }
        }
    }
}
