/*
 * Checks the client machine check with a single TotalPhysicalMemory reading. An empty reading
 * passes with no message, while 1000 is refused with a message.
 */
using System.Collections.Generic;
using PrivaVia.Cabinet.Server.Log.ClientMachineInfoLog;
using PrivaVia.Product.F2.Common;
using Xunit;

namespace PrivaVia.Tests.CabinetServer
{
    // The login's check of the client machine's readings against the rules of clientMachineInfoSettings (App.config).
    public class ClientMachineInfoTests
    {
        private static List<ClientMachineInfo> Memory(string value) =>
            new List<ClientMachineInfo> { new ClientMachineInfo { WMIClass = "Win32_ComputerSystem", PropertyName = "TotalPhysicalMemory", PropertyValue = value } };

        [Fact]
        public void A_reading_that_is_no_number_does_not_match_a_numeric_rule_and_a_low_one_is_denied()
        {
            // An empty reading is not a number, so the numeric rule does not apply: the check
            // passes and msg stays null.
            Assert.True(ClientMachineInfoHandler.LogAndCheckClientMachineInfo(Memory(""), null, out string msg, null));
            Assert.Null(msg);

            // A reading of 1000 fails the memory rule, and the message names the value.
            Assert.False(ClientMachineInfoHandler.LogAndCheckClientMachineInfo(Memory("1000"), null, out msg, null));
            Assert.Equal("Too little memory: 1000", msg);
        }
    }
}
