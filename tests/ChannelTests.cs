/*
 * Tests channel windows through the IrcServer helper: each test joins #test, passes server lines
 * to irc.Handle together with a condition on the state they should produce, and checks what the
 * client sends with irc.Expect. irc.List returns the nick list entries with their mode symbols,
 * and menu items are reached by position, so changing a menu's layout changes these indices.
 * Several tests send MARK and read it back as the next line to show that a step sent nothing.
 */
using System;
using System.Windows.Forms;
using Xunit;

namespace ZensaLix.Tests
{
    public class ChannelTests
    {
        private const string Channel = IrcServer.Channel;

        [Fact]
        public void ChannelWindowKeepsItsUsersAndTopicAndClosingItSendsPart()
        {
            using (IrcServer irc = new IrcServer())
            {
                irc.JoinTest();
                Assert.Equal(new[] { "+ann", "@me", "bob" }, irc.List(Channel));
                // A 332 reply sets the topic shown in the window's topic box.
                irc.Handle(":srv 332 me #test :the topic", () => irc.Windows.GetTopicTextBox(Channel).Text == "the topic");
                irc.Handle(":carl!c@h JOIN #test", () => irc.List(Channel).Length == 4);
                irc.Handle(":ann!a@h PART #test", () => irc.List(Channel).Length == 3);
                irc.Handle(":bob!b@h QUIT :gone", () => irc.List(Channel).Length == 2);
                // After carl joins, ann parts and bob quits, the list holds me and carl; the
                // rename replaces carl at index 1.
                irc.Handle(":carl!c@h NICK dave", () => irc.List(Channel)[1] == "dave");
                irc.Handle(":me!id@my.host MODE #test +v dave", () => irc.List(Channel)[0] == "+dave");
                irc.Handle(":me!id@my.host KICK #test dave :out", () => irc.List(Channel).Length == 1);
                Assert.Contains("me has kicked dave (out)", irc.Text(Channel));
                irc.Window(Channel).Close();
                // Closing a window that is still active sends PART with this reason.
                irc.Expect("PART #test :Closing window");
                Assert.False(irc.Windows.CheckWindow(Channel));
                Assert.Null(irc.Form.Channel(Channel));
            }
        }

        [Fact]
        public void ModesWithArgumentsGiveEachUserTheRightPrefix()
        {
            using (IrcServer irc = new IrcServer())
            {
                irc.JoinTest();
                // b and k take an argument, l only when it is set.
                irc.Handle(":me!id@my.host MODE #test +bkol x!*@* key bob 5", () => irc.List(Channel)[1] == "@bob");
                // -l takes no argument, so ann gets voice and me loses op.
                irc.Handle(":me!id@my.host MODE #test -l+v-o ann me", () => irc.List(Channel)[2] == "me");
                Assert.Equal(new[] { "+ann", "@bob", "me" }, irc.List(Channel));
                // Removing voice and adding halfop leaves ann with "%".
                irc.Handle(":me!id@my.host MODE #test -v+h ann ann", () => irc.List(Channel)[0] == "%ann");
            }
        }

        [Fact]
        public void OwnPartMakesTheWindowInactiveAndRejoiningSyncsItAgain()
        {
            using (IrcServer irc = new IrcServer())
            {
                irc.JoinTest();
                irc.Handle(":srv 332 me #test :the topic", () => irc.Form.Channel(Channel).Topic == "the topic");
                // Our own PART deactivates the window and empties its list and topic box.
                irc.Handle(":me!id@my.host PART #test", () => !irc.Windows.IsActive(Channel));
                Assert.Empty(irc.List(Channel));
                Assert.Equal("", irc.Windows.GetTopicTextBox(Channel).Text);
                irc.Handle(":me!id@my.host JOIN #test", () => irc.Windows.IsActive(Channel));
                // Rejoining triggers the MODE and WHO requests that Handle sends for a channel
                // that needs syncing.
                irc.Expect("MODE #test");
                irc.Expect("WHO #test");
                // Closing an inactive channel sends no PART.
                irc.Handle(":srv KICK #test me :out", () => !irc.Windows.IsActive(Channel));
                irc.Window(Channel).Close();
                // MARK arriving as the next line shows that closing the window sent no PART.
                irc.Form.serverControl.SendRaw("MARK", IrcServer.Server);
                Assert.Equal("MARK", irc.Expect(""));
            }
        }

        [Fact]
        public void ChannelMenuAsksForInfoAndItsModeTogglesFollowTheModes()
        {
            using (IrcServer irc = new IrcServer())
            {
                irc.JoinTest();
                // Items in the first submenu request modes, topic, WHO and NAMES for the channel.
                Menu.MenuItemCollection menu = irc.Windows.GetRichTextBox(Channel).ContextMenu.MenuItems;
                menu[0].MenuItems[0].PerformClick();
                irc.Expect("MODE #test");
                menu[0].MenuItems[2].PerformClick();
                irc.Expect("TOPIC #test");
                menu[0].MenuItems[4].PerformClick();
                irc.Expect("WHO #test");
                menu[0].MenuItems[5].PerformClick();
                irc.Expect("NAMES #test");
                Assert.False(menu[2].MenuItems[0].Checked);
                menu[2].MenuItems[0].PerformClick();
                // The click only sends the request; the check mark changes once the server's 324
                // reply passes through SetModes.
                irc.Expect("MODE #test +m");
                irc.Handle(":srv 324 me #test +mt", () => irc.Form.Channel(Channel).IsModerated);
                // Read again, since the refresh that follows the mode change may replace the menu.
                menu = irc.Windows.GetRichTextBox(Channel).ContextMenu.MenuItems;
                Assert.True(menu[2].MenuItems[0].Checked);
                // +mt also checks the topic toggle, while an unset mode stays unchecked.
                Assert.True(menu[2].MenuItems[8].Checked);
                Assert.False(menu[2].MenuItems[2].Checked);
                menu[2].MenuItems[0].PerformClick();
                irc.Expect("MODE #test -m");
                // This item clears the window's text.
                menu[4].PerformClick();
                Assert.Equal("", irc.Text(Channel));
                // Kept so that a mouse-up can be raised on it after the window has gone.
                RichTextBox messageBox = irc.Windows.GetRichTextBox(Channel);
                menu[6].PerformClick();
                irc.Expect("PART #test");
                Assert.False(irc.Windows.CheckWindow(Channel));
                // After parting, the server window becomes the selected window.
                Assert.Equal(IrcServer.Server, irc.Windows.GetSelectedWindow());
                // Under Mono the right button's release comes after the menu closed the window.
                IrcServer.Raise(messageBox, "OnMouseUp", new MouseEventArgs(MouseButtons.Right, 1, 1, 1, 0));
            }
        }

        [Fact]
        public void NickMenusActOnTheChosenNick()
        {
            using (IrcServer irc = new IrcServer())
            {
                irc.JoinTest();
                ListBox list = irc.Windows.GetListBox(Channel);
                // Nick menus act on the selected entry with its mode symbol removed, so "+ann"
                // kicks "ann".
                list.SelectedIndex = list.Items.IndexOf("+ann");
                Menu.MenuItemCollection menu = list.ContextMenu.MenuItems;
                menu[2].MenuItems[2].PerformClick();
                irc.Expect("KICK #test ann");
                list.SelectedIndex = list.Items.IndexOf("bob");
                menu[1].MenuItems[0].PerformClick();
                irc.Expect("WHOIS bob");
                menu[2].MenuItems[6].PerformClick();
                irc.Expect("MODE #test +o bob");
                menu[3].MenuItems[0].PerformClick();
                irc.Expect("PRIVMSG bob :\x01VERSION\x01");
                menu[5].PerformClick();
                irc.Expect("PRIVMSG #test :\x01" + "ACTION slaps bob");

                // Over a nick in the text
                irc.Windows.RefreshChannelMenu(Channel, 2, "bob");
                Menu.MenuItemCollection textMenu = irc.Windows.GetRichTextBox(Channel).ContextMenu.MenuItems;
                textMenu[2].MenuItems[4].PerformClick();
                irc.Expect("MODE #test +b bob!*@*");
                irc.Expect("KICK #test bob");

                // Opens a query window, selects it and shows bob's ident and host in its topic
                // box.
                menu[0].PerformClick();
                string query = "!bob¦" + IrcServer.Server;
                Assert.True(irc.Windows.CheckWindow(query));
                Assert.Equal(query, irc.Windows.GetSelectedWindow());
                Assert.Equal("bobid@bob.host", irc.Windows.GetTopicTextBox(query).Text);
            }
        }

        [Fact]
        public void ChannelWordsInTheTextJoinOnClickAndHaveTheirOwnMenu()
        {
            using (IrcServer irc = new IrcServer())
            {
                irc.JoinTest();
                irc.Handle(":bob!b@h PRIVMSG #test :come to #other now", () => irc.Text(Channel).Contains("#other"));
                RichTextBox messageBox = irc.Windows.GetRichTextBox(Channel);
                // Two characters in puts the caret inside the channel word, and a click on it
                // sends JOIN.
                int index = messageBox.Text.IndexOf("#other") + 2;
                messageBox.SelectionStart = index;
                IrcServer.Raise(messageBox, "OnClick", EventArgs.Empty);
                irc.Expect("JOIN #other");

                System.Drawing.Point point = messageBox.GetPositionFromCharIndex(index);
                // Moving the pointer over the word turns the text menu into the channel word's own
                // menu.
                IrcServer.Raise(messageBox, "OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, point.X + 1, point.Y + 2, 0));
                Menu.MenuItemCollection menu = messageBox.ContextMenu.MenuItems;
                Assert.Equal("Join #other", menu[0].Text);
                menu[0].PerformClick();
                irc.Expect("JOIN #other");
                menu[1].PerformClick();
                irc.Expect("NAMES #other");
                menu[2].PerformClick();
                irc.Expect("TOPIC #other");
                menu[3].PerformClick();
                irc.Expect("MODE #other");

                // A channel word at the end of a line that another line follows is not taken.
                irc.Handle(":bob!b@h PRIVMSG #test :see #end", () => irc.Text(Channel).Contains("#end"));
                irc.Handle(":bob!b@h PRIVMSG #test :next", () => irc.Text(Channel).EndsWith("next"));
                messageBox.SelectionStart = messageBox.Text.IndexOf("#end") + 2;
                IrcServer.Raise(messageBox, "OnClick", EventArgs.Empty);
                // MARK arriving as the next line shows the click on "#end" sent no JOIN.
                irc.Form.serverControl.SendRaw("MARK", IrcServer.Server);
                Assert.Equal("MARK", irc.Expect(""));
            }
        }
    }
}
