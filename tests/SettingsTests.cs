/*
 * Exercises the options dialog opened from the main menu. Tests cover loading values from
 * config.ini and showing one panel per tree node. They also cover saving with OK or Apply and
 * discarding with Escape, and how malformed colour, tab and custom-colour lines are handled.
 * Controls are looked up by name anywhere in the dialog, and saved values are checked by reading a
 * key's line straight from the form's config file.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace ZensaLix.Tests
{
    public class SettingsTests
    {
        private static T Find<T>(Options _Options, string _Name) where T : Control
        {
            // Searches nested controls too and takes the first match; an unknown name throws
            // IndexOutOfRangeException.
            return (T)_Options.Controls.Find(_Name, true)[0];
        }
        private static Options Open(IrcServer _Irc)
        {
            // The first main-menu item opens the dialog; the form keeps it in its options field,
            // so a second click returns the same instance.
            _Irc.Form.MainMenuStrip.Items[0].PerformClick();
            return _Irc.Form.options;
        }
        private static string ConfigLine(IrcServer _Irc, string _Key)
        {
            // Single throws unless exactly one line starts with the key, so saving must rewrite a
            // key rather than add another line.
            return File.ReadAllLines(_Irc.Form.ConfigFile).Single(line => line.StartsWith(_Key + "="));
        }

        [Fact]
        public void SettingsDialogOpensWithDefaultsShowsEachPanelAndOkSavesWhatTakesEffect()
        {
            using (IrcServer irc = new IrcServer())
            {
                irc.JoinTest();
                irc.Handle(":srv 332 me #test :the topic", () => irc.Windows.GetTopicTextBox(IrcServer.Channel).Text == "the topic");
                Options options = Open(irc);
                Assert.Same(options, Open(irc));
                Assert.Equal("me", Find<TextBox>(options, "CONF_nick").Text);
                // RealName is not in the test's config, so this is the dialog's default.
                Assert.Equal("RealName", Find<TextBox>(options, "CONF_realname").Text);

                TreeView tree = Find<TreeView>(options, "treeView1");
                Control.ControlCollection panels = Find<SplitContainer>(options, "splitContainer1").Panel2.Controls;
                Assert.Equal(11, panels.Count);
                Assert.True(panels[0].Visible);
                // The tree is flattened two levels deep. Its 11 nodes match the 11 panels, and
                // selecting each must leave only the panel of the same name visible.
                TreeNode[] nodes = tree.Nodes.Cast<TreeNode>().SelectMany(node => new[] { node }.Concat(node.Nodes.Cast<TreeNode>())).ToArray();
                Assert.Equal(11, nodes.Length);
                foreach (TreeNode node in nodes)
                {
                    tree.SelectedNode = node;
                    Assert.Equal(new[] { node.Name }, panels.Cast<Control>().Where(panel => panel.Visible).Select(panel => panel.Name));
                }

                Find<TextBox>(options, "CONF_nick").Text = "newnick";
                Find<CheckBox>(options, "CONF_showtopic").Checked = false;
                // button2 acts as OK: it disposes the dialog and clears the form's reference. The
                // new nick is saved, and with the topic box hidden the topic appears in the window
                // title.
                Find<Button>(options, "button2").PerformClick();
                Assert.True(options.IsDisposed);
                Assert.Null(irc.Form.options);
                Assert.Equal("CONF_nick=newnick", ConfigLine(irc, "CONF_nick"));
                Assert.Equal("#test - the topic", irc.Windows.GetWindowText(IrcServer.Channel));
                Assert.False(irc.Windows.GetTopicTextBox(IrcServer.Channel).Visible);
            }
        }

        [Fact]
        public void ChangedSettingsSurviveAReopenApplyKeepsTheDialogAndEscapeSavesNothing()
        {
            using (IrcServer irc = new IrcServer())
            {
                Options options = Open(irc);
                Find<TextBox>(options, "CONF_serverhost").Text = "irc.other.example";
                Find<TextBox>(options, "CONF_timestamp").Text = "(%h.%m)";
                Find<CheckBox>(options, "TabCheck2").Checked = true;
                Find<RadioButton>(options, "CONF_linkscustom").Checked = true;
                Find<RadioButton>(options, "CONF_layout2").Checked = true;
                // button4 saves while the dialog stays open. The tab settings are stored as ten
                // '¦'-separated booleans, and choosing the custom browser takes effect at once.
                Find<Button>(options, "button4").PerformClick();
                Assert.False(options.IsDisposed);
                Assert.Equal("CONF_tabcheck=True¦True¦False¦False¦True¦True¦False¦False¦False¦False", ConfigLine(irc, "CONF_tabcheck"));
                Assert.False(irc.Form.OpenLinksDefault);

                Find<TextBox>(options, "CONF_nick").Text = "unsaved";
                // Escape closes the dialog without saving, so the file still holds the nick from
                // the start.
                IrcServer.Raise(options, "OnKeyDown", new KeyEventArgs(Keys.Escape));
                Assert.True(options.IsDisposed);
                Assert.Null(irc.Form.options);
                Assert.Equal("CONF_nick=me", ConfigLine(irc, "CONF_nick"));

                // A new dialog reads back every value that Apply saved.
                options = Open(irc);
                Assert.Equal("irc.other.example", Find<TextBox>(options, "CONF_serverhost").Text);
                Assert.Equal("(%h.%m)", Find<TextBox>(options, "CONF_timestamp").Text);
                Assert.True(Find<CheckBox>(options, "TabCheck2").Checked);
                Assert.True(Find<RadioButton>(options, "CONF_linkscustom").Checked);
                Assert.True(Find<RadioButton>(options, "CONF_layout2").Checked);
                options.Close();
                Assert.Null(irc.Form.options);
            }
        }

        [Fact]
        public void SavedColoursColourNewWindowsAndBadLinesKeepTheDefaults()
        {
            // 31 colour entries: entry 22 is 1,2,3, entry 2 is not a number, and the rest are
            // 10,20,30.
            string colors = "CONF_colors=" + string.Join("¦", Enumerable.Range(1, 31).Select(i => i == 22 ? "1,2,3" : i == 2 ? "x,0,0" : "10,20,30"));
            // tabcheck has two values where ten are saved, and customcolors has a non-number.
            using (IrcServer irc = new IrcServer(colors + "\nCONF_tabcheck=true¦true\nCONF_customcolors=5¦x\n"))
            {
                Options options = Open(irc);
                Assert.Equal(Color.FromArgb(1, 2, 3), Find<Button>(options, "Color22").BackColor);
                // The unreadable entry ends up black, and the short tabcheck line leaves TabCheck2
                // unchecked.
                Assert.Equal(Color.FromArgb(0, 0, 0), Find<Button>(options, "Color2").BackColor);
                Assert.False(Find<CheckBox>(options, "TabCheck2").Checked);
                options.Close();
                // After the dialog closes, the file holds customcolors with the non-number
                // replaced by 0.
                Assert.Equal("CONF_customcolors=5¦0", ConfigLine(irc, "CONF_customcolors"));
                irc.JoinTest();
                // Colour entry 22 becomes the background of new channel text boxes.
                Assert.Equal(Color.FromArgb(1, 2, 3), irc.Windows.GetRichTextBox(IrcServer.Channel).BackColor);
            }
            using (IrcServer irc = new IrcServer("CONF_colors=1,2,3¦4,5,6\n"))
            {
                // With two entries instead of 31 the stored colours start at 255,255,255.
                // Substring(12) skips "CONF_colors=".
                Assert.Equal("255,255,255", ConfigLine(irc, "CONF_colors").Substring(12).Split('¦')[0]);
            }
        }
    }
}
