/*
 * Holds one shared SEDCAPI for the process, created lazily from a static event log; callers can
 * also replace it through the setter.
 */
using CAPIFactoryProject_CAPI;
using CAPIFactoryProject;
using TORDALOR.CardPresent.API;
using CommonCL;
using static CommonCL.GlobalVariables;
using System.Windows.Forms;
using static NorvaRen.Client.Request_v1;
using NorvaRen.Client;
using NorvaRen;

namespace CAPIFactoryProject
{
    public class CAPIFactory
    {

        static SEDCAPI Instance;
        static IEventLog Log { get; set; }

        
        public static SEDCAPI CAPIInstance
        {
            get
            {
                // SetSEDLog must run before the first read, because the log is captured at
                // construction and later SetSEDLog calls do not reach an existing instance.
                if (Instance == null)
                {
                    Instance = new SEDCAPI(Log);
                }

                return Instance;
            }
            set
            {
                Instance = value;
            }
        }

        public static void SetSEDLog(IEventLog log)
        {
            Log = log;
        }

    }
    
}
