/*
 * Checks that the event bus finds the IListener types of the test assembly and calls their method
 * named TestInit. Each listener gets the same arguments, and the calls run in ascending
 * ApplicationInitLevel order.
 */
using PrivaVia.Castle;
using PrivaVia.Utility;
using Xunit;
using static PrivaVia.Utility.ApplicationEventBus;

namespace PrivaVia.Tests.Base
{
    public class ApplicationEventBusTests
    {
        internal static readonly List<string> Calls = new List<string>();

        public class Args : IArgs { public string Name = "args"; }

        public class LateListener : IListener
        {
            public int ApplicationInitLevel => 5;
            public void TestInit(IArgs args) { Calls.Add("late:" + ((Args)args).Name); }
        }

        public class EarlyListener : IListener
        {
            public int ApplicationInitLevel => -3;
            public void TestInit(IArgs args) { Calls.Add("early:" + ((Args)args).Name); }
        }

        [Fact]
        public void Listeners_of_the_assembly_are_called_in_init_level_order()
        {
            ApplicationEventBus.Invoke<IListener>(typeof(ApplicationEventBusTests).Assembly, ObjectContainer.PrivaViaInstance, "TestInit", new Args());

            // Level -3 runs before level 5, so the early listener's entry comes first in the
            // shared static list.
            Assert.Equal(new[] { "early:args", "late:args" }, Calls);
        }
    }
}
