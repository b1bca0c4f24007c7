// Stand-in for the card-present gateway server that TORDALOR.CardPresent's CardPresentService posts to.
using System;
using System.Configuration;

namespace CardPresentGateway
{
    /// <summary>
    /// Starts the stand-in gateway: CardPresentGateway.exe [prefix], the prefix defaulting to
    /// App.config's "Prefix"; runs until Enter is pressed (or the process ends).
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            string prefix = args.Length > 0 ? args[0] : ConfigurationManager.AppSettings["Prefix"];
            using (var server = new GatewayServer(prefix))
            {
                server.Start();
                Console.WriteLine("Card-present gateway stand-in listening on " + prefix);
                if (Console.ReadLine() == null)
                {
                    System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
                }
            }
        }
    }
}
