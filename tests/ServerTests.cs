/*
 * Checks the form's side of the IRC session over a scripted connection. Tests cover registration
 * with the fallback nick and PING replies, query windows and which window each kind of message
 * lands in, and the server window's menu for TIME, disconnect, clearing and closing. They also
 * cover reconnecting after a dropped link. Each test sends raw server lines through IrcServer and
 * waits, with Handle or Pump, for the state each line should produce.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace ZensaLix.Tests
{
    public class ServerTests
    {
        private const string Server = IrcServer.Server;
        private const string Channel = IrcServer.Channel;

        [Fact]
        public void SecondNickOnNickInUseAndPongOnPing()
        {
            using (IrcServer irc = new IrcServer())
            {
                irc.Expect("NICK me");
                // 433 means the nick is taken, so the form retries with CONF_nick2, me_.
                irc.Send(":srv 433 * me :Nickname is already in use");
                irc.Expect("NICK me_");
                // PING is answered with its own token even before registration completes.
                irc.Send("PING :srv.token");
                irc.Expect("PONG :srv.token");
                // 001 completes registration, and the nick it addresses, me_, becomes the form's
                // nick for this server.
                irc.Handle(":srv 001 me_ :Welcome", () => irc.Windows.CheckConnected(Server));
                Assert.Equal("me_", irc.Form.Nick(Server));
                irc.Handle(":me_!id@my.host NICK other", () => irc.Form.Nick(Server) == "other");
            }
        }

        [Fact]
        public void QueryWindowOpensOnAPrivateMessageWithIdentAndHostAndItsMenuWorks()
        {
            using (IrcServer irc = new IrcServer())
            {
                irc.Register();
                string query = "!bob¦" + Server;
                irc.Handle(":bob!bobid@bob.host PRIVMSG me :hi there", () => irc.Windows.CheckWindow(query));
                // The topic box of a query shows the sender's ident@host from the message prefix.
                Assert.Equal("bobid@bob.host", irc.Windows.GetTopicTextBox(query).Text);
                Assert.Contains("<bob> hi there", irc.Text(query));
                // Opened without focus
                Assert.Equal(Server, irc.Windows.GetSelectedWindow());
                // By position: entry 0 is a submenu sending WHOIS, WHO and WHOWAS for the query's
                // nick, 2 clears the text and 4 closes the window.
                Menu.MenuItemCollection menu = irc.Windows.GetRichTextBox(query).ContextMenu.MenuItems;
                menu[0].MenuItems[0].PerformClick();
                irc.Expect("WHOIS bob");
                menu[0].MenuItems[1].PerformClick();
                irc.Expect("WHO bob");
                menu[0].MenuItems[2].PerformClick();
                irc.Expect("WHOWAS bob");
                menu[2].PerformClick();
                Assert.Equal("", irc.Text(query));
                menu[4].PerformClick();
                Assert.False(irc.Windows.CheckWindow(query));
            }
        }

        [Fact]
        public void MessagesGoToTheirWindowsWithTheirPrefixes()
        {
            // openwinpriv=false keeps private messages in the server window; without timestamps,
            // EndsWith can check exact line endings.
            using (IrcServer irc = new IrcServer("CONF_openwinpriv=false\nCONF_usetimestamp=false\n"))
            {
                irc.JoinTest();
                irc.Handle(":bob!bobid@bob.host PRIVMSG me :psst", () => irc.Text(Server).Contains("psst"));
                Assert.False(irc.Windows.CheckWindow("!bob¦" + Server));
                // A CTCP ACTION shows as "* nick text", while a CTCP VERSION request appears in
                // the server window as "> nick VERSION".
                irc.Handle(":bob!b@h PRIVMSG #test :\x01" + "ACTION waves\x01", () => irc.Text(Channel).Contains("waves"));
                Assert.EndsWith("* bob waves", irc.Text(Channel));
                irc.Handle(":bob!b@h PRIVMSG me :\x01VERSION\x01", () => irc.Text(Server).Contains("VERSION"));
                Assert.EndsWith("> bob VERSION", irc.Text(Server));
                irc.Handle(":srv NOTICE me :server notice", () => irc.Text(Server).Contains("server notice"));
                // 372 message-of-the-day lines are printed with a "* " prefix.
                irc.Handle(":srv 372 me :- message of the day", () => irc.Text(Server).EndsWith("* - message of the day"));
            }
        }

        [Fact]
        public void ServerMenuAsksTheTimeAndDisconnectQuitsWithoutReconnecting()
        {
            using (IrcServer irc = new IrcServer())
            {
                irc.JoinTest();
                Menu.MenuItemCollection menu = irc.Windows.GetRichTextBox(Server).ContextMenu.MenuItems;
                menu[0].PerformClick();
                irc.Expect("TIME");
                menu[2].PerformClick();
                irc.Expect("QUIT :bye");
                // The client closes its socket itself after QUIT, and only then is the server side
                // dropped.
                irc.ExpectClosed();
                irc.Drop();
                IrcServer.Pump(() => !irc.Windows.CheckConnected(Server));
                Assert.False(irc.Windows.IsActive(Channel));
                Assert.False(irc.Form.serverControl.IsConnected(Server));
                // No new connection after the reconnect delay
                DateTime end = DateTime.Now.AddSeconds(1.5);
                IrcServer.Pump(() => DateTime.Now > end);
                Assert.False(irc.Form.serverControl.IsConnected(Server));
                // Entry 4 clears the server window.
                menu[4].PerformClick();
                Assert.Equal("", irc.Text(Server));
            }
        }

        [Fact]
        public void ClosingTheServerWindowClosesItsWindowsDisconnectsAndEndsTheClient()
        {
            using (IrcServer irc = new IrcServer())
            {
                irc.JoinTest();
                // Entry 6 closes the server window: the form quits, closes the channel windows and
                // disposes itself, which IrcServer.Dispose then skips.
                irc.Windows.GetRichTextBox(Server).ContextMenu.MenuItems[6].PerformClick();
                irc.Expect("QUIT :bye");
                Assert.False(irc.Windows.CheckWindow(Channel));
                Assert.True(irc.Form.IsDisposed);
            }
        }

        [Fact]
        public void ALostConnectionComesBackAndRejoinsTheOpenChannels()
        {
            // Here the channels are joined only by server JOIN lines, and the test expects exactly
            // those two JOINs back after reconnecting.
            using (IrcServer irc = new IrcServer("CONF_autojoin=\n"))
            {
                irc.Expect("NICK me");
                irc.Send(":srv 001 me :Welcome");
                irc.Handle(":me!id@my.host JOIN #test", () => irc.Windows.CheckWindow(Channel));
                irc.Handle(":me!id@my.host JOIN #more", () => irc.Windows.CheckWindow("#more¦" + Server));
                irc.Drop();
                // Both conditions must hold before the same listener accepts the form's next
                // connection.
                IrcServer.Pump(() => !irc.Windows.IsActive(Channel) && !irc.Windows.CheckConnected(Server));
                irc.Accept();
                irc.Expect("NICK me");
                irc.Send(":srv 001 me :Welcome back");
                string first = irc.Expect("JOIN #");
                string second = irc.Expect("JOIN #");
                // The rejoin order is not fixed, so the two lines are sorted before comparing.
                Assert.Equal(new[] { "JOIN #more", "JOIN #test" }, new[] { first, second }.OrderBy(s => s));
                // Echoing the JOIN makes the channel active again, and the form then asks for its
                // MODE.
                irc.Handle(":me!id@my.host JOIN #test", () => irc.Windows.IsActive(Channel));
                irc.Expect("MODE #test");
                Assert.True(irc.Windows.CheckConnected(Server));
            }
        }
    }
}
