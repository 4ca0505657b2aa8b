using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Loader;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ContactTransfer2.Tests
{
    /// <summary>
    /// One stand-in phone, as a fresh process would have it: the phone, the app and the libraries
    /// are loaded into a load context of their own, so each phone has its own static state.
    /// </summary>
    public sealed class PhoneHost : IDisposable
    {
        class PhoneContext : AssemblyLoadContext
        {
            static readonly string Bin = Path.GetDirectoryName(typeof(PhoneHost).Assembly.Location);

            protected override Assembly Load(AssemblyName name)
            {
                var path = Path.Combine(Bin, name.Name + ".dll");
                bool framework = File.Exists(Path.Combine(RuntimeEnvironment.GetRuntimeDirectory(), name.Name + ".dll"));
                return !framework && File.Exists(path) ? LoadFromAssemblyPath(path) : null;
            }
        }

        readonly PhoneContext _context = new PhoneContext();
        readonly dynamic _phone;
        readonly StringWriter _output = new StringWriter();

        public string Folder { get; }

        /// <summary>
        /// A phone on a new folder, or on the folder of an earlier phone (the same phone started again).
        /// </summary>
        public PhoneHost(string folder = null, Action<string> prepare = null)
        {
            Folder = folder ?? Path.Combine(Path.GetTempPath(), "ct2-phone-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            prepare?.Invoke(Folder);
            var type = _context.LoadFromAssemblyPath(Path.Combine(Path.GetDirectoryName(typeof(PhoneHost).Assembly.Location), "Phone.dll")).GetType("Phone.Phone");
            _phone = Activator.CreateInstance(type, Folder);
            _phone.Output = TextWriter.Synchronized(_output);
            _phone.WaitSeconds = 40;
            _phone.Start();
        }

        public string Screen => _phone.Screen;

        public List<string> Events => ((List<string>)_phone.Events).ToList();

        /// <summary>
        /// Runs the commands, then waits until the phone has settled, so a check reads what they did.
        /// </summary>
        public void Run(params string[] commands)
        {
            foreach (var command in commands)
                _phone.Run(command);
            _phone.Settle();
        }

        /// <summary>
        /// Waits until the screen shows the text and the phone has settled, and fails with the screen when it does not show it.
        /// </summary>
        public void Shows(string text, int seconds = 40)
        {
            Assert.True((bool)_phone.WaitFor(text, seconds), $"the phone does not show \"{text}\":\n{Screen}");
            _phone.Settle();
        }

        /// <summary>
        /// A static member of the app's code in this phone, e.g. ("ContactTransfer2.Helpers.Utils.SettingsProvider", "LimitContacts").
        /// </summary>
        public object Static(string typeName, string member)
        {
            var type = _context.Assemblies.Select(x => x.GetType(typeName)).First(x => x != null);
            var flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static;
            return type.GetField(member, flags)?.GetValue(null) ?? type.GetProperty(member, flags)?.GetValue(null);
        }

        public string FileText(string name) => File.ReadAllText(Path.Combine(Folder, name));

        public void Dispose()
        {
            _phone.Quit();
        }
    }
}
