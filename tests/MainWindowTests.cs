/*
 * Drives a joined MainForm through its user-facing controls and checks what reaches the server or
 * the screen. It covers the input box and its history, command parsing, message rendering with
 * timestamps and mIRC codes, the dock bar's window buttons and menus, and link opening. Keys and
 * clicks go through IrcServer.Raise, which calls the controls' protected handlers directly. Some
 * tests build a second IrcServer with extra config lines to show how a setting changes the same
 * behaviour.
 */
using System;
using System.Drawing;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Xunit;

namespace ZensaLix.Tests
{
    public class MainWindowTests
    {
        private const string Server = IrcServer.Server;
        private const string Channel = IrcServer.Channel;

        [Fact]
        public void EnterSendsTheInputUpAndDownWalkTheHistoryAndTabIsIgnored()
        {
            using (IrcServer irc = new IrcServer())
            {
                irc.JoinTest();
                TextBox input = irc.Windows.GetInputTextBox(Channel);
                input.Text = "hello all";
                // A TextBox gets Enter through ProcessDialogKey rather than OnKeyDown, so that
                // method is raised with a bare Keys value.
                IrcServer.Raise(input, "ProcessDialogKey", Keys.Enter);
                irc.Expect("PRIVMSG #test :hello all");
                Assert.Equal("", input.Text);
                Assert.Contains("<me> hello all", irc.Text(Channel));
                input.Text = "/topic #test :new";
                IrcServer.Raise(input, "ProcessDialogKey", Keys.Enter);
                irc.Expect("TOPIC #test :new");

                input.Text = "draft";
                // With "draft" typed, Up shows the newest entry, then the older one, and stays on
                // the oldest. Down walks back and ends on the unsent draft, which is kept.
                IrcServer.Raise(input, "OnKeyDown", new KeyEventArgs(Keys.Up));
                Assert.Equal("/topic #test :new", input.Text);
                IrcServer.Raise(input, "OnKeyDown", new KeyEventArgs(Keys.Up));
                Assert.Equal("hello all", input.Text);
                IrcServer.Raise(input, "OnKeyDown", new KeyEventArgs(Keys.Up));
                Assert.Equal("hello all", input.Text);
                IrcServer.Raise(input, "OnKeyDown", new KeyEventArgs(Keys.Down));
                Assert.Equal("/topic #test :new", input.Text);
                IrcServer.Raise(input, "OnKeyDown", new KeyEventArgs(Keys.Down));
                Assert.Equal("draft", input.Text);

                KeyEventArgs tab = new KeyEventArgs(Keys.Tab);
                IrcServer.Raise(input, "OnKeyDown", tab);
                // SuppressKeyPress set means Tab never reaches the box as a typed character.
                Assert.True(tab.SuppressKeyPress);

                input.Text = "/clear";
                IrcServer.Raise(input, "ProcessDialogKey", Keys.Enter);
                // /clear empties the channel's text box, the timestamp lines included.
                Assert.Equal("", irc.Text(Channel));
            }
        }

        [Fact]
        public void CommandsBecomeTheirIrcLines()
        {
            using (IrcServer irc = new IrcServer())
            {
                irc.JoinTest();
                // Each pair is a typed command and the line it must send from #test. /part and /me
                // take the current channel, and /ban builds a nick!*@* mask. The /ping row is
                // checked only up to "PING ", since Expect matches by prefix.
                string[,] lines = {
                    { "/join #x", "JOIN #x" }, { "/part", "PART #test" }, { "/nick newme", "NICK newme" },
                    { "/msg bob hi you", "PRIVMSG bob :hi you" }, { "/me waves", "PRIVMSG #test :\x01" + "ACTION waves\x01" },
                    { "/whowas bob", "WHOWAS bob" }, { "/kill bob", "KILL bob" }, { "/ban bob", "MODE #test +b bob!*@*" },
                    { "/deop bob", "MODE #test -o bob" }, { "/voice bob", "MODE #test +v bob" }, { "/devoice bob", "MODE #test -v bob" },
                    { "/ping bob", "PRIVMSG bob :\x01PING " }, { "/time bob", "PRIVMSG bob :\x01TIME\x01" }, { "/away", "AWAY" },
                };
                for (int i = 0; i < lines.GetLength(0); i++)
                {
                    // The second argument is the window key the text counts as typed in.
                    irc.Form.ParseOutput(lines[i, 0], Channel);
                    irc.Expect(lines[i, 1]);
                }
                // From the server window, text without a leading slash goes out as a raw line.
                irc.Form.ParseOutput("PRIVMSG bob :raw", Server);
                irc.Expect("PRIVMSG bob :raw");
                irc.Form.ParseOutput("/quit", Server);
                // /quit sends the configured CONF_quitmsg, "bye".
                irc.Expect("QUIT :bye");
            }
        }

        [Fact]
        public void LinesShowTimestampPrefixesAndMircCodes()
        {
            using (IrcServer irc = new IrcServer())
            {
                irc.JoinTest();
                // \x02 toggles bold, \x03 04,01 sets foreground 04 on background 01, a bare \x03
                // ends the colour and \x1f toggles underline. The wait ends once the last word is
                // shown.
                irc.Handle(":bob!b@h PRIVMSG #test :\x02" + "bold\x02 \x03" + "04,01red\x03 plain\x1f", () => irc.Text(Channel).Contains("plain"));
                RichTextBox messageBox = irc.Windows.GetRichTextBox(Channel);
                string line = messageBox.Lines[messageBox.Lines.Length - 1];
                // By default a [hh:mm:ss] timestamp leads the line and no control code remains in
                // the visible text.
                Assert.Matches(new Regex(@"^\[\d\d:\d\d:\d\d\] <bob> bold red plain$"), line);
                messageBox.Select(messageBox.Text.IndexOf("bold"), 4);
                Assert.True(messageBox.SelectionFont.Bold);
                messageBox.Select(messageBox.Text.IndexOf("red"), 3);
                // The test expects text after code 04 to take the colour at Colors index 5, and
                // text after the closing \x03 the colour at index 17.
                Assert.Equal(((Color)irc.Form.Colors[5]).ToArgb(), messageBox.SelectionColor.ToArgb());
                messageBox.Select(messageBox.Text.IndexOf("plain"), 5);
                Assert.Equal(((Color)irc.Form.Colors[17]).ToArgb(), messageBox.SelectionColor.ToArgb());
            }
            // With stripmirc on, the codes and their colour are dropped, leaving the index-17
            // colour, and no timestamp precedes the nick.
            using (IrcServer irc = new IrcServer("CONF_stripmirc=true\nCONF_usetimestamp=false\n"))
            {
                irc.JoinTest();
                irc.Handle(":bob!b@h PRIVMSG #test :\x03" + "04red\x03 plain", () => irc.Text(Channel).Contains("plain"));
                RichTextBox messageBox = irc.Windows.GetRichTextBox(Channel);
                Assert.EndsWith("\n<bob> red plain", messageBox.Text);
                messageBox.Select(messageBox.Text.IndexOf("red"), 3);
                Assert.Equal(((Color)irc.Form.Colors[17]).ToArgb(), messageBox.SelectionColor.ToArgb());
            }
        }

        [Fact]
        public void DockBarHasAButtonPerWindowGroupedByServer()
        {
            using (IrcServer irc = new IrcServer())
            {
                irc.JoinTest();
                ToolStripItemCollection items = irc.Form.toolStrip1.Items;
                // A second server window is added for other.net before #two opens on the first
                // server.
                irc.Windows.AddWindow("other.net", "other.net", false, "other.net", 6667);
                irc.Handle(":me!id@my.host JOIN #two", () => irc.Windows.CheckWindow("#two¦" + Server));
                // Buttons are named by window key and grouped by server. #two follows the first
                // server's other windows even though it was opened after other.net.
                Assert.Equal(new[] { Server, Channel, "#two¦" + Server, "other.net" }, new[] { items[0].Name, items[1].Name, items[2].Name, items[3].Name });

                // A line in a window that isn't selected colours its button; selecting it resets it.
                irc.Handle(":bob!b@h PRIVMSG #test :look", () => irc.Windows.GetWindowForeColor(Channel) == (Color)irc.Form.Colors[24]);
                // Each button is a ToolStripControlHost whose first child label takes the clicks
                // and holds the context menu.
                Label label = (Label)((ToolStripControlHost)items[Channel]).Control.Controls[0];
                IrcServer.Raise(label, "OnMouseClick", new MouseEventArgs(MouseButtons.Left, 1, 1, 1, 0));
                Assert.Equal(Channel, irc.Windows.GetSelectedWindow());
                Assert.Equal((Color)irc.Form.Colors[23], irc.Windows.GetWindowForeColor(Channel));
                // A click on the selected window's button hides it, the next shows it.
                IrcServer.Raise(label, "OnMouseClick", new MouseEventArgs(MouseButtons.Left, 1, 1, 1, 0));
                Assert.False(irc.Window(Channel).Visible);
                IrcServer.Raise(label, "OnMouseClick", new MouseEventArgs(MouseButtons.Left, 1, 1, 1, 0));
                Assert.True(irc.Window(Channel).Visible);

                // Entries are used by position: 2 maximises, 0 restores, and 6 toggles between
                // floating and docked in the main form. Entry 5 parts the channel and removes its
                // button.
                Menu.MenuItemCollection menu = label.ContextMenu.MenuItems;
                menu[2].PerformClick();
                Assert.Equal(FormWindowState.Maximized, irc.Window(Channel).WindowState);
                menu[0].PerformClick();
                Assert.Equal(FormWindowState.Normal, irc.Window(Channel).WindowState);
                menu[6].PerformClick();
                Assert.Null(irc.Window(Channel).MdiParent);
                menu[6].PerformClick();
                Assert.Same(irc.Form, irc.Window(Channel).MdiParent);
                menu[5].PerformClick();
                irc.Expect("PART #test");
                Assert.False(items.ContainsKey(Channel));

                // A query's button follows the nick.
                irc.Handle(":bob!bobid@bob.host PRIVMSG me :hi", () => items.ContainsKey("!bob¦" + Server));
                // A NICK from the query's nick re-keys both the window and its button, and the
                // button label shows the new nick.
                irc.Handle(":bob!bobid@bob.host NICK rob", () => items.ContainsKey("!rob¦" + Server));
                Assert.Equal("rob", ((ToolStripControlHost)items["!rob¦" + Server]).Control.Controls[0].Text);
                Assert.True(irc.Windows.CheckWindow("!rob¦" + Server));
            }
            // With CONF_dockbar=left the strip moves to the container's left panel, and the
            // channel button must not spill onto the overflow menu.
            using (IrcServer irc = new IrcServer("CONF_dockbar=left\n"))
            {
                irc.JoinTest();
                Assert.Same(irc.Form.toolStripContainer1.LeftToolStripPanel, irc.Form.toolStrip1.Parent);
                Assert.False(irc.Form.toolStrip1.Items[Channel].IsOnOverflow);
            }
        }

        [Fact]
        public void LinksOpenInTheConfiguredBrowser()
        {
            // A shell script plays the browser: it writes its first argument to a file beside it,
            // which the test polls. chmod and /bin/sh require a Unix-like host.
            string browser = Path.Combine(Path.GetTempPath(), "browser-" + Guid.NewGuid() + ".sh");
            string opened = browser + ".txt";
            File.WriteAllText(browser, "#!/bin/sh\necho \"$1\" > " + opened + "\n");
            System.Diagnostics.Process.Start("chmod", "+x " + browser).WaitForExit();
            using (IrcServer irc = new IrcServer("CONF_linksdefault=false\nCONF_linksbrowser=" + browser + "\n"))
            {
                irc.JoinTest();
                IrcServer.Raise(irc.Windows.GetRichTextBox(Channel), "OnLinkClicked", new LinkClickedEventArgs("www.example.org/a\"b"));
                // The script runs as a separate process, so the test pumps until its file has
                // content; the trailing newline comes from echo.
                IrcServer.Pump(() => File.Exists(opened) && File.ReadAllText(opened) != "");
                Assert.Equal("http://www.example.org/a%22b\n", File.ReadAllText(opened));
            }
            File.Delete(browser);
            File.Delete(opened);
        }
    }
}
