using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Reflection;
using EquinoxL5300EMV.API;
using FPEINTERFACELib;
using Xunit;

namespace Enterprise.Tests.Equinox
{
    [Collection("Equinox terminal")]
    public class ExecuteTerminalCommandTests
    {
        // CoFPESO derives from the stand-in over the module's embedded interop enums, which C#
        // does not let another assembly name (CS1769): the tests reach it by reflection.
        private readonly object _fpe = Activator.CreateInstance(typeof(FPEHelper).Assembly.GetType("FPEINTERFACELib.CoFPESO"));

        public ExecuteTerminalCommandTests()
        {
            EquinoxTerminal.Prepare();
            _fpe.GetType().GetMethod("UseSerialCommunication").Invoke(_fpe, null);
            _fpe.GetType().GetMethod("OpenSerialPort").Invoke(_fpe, null);
        }

        /// <summary>
        /// The card-read wait of a transaction, with its stop conditions: it ends on the reply that
        /// holds one of them (pinstatus, Emv.Step CLEMV, Track2Data once a fallback was asked for),
        /// or on a Cancel button whatever was asked.
        /// </summary>
        [Theory]
        [InlineData(SimulatedCard.Chip, 2, "pinstatus")]
        [InlineData(SimulatedCard.Contactless, 1, "Emv.Step")]
        [InlineData(SimulatedCard.Fallback, 3, "Track2Data")]
        [InlineData(SimulatedCard.Cancel, 1, "buttonPressed")]
        public void CardReadWaitEndsOnItsStopConditions(SimulatedCard card, int replies, string lastTag)
        {
            TerminalSimulator.Card = card;
            var stopOn = new NameValueCollection { { "pinstatus", "" }, { "Emv.Step", "CLEMV" }, { "Emv.Step", "RemoveCard" }, { "Track2Data", "" }, { "Emv.Status", "81" } };

            var responses = Execute("v\\FNEMV_INSERTCARD", stopOn, 5, false);

            Assert.Equal(replies, responses.Count);
            Assert.True(responses[replies - 1].ContainsKey(lastTag));
        }

        [Fact]
        public void TerminalErrorOrSilenceEndsInTimeoutUnlessErrorsAreIgnored()
        {
            var ignored = Execute("v\\GV\\VNnoSuchVariable", null, 1, true);
            Assert.Equal("", ignored[0]["noSuchVariable"]);

            var error = Assert.Throws<TimeoutException>(() => Execute("v\\GV\\VNnoSuchVariable", null, 1, false));
            Assert.Contains("Terminal reported the following error", error.InnerException.InnerException.Message);

            TerminalSimulator.Responsive = false;
            Assert.Throws<TimeoutException>(() => Execute("v\\GV\\VNDTS_YYYYMMDD", null, 1, false));
        }

        private List<Dictionary<string, string>> Execute(string command, NameValueCollection stopOn, int timeoutSeconds, bool ignoreTerminalError)
        {
            try
            {
                return (List<Dictionary<string, string>>)typeof(FPEHelper).GetMethod("ExecuteTerminalCommand").Invoke(null, new object[] { _fpe, command, stopOn, false, timeoutSeconds, ignoreTerminalError });
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
        }
    }
}
