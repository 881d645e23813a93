using System;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LanraDor.Tests
{
    /// <summary>
    /// The tests' own machine: HOME (set by test.runsettings, HKCU emptied here), Mono's HKLM
    /// registry and the engine stand-in's state in a temp folder, and InstallPath registered as
    /// the installer would (the engine is in its x64/).
    /// </summary>
    public static class Installed
    {
        public static readonly string Engine;

        static Installed()
        {
            string root = Path.Combine(Path.GetTempPath(), "lanrador-tests-" + Guid.NewGuid().ToString("N"));
            Engine = Path.Combine(root, "engine");
            Directory.CreateDirectory(Engine);
            string userRegistry = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), ".mono", "registry");
            if (Directory.Exists(userRegistry))
                Directory.Delete(userRegistry, true);
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(root, "registry"));
            Environment.SetEnvironmentVariable("ENGINE_STANDIN_DIR", Engine);
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"Software\MyTalkey\Talkey"))
                key.SetValue("InstallPath", AppDomain.CurrentDomain.BaseDirectory);
        }

        /// <summary>Runs the set-up above once.</summary>
        public static void Ensure() { }

        /// <summary>A connected token with this PIN and these attempts left; nobody logged in.</summary>
        public static void Token(string pin, int attempts = 3)
        {
            File.WriteAllText(Path.Combine(Engine, "token"), pin);
            File.WriteAllText(Path.Combine(Engine, "attempts"), attempts.ToString());
            File.Delete(Path.Combine(Engine, "logged"));
        }

        public static void NoToken()
        {
            File.Delete(Path.Combine(Engine, "token"));
        }

        public static string Log()
        {
            string log = Path.Combine(Engine, "engine.log");
            return File.Exists(log) ? File.ReadAllText(log) : "";
        }

        /// <summary>
        /// Runs act on each tick while a dialog is open, as the user's hand: the last open form
        /// and the tick number; after 40 ticks the dialog is disposed.
        /// </summary>
        public static Timer User(Action<Form, int> act)
        {
            int tick = 0;
            Timer timer = new Timer { Interval = 300 };
            timer.Tick += (s, e) =>
            {
                if (Application.OpenForms.Count == 0)
                    return;
                Form form = Application.OpenForms[Application.OpenForms.Count - 1];
                // A dialog that never closes fails its test instead of hanging the run.
                if (tick > 40)
                    form.Dispose();
                else
                    act(form, tick++);
            };
            timer.Start();
            return timer;
        }

        public static Control Find(Form form, string name)
        {
            return form.Controls.Find(name, true)[0];
        }
    }
}
