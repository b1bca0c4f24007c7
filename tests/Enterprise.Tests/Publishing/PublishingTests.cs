/*
 * Runs the publishing classes against a separate publisher service process.
 * PublisherServiceFixture starts that process, waits for its listening line, signs a new module in
 * and registers it, then lends each test publishers, plug-in configurations, package installs and
 * console commands. Lines the process writes go into a blocking queue that Next scans, so each
 * call only sees lines not yet taken. Publishers and configurations are created in a second
 * application domain, and every extension a test installs is recorded so Dispose can delete its
 * files after the domain is unloaded and the process is told to end.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using CommonCL;
using PluginCL;
using PublisherCL;
using RemoteObjectCL;
using Xunit;

namespace Enterprise.Tests.Publishing
{
    /// <summary>
    /// Starts the publisher service stand-in (stubs/PublisherService), signs a module in and registers
    /// it; the example plug-in's dialog answers OK by itself. The module's service clients live in an
    /// application domain of their own configured by this assembly's config: under Mono, once code
    /// elsewhere in the run starts System.Web's runtime (HttpUtility), the test domain, which has no
    /// entry assembly, reads no config file any more.
    /// </summary>
    public sealed class PublisherServiceFixture : IDisposable
    {
        /// <summary>
        /// Runs every posted callback immediately on the thread that posts it, so callbacks never
        /// wait in a queue and run in the order they are posted.
        /// </summary>
        private sealed class InOrder : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => d(state);
        }

        /// <summary>
        /// Filled by the output handler on the process's reader thread and drained by Next; lines
        /// that Next skips over are gone for good.
        /// </summary>
        private readonly BlockingCollection<string> _lines = new BlockingCollection<string>();
        /// <summary>
        /// Every id passed to Install, so Dispose can remove its settings file and extension
        /// folder.
        /// </summary>
        private readonly ConcurrentBag<string> _installed = new ConcurrentBag<string>();
        /// <summary>
        /// Shares this domain's base directory and configuration file, so the module's assemblies
        /// load there and its service clients read the same configuration.
        /// </summary>
        private readonly AppDomain _module = AppDomain.CreateDomain("module", null, new AppDomainSetup
        {
            ApplicationBase = AppDomain.CurrentDomain.BaseDirectory,
            ConfigurationFile = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile
        });

        public PublisherServiceFixture()
        {
            // tests/Enterprise.Tests/bin/<Configuration>/net48
            DirectoryInfo bin = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\'));
            // From net48 up through the configuration folder, bin, Enterprise.Tests and tests to
            // the repository root; bin.Parent.Name is the build configuration, reused so the
            // helper binaries match this build.
            string root = bin.Parent.Parent.Parent.Parent.Parent.FullName;
            PluginFile = Path.Combine(root, "stubs", "ExamplePlugin", "bin", bin.Parent.Name, "net48", "ExamplePlugin.dll");
            // Redirected input lets Send and Dispose talk to the process; redirected output feeds
            // _lines through the handler below.
            Service = Process.Start(new ProcessStartInfo(Path.Combine(root, "stubs", "PublisherService", "bin", bin.Parent.Name, "net48", "PublisherService.exe"))
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            });
            Service.OutputDataReceived += (s, e) => { if (e.Data != null) _lines.Add(e.Data); };
            Service.BeginOutputReadLine();
            // Waits up to 20 seconds for a line starting with "listening" before any call reaches
            // the service; construction fails if it never comes.
            Assert.NotNull(Next("listening", 20000));

            // The example plug-in reads this so its dialog answers OK by itself; it is set before
            // any helper process starts, so those processes inherit it.
            Environment.SetEnvironmentVariable("EXAMPLE_PLUGIN_ANSWER", "OK");
            ModuleId = Guid.NewGuid().ToString("N");
            CytaNixPublisher publisher = Publisher();
            string token = null;
            // Sign-in must succeed before Register; the token is then kept in Token, which
            // Publisher, Configuration and RemoveDataProviderFromCloud hand on.
            Assert.Equal(CytaNixPublisher.ACCESS_TOKEN_RESULT.SUCCESS, publisher.GetAccessToken(ModuleId, "merchant", "Secret1", ref token));
            Assert.True(publisher.Register(ModuleId, token));
            Token = token;
        }

        public Process Service { get; }
        public string PluginFile { get; }
        public IEventLog Log { get; } = new TestLog();
        public string ModuleId { get; }
        public string Token { get; }
        public Settings Settings { get; } = new Settings();

        /// <summary>
        /// A publisher of the module, in the module's domain.
        /// </summary>
        public CytaNixPublisher Publisher()
        {
            // The publisher is created in the module domain and the properties below are set on
            // that instance; Log is a TestLog, which that domain can call back into.
            CytaNixPublisher publisher = (CytaNixPublisher)_module.CreateInstanceAndUnwrap(typeof(CytaNixPublisher).Assembly.FullName, typeof(CytaNixPublisher).FullName);
            publisher.ModuleId = ModuleId;
            publisher.AccessToken = Token;
            publisher.EventLog = Log;
            publisher.Tracing = true;
            return publisher;
        }

        /// <summary>
        /// CytaNixPublisher.RemoveDataProviderFromCloud in the module's domain.
        /// </summary>
        public bool RemoveDataProviderFromCloud(string id)
        {
            // The lambda captures nothing and reads its arguments from the module domain's data,
            // then stores its result there; DoCallBack returns once the callback has run, so the
            // result can be read straight after.
            _module.SetData("remove", new[] { ModuleId, Token, id });
            _module.DoCallBack(() =>
            {
                string[] remove = (string[])AppDomain.CurrentDomain.GetData("remove");
                AppDomain.CurrentDomain.SetData("removed", CytaNixPublisher.RemoveDataProviderFromCloud(remove[0], remove[1], remove[2]));
            });
            // Unboxes the bool the callback stored under "removed".
            return (bool)_module.GetData("removed");
        }

        /// <summary>
        /// Sends a console command to the stand-in.
        /// </summary>
        public void Send(string command)
        {
            Service.StandardInput.WriteLine(command);
        }

        /// <summary>
        /// The next line of the stand-in that starts with <paramref name="prefix"/>.
        /// </summary>
        public string Next(string prefix, int timeoutMilliseconds)
        {
            string line;
            // Each wait gets the full timeout again, so a steady stream of other lines can keep
            // Next going past timeoutMilliseconds; it returns null only after one wait in which no
            // line came.
            while (_lines.TryTake(out line, timeoutMilliseconds))
            {
                if (line.StartsWith(prefix))
                {
                    return line;
                }
            }
            return null;
        }

        /// <summary>
        /// Installs the example plug-in from its package as extension <paramref name="id"/> and
        /// writes its settings file; its setting.
        /// </summary>
        public DataExtensionSetting Install(string id, out int lastProgress, out Exception error)
        {
            // The package is a gzip of one DataExtension element holding the plug-in's bytes as
            // base64, written to the temp folder under the extension id.
            string package = Path.Combine(Path.GetTempPath(), id + ".xml.gz");
            using (GZipStream zip = new GZipStream(File.Create(package), CompressionMode.Compress))
            {
                new XElement("DataExtension", new XAttribute("Id", id),
                    new XElement("File", new XAttribute("Name", "ExamplePlugin.dll"), Convert.ToBase64String(File.ReadAllBytes(PluginFile)))).Save(zip);
            }
            _installed.Add(id);
            int progress = -1;
            Exception failure = null;
            ManualResetEventSlim done = new ManualResetEventSlim();
            // The package file's URI serves as the download URL, so the installer reads it
            // straight from disk into the data extension path.
            PluginInstaller installer = new PluginInstaller { DownloadURL = new Uri(package).AbsoluteUri, InstallPath = Settings.DataExtensionPath, Id = id };
            installer.InstallProgressChanged += e => progress = e.ProgressPercentage;
            installer.InstallCompleted += (s, e) => { failure = e.Error; done.Set(); };
            // The events run in the order they are posted, as on the program's window thread.
            SynchronizationContext.SetSynchronizationContext(new InOrder());
            installer.InstallAsync();
            // Cleared right after the call, so only the install started here picks up InOrder and
            // the test thread is left without a context.
            SynchronizationContext.SetSynchronizationContext(null);
            // Waits at most ten seconds; if completion never comes, lastProgress and error keep
            // what was seen so far, -1 and null when nothing happened.
            done.Wait(10000);
            File.Delete(package);
            lastProgress = progress;
            error = failure;

            char separator = Path.DirectorySeparatorChar;
            // A relative path built with the platform separator: for id ext1 on Windows it is
            // \DataExtensions\ext1\ExamplePlugin.dll.
            DataExtensionSetting setting = new DataExtensionSetting { Id = id, Path = string.Format("{0}DataExtensions{0}{1}{0}ExamplePlugin.dll", separator, id) };
            // The settings file is written even when the install reported an error.
            File.WriteAllText(SettingsFile(id), Serializer<DataExtensionSetting>.ToString(setting));
            return setting;
        }

        /// <summary>
        /// The `{Id}.SETTINGS` file of an extension.
        /// </summary>
        public string SettingsFile(string id)
        {
            return Path.Combine(Settings.UserDataPath, id + ".SETTINGS");
        }

        /// <summary>
        /// A configuration of extension <paramref name="id"/> with the service's contents loaded, in the
        /// module's domain (its Contents come as copies).
        /// </summary>
        public PluginFactoryConfiguration Configuration(string id)
        {
            // Created in the module domain; GetMessages loads what the service holds for this
            // module and extension into Contents.
            PluginFactoryConfiguration configuration = (PluginFactoryConfiguration)_module.CreateInstanceAndUnwrap(typeof(PluginFactoryConfiguration).Assembly.FullName, typeof(PluginFactoryConfiguration).FullName);
            configuration.AccessToken = Token;
            configuration.Identifier = ModuleId;
            configuration.DataProviderIdentifier = id;
            configuration.Log = Log;
            configuration.GetMessages();
            return configuration;
        }

        public void Dispose()
        {
            // The module domain goes first; closing standard input lets the process end, with five
            // seconds allowed, and installed files are removed last.
            AppDomain.Unload(_module);
            Service.StandardInput.Close();
            Service.WaitForExit(5000);
            foreach (string id in _installed)
            {
                File.Delete(SettingsFile(id));
                Directory.Delete(Path.Combine(Settings.DataExtensionPath, id), true);
            }
        }
    }

    /// <summary>
    /// The test log, written from either domain.
    /// </summary>
    public sealed class TestLog : MarshalByRefObject, IEventLog
    {
        /// <summary>
        /// One log file in the temp folder serves calls from both domains.
        /// </summary>
        private readonly CommonCL.EventLog _file = new CommonCL.EventLog(Path.Combine(Path.GetTempPath(), "publishing-tests"), true);

        public void WriteEntry(string entry)
        {
            _file.WriteEntry(entry);
        }
    }

    /// <summary>
    /// In the WinForms collection: the helper process shows the plug-in's window on the same
    /// display, where it would take the keys typed into another test's swipe dialog.
    /// </summary>
    [Collection("WinForms")]
    public class PublishingTests : IClassFixture<PublisherServiceFixture>
    {
        private readonly PublisherServiceFixture _service;

        public PublishingTests(PublisherServiceFixture service)
        {
            _service = service;
        }

        private static string NewId()
        {
            // "ext" plus the first 12 hex digits of a new GUID, so each test gets its own
            // extension folder and settings file.
            return "ext" + Guid.NewGuid().ToString("N").Substring(0, 12);
        }

        [Theory]
        [InlineData("merchant", "Secret1", CytaNixPublisher.ACCESS_TOKEN_RESULT.SUCCESS)]
        [InlineData("merchant", "wrong", CytaNixPublisher.ACCESS_TOKEN_RESULT.UNAUTHORIZED)]
        [InlineData("viewer", "Secret2", CytaNixPublisher.ACCESS_TOKEN_RESULT.FORBIDDEN)]
        public void SigningInGivesATokenThatRegistersTheModule(string user, string password, CytaNixPublisher.ACCESS_TOKEN_RESULT expected)
        {
            string moduleId = Guid.NewGuid().ToString("N");
            CytaNixPublisher publisher = _service.Publisher();
            string token = "before";

            // The token starts as "before", so a changed value shows that GetAccessToken wrote
            // one; only SUCCESS changes it, and only that token registers the module.
            Assert.Equal(expected, publisher.GetAccessToken(moduleId, user, password, ref token));
            Assert.Equal(expected == CytaNixPublisher.ACCESS_TOKEN_RESULT.SUCCESS, token != "before");
            Assert.Equal(expected == CytaNixPublisher.ACCESS_TOKEN_RESULT.SUCCESS, publisher.Register(moduleId, token));
        }

        [Fact]
        public void InstallingUnpacksThePackageIntoTheExtensionFolder()
        {
            string id = NewId();

            _service.Install(id, out int progress, out Exception error);

            Assert.Null(error);
            // Progress ends at 100 and the unpacked dll matches the built plug-in byte for byte.
            Assert.Equal(100, progress);
            Assert.Equal(File.ReadAllBytes(_service.PluginFile), File.ReadAllBytes(Path.Combine(_service.Settings.DataExtensionPath, id, "ExamplePlugin.dll")));
        }

        [Fact]
        public void APluginIsConfiguredInItsHelperThenEnabledDisabledAndRemoved()
        {
            string id = NewId();
            DataExtensionSetting setting = _service.Install(id, out _, out _);
            CytaNixPublisher publisher = _service.Publisher();
            CytaNixDataProvider provider = new CytaNixDataProvider { DataExtensionSetting = setting, ModuleId = _service.ModuleId, AccessToken = _service.Token, EventLog = _service.Log, Tracing = true };
            ManualResetEventSlim exited = new ManualResetEventSlim();
            provider.OnExited += (s, e) => exited.Set();

            // Start and Configure both return 0 on success; Configure runs the plug-in's dialog,
            // which answers OK because of the environment variable, after which the settings file
            // holds Enabled and the text "Re: ".
            Assert.Equal(0, provider.Start());
            Assert.Equal(0, provider.Configure());
            DataExtensionSetting saved = Serializer<DataExtensionSetting>.FromString(File.ReadAllText(_service.SettingsFile(id)));
            Assert.True(saved.Enabled);
            Assert.Equal("Re: ", saved.Settings);
            // Configuration reads back from the service exactly one content, of type text/plain.
            Assert.Equal("text/plain", _service.Configuration(id).Contents.Single().ContentType);

            publisher.Add(provider);
            Assert.Equal(1, publisher.Count);
            // Removing the provider ends its helper process; the exit event is awaited before the
            // count is checked.
            publisher.Remove(id);
            Assert.True(exited.Wait(15000));
            Assert.Equal(0, publisher.Count);

            // Once removed from the service, the extension's contents read back empty.
            Assert.True(_service.RemoveDataProviderFromCloud(id));
            Assert.Empty(_service.Configuration(id).Contents);
        }

        [Fact]
        public void AQueuedMessageReachesThePluginAndItsReplyIsPublished()
        {
            string id = NewId();
            DataExtensionSetting setting = _service.Install(id, out _, out _);
            // The settings file is deleted and the setting reaches the publisher only as
            // serialized DataExtensionSettings, enabled with the "Re: " prefix.
            setting.Enabled = true;
            setting.Settings = "Re: ";
            File.Delete(_service.SettingsFile(id));
            CytaNixPublisher publisher = _service.Publisher();
            publisher.DataExtensionSettings = Serializer<DataExtensionSetting[]>.ToString(new[] { setting });
            // The command gives module id, extension id, content type, one header and the message
            // text; the process answers with a "queued" line whose second word is the message id.
            _service.Send(string.Format("queue {0} {1} text/plain Language=en hello there", _service.ModuleId, id));
            string messageId = _service.Next("queued", 5000).Split(' ')[1];

            publisher.Start(false);
            Assert.True(publisher.WaitForStart(30000));
            Assert.Equal(1, publisher.Count);
            try
            {
                // The expected reply is the setting's "Re: " prefix before the queued text,
                // reported with ResponseSucceeded written as its number.
                Assert.Equal(string.Format("published {0} {1} Re: hello there", messageId, (int)PublisherCL.PublisherService.CommunicationState.ResponseSucceeded), _service.Next("published", 30000));
            }
            finally
            {
                // Stop runs even when the assert fails, so the publisher's helper does not outlive
                // the test.
                publisher.Stop();
            }
        }

        [Fact]
        public void TheHelperEndsWhenTheModuleStopsAnsweringPings()
        {
            string id = NewId();
            DataExtensionSetting setting = _service.Install(id, out _, out _);
            string name = Guid.NewGuid().ToString();
            // The link name is a new GUID; the helper FentaNix.exe gets module id, token,
            // extension id and that link name on its command line.
            WcfClient<IDataProvider, CytaNixDataProvider> link = new WcfClient<IDataProvider, CytaNixDataProvider>("localhost", name, name, new CytaNixDataProvider { DataExtensionSetting = setting }, 60000);
            WcfClientProcess<IDataProvider, CytaNixDataProvider> helper = new WcfClientProcess<IDataProvider, CytaNixDataProvider>(link, "FentaNix.exe", string.Format("{0} {1} {2} {3} True", _service.ModuleId, _service.Token, id, name), _service.Settings.UserDataPath);
            ManualResetEventSlim exited = new ManualResetEventSlim();
            helper.OnExited += (s, e) => exited.Set();

            helper.Start(10000);
            helper.Object.RegisterContainer();
            // For six seconds the helper stays up while the link is open; Abort then drops the
            // link, and the helper must notice and exit within twenty seconds.
            Assert.False(exited.Wait(6000));
            link.Abort();

            Assert.True(exited.Wait(20000));
        }

        private static Content Languages()
        {
            // One dropdown header whose options come from XPath /L/I over Data, V as value and T
            // as text, giving en English and fr French.
            return new Content
            {
                ContentType = "text/xml",
                Description = "Languages",
                Headers = new[]
                {
                    new Header { Key = "Language", Name = "Language", UIType = "dropdownlist", DataType = "string", XPath = "/L/I", ValueXPath = "V", TextXPath = "T",
                        Data = "<L><I><V>en</V><T>English</T></I><I><V>fr</V><T>French</T></I></L>" }
                },
                HeaderRelationships = new HeaderRelationship[0]
            };
        }

        [Theory]
        [InlineData("content type", "Invalid Content.ContentType.")]
        [InlineData("ui type", "Invalid Header.UIType, Language")]
        [InlineData("xpath", "Invalid Header.XPath, Language")]
        [InlineData("relationship", "Invalid HeaderRelationship.PrincipleKey.")]
        public void SavingRejectsAnInvalidContentDescription(string fault, string message)
        {
            Content content = Languages();
            // Each case breaks one thing: an empty content type, a UI type the validator refuses,
            // an XPath that matches no item in Data, or a relationship whose principal key Country
            // names no header.
            switch (fault)
            {
                case "content type": content.ContentType = ""; break;
                case "ui type": content.Headers[0].UIType = "checkbox"; break;
                case "xpath": content.Headers[0].XPath = "/L/Item"; break;
                case "relationship": content.HeaderRelationships = new[] { new HeaderRelationship { Key = "R", PrincipleKey = "Country", DependentKey = "Language" } }; break;
            }
            PluginFactoryConfiguration configuration = new PluginFactoryConfiguration { Contents = new[] { content } };

            // Save throws a plain Exception whose message names the broken part; this
            // configuration was never given a token or identifier.
            Assert.Equal(message, Assert.Throws<Exception>(() => configuration.Save()).Message);
        }

        [Theory]
        [InlineData("content", "Can not remove a Content that is in use.")]
        [InlineData("header", "Can not remove a Header that is in use.")]
        [InlineData("value", "Can not remove a Header Value that is in use.")]
        [InlineData("nothing", null)]
        public void SavingKeepsWhatSubscribersRouteOn(string removed, string message)
        {
            string id = NewId();
            PluginFactoryConfiguration first = _service.Configuration(id);
            first.Contents = new[] { Languages() };
            first.Save();
            // The route command subscribes on Language fr for this content; the "routed" line
            // confirms it, so the content, header and value are now in use.
            _service.Send(string.Format("route {0} {1} text/xml Language fr", _service.ModuleId, id));
            Assert.NotNull(_service.Next("routed", 5000));
            PluginFactoryConfiguration configuration = _service.Configuration(id);
            Assert.True(configuration.HasRoutes());

            Content[] contents = configuration.Contents;
            switch (removed)
            {
                // Each case removes something the route relies on: the text/xml content type, the
                // Language header key, or the fr value from the dropdown data.
                case "content": contents[0].ContentType = "text/plain"; break;
                case "header": contents[0].Headers[0].Key = "Tongue"; break;
                case "value": contents[0].Headers[0].Data = "<L><I><V>en</V><T>English</T></I></L>"; break;
            }
            configuration.Contents = contents;

            if (message == null)
            {
                // With nothing removed, Save succeeds and the route is still there afterwards.
                configuration.Save();
                Assert.True(_service.Configuration(id).HasRoutes());
            }
            else
            {
                Assert.Equal(message, Assert.Throws<Exception>(() => configuration.Save()).Message);
            }
        }
    }
}
