/*
 * Exposes a settings string, Content definitions and a read-only Path, with Save and a Saved
 * event.
 */
using System;

namespace PluginCL
{
    public interface IPluginFactoryConfiguration
    {
        String Settings { get; set; }
        Content[] Contents { get; set; }

        String Path { get; }
        void Save();


        event EventHandler Saved;
    }
}
