// Stand-in for a data extension (plug-in) written by others against PluginCL.IPluginFactory: it answers
// each text message with the message behind a prefix the user configures in its own dialog.
using System.Windows.Forms;
using PluginCL;
using Message = PluginCL.Message;

namespace ExamplePlugin
{
    /// <summary>
    /// The plug-in's factory; its settings text is the reply prefix.
    /// </summary>
    public class ExamplePluginFactory : IPluginFactory
    {
        private string _prefix = string.Empty;

        /// <summary>
        /// The extension's identifier.
        /// </summary>
        public string Id
        {
            get { return "ExamplePlugin"; }
        }

        /// <summary>
        /// The extension's name.
        /// </summary>
        public string Name
        {
            get { return "Example plug-in"; }
        }

        /// <summary>
        /// Always installed.
        /// </summary>
        public int IsInstalled()
        {
            return (int)PLUGIN_RESULTS.OK;
        }

        /// <summary>
        /// Takes the saved prefix.
        /// </summary>
        public int Initialize(string settings)
        {
            _prefix = settings ?? string.Empty;
            return (int)PLUGIN_RESULTS.OK;
        }

        /// <summary>
        /// Asks for the prefix in the plug-in's dialog; on OK describes the content it answers and
        /// saves it with the configuration (to the publisher service).
        /// </summary>
        public int Configure(IPluginFactoryConfiguration factoryConfiguration)
        {
            using (OptionsForm form = new OptionsForm(string.IsNullOrEmpty(factoryConfiguration.Settings) ? "Re: " : factoryConfiguration.Settings))
            {
                if (form.ShowDialog() != DialogResult.OK)
                {
                    return (int)PLUGIN_RESULTS.CANCELED;
                }
                factoryConfiguration.Settings = form.Prefix;
            }
            factoryConfiguration.Contents = new[]
            {
                new Content
                {
                    ContentType = "text/plain",
                    Description = "Text answered with a prefix",
                    Headers = new[] { new Header { Key = "Language", Name = "Language", Description = "The language of the text", UIType = "textbox", DataType = "string" } },
                    HeaderRelationships = new HeaderRelationship[0]
                }
            };
            // A refused save throws to the host, which logs it and reports the configuration failed.
            factoryConfiguration.Save();
            _prefix = factoryConfiguration.Settings;
            return (int)PLUGIN_RESULTS.OK;
        }

        /// <summary>
        /// A plug-in answering with the current prefix.
        /// </summary>
        public int New(out IPlugin plugin)
        {
            plugin = new ExamplePlugin(_prefix);
            return (int)PLUGIN_RESULTS.OK;
        }

        /// <summary>
        /// Nothing to release.
        /// </summary>
        public int Destroy(IPlugin plugin)
        {
            return (int)PLUGIN_RESULTS.OK;
        }

        /// <summary>
        /// Nothing to release.
        /// </summary>
        public int Shutdown()
        {
            return (int)PLUGIN_RESULTS.OK;
        }
    }

    /// <summary>
    /// Answers a message with its body behind the prefix, in the message's content type.
    /// </summary>
    public class ExamplePlugin : IPlugin
    {
        private readonly string _prefix;

        /// <summary>
        /// A plug-in answering with <paramref name="prefix"/>.
        /// </summary>
        public ExamplePlugin(string prefix)
        {
            _prefix = prefix;
        }

        /// <summary>
        /// Sets the reply.
        /// </summary>
        public int HandleMessage(IPluginContainer ipluginContainer)
        {
            Message request = ipluginContainer.RequestMessage.Message;
            string body = _prefix + request.Body;
            ipluginContainer.WriteLogEntry(string.Format("Answering a {0} message", request.ContentType));
            ipluginContainer.ResponseMessage = new Message { Body = body, ContentLength = body.Length, ContentType = request.ContentType };
            return (int)PLUGIN_RESULTS.OK;
        }
    }
}
