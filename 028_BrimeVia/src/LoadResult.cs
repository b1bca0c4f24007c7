using System.Data;
using NorvaRen;

namespace BrimeVia
{
    /// <summary>
    /// Holds the registration response and the uploaded plugin manifest data together.
    /// </summary>
    public class LoadResult
    {
        //response used for registeration
        public NorvaRen.VAN.VanResponse_v1 RegisterationResponse { get; set; }

        //response data for uploaded plugin manifest
        public DataSet PluginManifest { get; set; }
    }
}
