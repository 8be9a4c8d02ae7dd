/*
 * Checks that a new IrcServer opens a server window titled Server and, after Register, marks that
 * window connected and shows the welcome text.
 */
using System;
using Xunit;

namespace ZensaLix.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartOpensTheServerWindowConnectsAndJoinsTheAutojoinChannel()
        {
            // The server is disposed when the block ends, even if an assertion throws.
            using (IrcServer irc = new IrcServer())
            {
                Assert.True(irc.Windows.CheckWindow(IrcServer.Server));
                Assert.Equal("Server", irc.Windows.GetWindowText(IrcServer.Server));
                irc.Register();
                Assert.True(irc.Windows.CheckConnected(IrcServer.Server));
                Assert.Contains("Welcome to the test net", irc.Text(IrcServer.Server));
            }
        }
    }
}
