using CommonCL;
using HttpServiceCL;

namespace SettingsCtrlCL
{
    /// <summary>
    /// Keeps the HTTP messaging choice (enabled flag and port) in the settings and reserves the
    /// port for HTTPS, or frees it, through the service's SSL configuration.
    /// </summary>
    public class HttpServiceProcessor : Interfaces.IHttpServiceProcessor
    {
        private readonly Settings _settings;
        private readonly ISSLConfiguration _ssl;

        /// <summary>
        /// A processor over <paramref name="settings"/> binding ports with <see cref="SslConfiguration"/>.
        /// </summary>
        public HttpServiceProcessor(Settings settings, IEventLog log)
            : this(settings, new SslConfiguration(log))
        {
        }

        /// <summary>
        /// A processor over <paramref name="settings"/> binding ports with <paramref name="ssl"/>.
        /// </summary>
        public HttpServiceProcessor(Settings settings, ISSLConfiguration ssl)
        {
            _settings = settings;
            _ssl = ssl;
        }

        /// <inheritdoc/>
        public bool WasEnabled
        {
            get { return _settings.AllowHttp; }
        }

        /// <inheritdoc/>
        public bool EnableTextBox
        {
            get { return _settings.AllowHttp; }
        }

        /// <inheritdoc/>
        public string GetPort()
        {
            return _settings.HttpPort > 0 ? _settings.HttpPort.ToString() : string.Empty;
        }

        /// <summary>
        /// Enabling binds <paramref name="port"/> (and frees a former port); disabling frees the
        /// port that was bound.
        /// </summary>
        public bool Save(int port, bool enabled)
        {
            if (enabled)
            {
                if (!_ssl.BindPort(port))
                {
                    return false;
                }
                if (_settings.AllowHttp && _settings.HttpPort != port)
                {
                    _ssl.RemoveBinding(_settings.HttpPort);
                }
            }
            else if (_settings.AllowHttp && !_ssl.RemoveBinding(_settings.HttpPort))
            {
                return false;
            }

            _settings.AllowHttp = enabled;
            _settings.HttpPort = port;
            return true;
        }
    }
}
