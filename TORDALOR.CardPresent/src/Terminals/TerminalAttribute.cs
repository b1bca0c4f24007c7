using System;
using System.ComponentModel.Composition;

namespace TORDALOR.CardPresent.Terminals
{
    /// <summary>
    /// MEF metadata naming a terminal module by its key; the service composes the export whose key
    /// matches the terminal module setting. Several declarations of one partial class may carry it,
    /// so MEF then gives the key as an array.
    /// </summary>
    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public class TerminalAttribute : Attribute
    {
        /// <summary>Creates the attribute for the given terminal key.</summary>
        public TerminalAttribute(string key)
        {
            Key = key;
        }

        /// <summary>The terminal key, e.g. "TORDALOR.SwipeTerminal".</summary>
        public string Key { get; private set; }
    }
}
