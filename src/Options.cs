/*
 * Settings dialog that fills its controls with built-in defaults, replaces them with name=value
 * lines read from the main form's config file, and writes every setting back to that file on
 * request. Colour-scheme entries and tab flags live in two Hashtables keyed by the integers 1 to
 * 31 and 1 to 10, and the paint helpers cast those entries by key, so the defaults must exist
 * before either helper or the loader runs. The loader and the saver share one text format, with
 * '=' between name and value and '¦' between list entries, so a value the saver writes reads back
 * into the same control. After saving, the main form is told to re-read the file, and the main
 * form's reference to this dialog is cleared when the window's handle is destroyed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Drawing;

namespace ZensaLix {
    public partial class Options : Form {

        // Hashtable to store the color scheme values.
        private System.Collections.Hashtable CONF_colors = new System.Collections.Hashtable();
        /// <summary>
        /// Maps the keys 1 to 10 to bool. InitTabs copies these onto TabCheck1 to TabCheck10, but
        /// SaveConfig reads the checkboxes themselves, so ticking a box on screen does not change
        /// this table.
        /// </summary>
        private System.Collections.Hashtable CONF_tabcheck = new System.Collections.Hashtable();
        /// <summary>
        /// Has no control on the form. LoadConfig copies the CONF_dockbar value here unchanged and
        /// SaveConfig writes it back unchanged, so the setting survives a save even though this
        /// dialog cannot edit it.
        /// </summary>
        private string CONF_dockbar = "top";
        /// <summary>
        /// Supplies ConfigFile, the path both read and written here, and LoadConfig, which re-reads
        /// it after a save; its options field is set to null when this dialog goes away.
        /// </summary>
        private MainForm mainForm;
        // The colour dialog's custom colours
        private int[] m_CustomColors = new int[16];
        
        /// <summary>
        /// The four setup calls run in a fixed order. InitConfig must come first because InitColors
        /// and InitTabs cast each table entry, and a missing key would give null and make the cast
        /// throw. LoadConfig comes last so that values from the file overwrite the defaults.
        /// </summary>
        public Options(MainForm _mainForm) {
            mainForm = _mainForm;
            InitializeComponent();
            // With KeyPreview on, the form's KeyDown handler sees Escape even when a child control
            // has the focus.
            KeyPreview = true;
            MaximizeBox = false;
            MinimizeBox = false;
            // Setting the minimum and maximum sizes to the same 560 by 493 pins the window at that
            // size.
            this.MinimumSize = new Size(560, 493);
            this.MaximumSize = new Size(560, 493);
            // Handle destruction happens however the form goes away, so this handler clears the
            // main form's reference on every close path.
            this.HandleDestroyed += new EventHandler(ConfigForm_HandleDestroyed);
            this.KeyDown += new KeyEventHandler(Options_KeyDown);
            treeView1.ExpandAll();
            InitConfig();
            InitColors();
            InitTabs();
            LoadConfig();
            // Starts with the first panel of the right-hand pane showing. This assumes the pane
            // holds at least one control.
            splitContainer1.Panel2.Controls[0].Visible = true;
        }

        // Hide all panels and show the one named after the selected tree-node
        private void ChangeNode(Object _Sender, TreeViewEventArgs _e) {
            // Hides the panels at indexes 0 through 10, so the right-hand pane must hold at least
            // 11 controls or the indexer throws. A panel added beyond index 10 would stay visible
            // when another node is chosen.
            splitContainer1.Panel2.Controls[0].Visible = false;
            splitContainer1.Panel2.Controls[1].Visible = false;
            splitContainer1.Panel2.Controls[2].Visible = false;
            splitContainer1.Panel2.Controls[3].Visible = false;
            splitContainer1.Panel2.Controls[4].Visible = false;
            splitContainer1.Panel2.Controls[5].Visible = false;
            splitContainer1.Panel2.Controls[6].Visible = false;
            splitContainer1.Panel2.Controls[7].Visible = false;
            splitContainer1.Panel2.Controls[8].Visible = false;
            splitContainer1.Panel2.Controls[9].Visible = false;
            splitContainer1.Panel2.Controls[10].Visible = false;
            // The lookup is by control Name, so a node named "X" shows the panel also named "X".
            // If no panel has the node's name, all eleven stay hidden and the pane is blank.
            if (splitContainer1.Panel2.Controls.ContainsKey(treeView1.SelectedNode.Name)
                && splitContainer1.Panel2.Controls[treeView1.SelectedNode.Name] != null) {
                    splitContainer1.Panel2.Controls[treeView1.SelectedNode.Name].Visible = true;
            }
        }

        // Pre-initialization of the default configuration
        private void InitConfig() {
            // The Clear is needed because Hashtable.Add throws on a key that is already present,
            // so a second call without it would fail at the first Add. The keys are the ints 1 to
            // 31, matching the numeric suffix of the buttons Color1 to Color31, which Color_Click
            // relies on.
            CONF_colors.Clear();
            CONF_colors.Add(1, Color.FromArgb(255, 255, 255));
            Color1.BackColor = (Color)CONF_colors[1];
            CONF_colors.Add(2, Color.FromArgb(0, 0, 0));
            Color2.BackColor = (Color)CONF_colors[2];
            CONF_colors.Add(3, Color.FromArgb(0, 0, 127));
            Color3.BackColor = (Color)CONF_colors[3];
            CONF_colors.Add(4, Color.FromArgb(0, 147, 0));
            Color4.BackColor = (Color)CONF_colors[4];
            CONF_colors.Add(5, Color.FromArgb(255, 0, 0));
            Color5.BackColor = (Color)CONF_colors[5];
            CONF_colors.Add(6, Color.FromArgb(127, 0, 0));
            Color6.BackColor = (Color)CONF_colors[6];
            CONF_colors.Add(7, Color.FromArgb(156, 0, 156));
            Color7.BackColor = (Color)CONF_colors[7];
            CONF_colors.Add(8, Color.FromArgb(252, 127, 0));
            Color8.BackColor = (Color)CONF_colors[8];
            CONF_colors.Add(9, Color.FromArgb(255, 255, 0));
            Color9.BackColor = (Color)CONF_colors[9];
            CONF_colors.Add(10, Color.FromArgb(0, 252, 0));
            Color10.BackColor = (Color)CONF_colors[10];
            CONF_colors.Add(11, Color.FromArgb(0, 147, 147));
            Color11.BackColor = (Color)CONF_colors[11];
            CONF_colors.Add(12, Color.FromArgb(0, 255, 255));
            Color12.BackColor = (Color)CONF_colors[12];
            CONF_colors.Add(13, Color.FromArgb(0, 0, 252));
            Color13.BackColor = (Color)CONF_colors[13];
            CONF_colors.Add(14, Color.FromArgb(255, 0, 255));
            Color14.BackColor = (Color)CONF_colors[14];
            CONF_colors.Add(15, Color.FromArgb(127, 127, 127));
            Color15.BackColor = (Color)CONF_colors[15];
            CONF_colors.Add(16, Color.FromArgb(210, 210, 210));
            Color16.BackColor = (Color)CONF_colors[16];

            // Entries 17 to 31 follow the same pattern. LoadConfig, InitColors and SaveConfig all
            // assume exactly 31 keys, so adding a colour means changing the count in each of them.
            CONF_colors.Add(17, Color.FromArgb(0, 128, 192));
            Color17.BackColor = (Color)CONF_colors[17];
            CONF_colors.Add(18, Color.FromArgb(0, 0, 127));
            Color18.BackColor = (Color)CONF_colors[18];
            CONF_colors.Add(19, Color.FromArgb(254, 197, 90));
            Color19.BackColor = (Color)CONF_colors[19];
            CONF_colors.Add(20, Color.FromArgb(56, 197, 90));
            Color20.BackColor = (Color)CONF_colors[20];
            CONF_colors.Add(21, Color.FromArgb(255, 0, 0));
            Color21.BackColor = (Color)CONF_colors[21];
            CONF_colors.Add(22, Color.FromArgb(255, 255, 255));
            Color22.BackColor = (Color)CONF_colors[22];
            CONF_colors.Add(23, Color.FromArgb(0, 0, 0));
            Color23.BackColor = (Color)CONF_colors[23];
            CONF_colors.Add(24, Color.FromArgb(255, 0, 0));
            Color24.BackColor = (Color)CONF_colors[24];
            CONF_colors.Add(25, Color.FromArgb(0, 147, 0));
            Color25.BackColor = (Color)CONF_colors[25];
            CONF_colors.Add(26, Color.FromArgb(0, 0, 127));
            Color26.BackColor = (Color)CONF_colors[26];
            CONF_colors.Add(27, Color.FromArgb(192, 192, 192));
            Color27.BackColor = (Color)CONF_colors[27];
            CONF_colors.Add(28, Color.FromArgb(0, 0, 0));
            Color28.BackColor = (Color)CONF_colors[28];
            CONF_colors.Add(29, Color.FromArgb(192, 192, 192));
            Color29.BackColor = (Color)CONF_colors[29];
            CONF_colors.Add(30, Color.FromArgb(0, 0, 0));
            Color30.BackColor = (Color)CONF_colors[30];
            CONF_colors.Add(31, Color.FromArgb(160, 160, 160));
            Color31.BackColor = (Color)CONF_colors[31];

            // Layout
            CONF_layout1.Checked = true;

            // Tabs
            CONF_tabcheck.Clear();
            // The checkboxes in this block are all set to false, but the constructor calls
            // InitTabs next, which overwrites each one from this table. As a result tabs 1, 5 and
            // 6 start ticked.
            CONF_tabcheck.Add(1, true);
            TabCheck1.Checked = false;
            CONF_tabcheck.Add(2, false);
            TabCheck2.Checked = false;
            CONF_tabcheck.Add(3, false);
            TabCheck3.Checked = false;
            CONF_tabcheck.Add(4, false);
            TabCheck4.Checked = false;
            CONF_tabcheck.Add(5, true);
            TabCheck5.Checked = false;
            CONF_tabcheck.Add(6, true);
            TabCheck6.Checked = false;
            CONF_tabcheck.Add(7, false);
            TabCheck7.Checked = false;
            CONF_tabcheck.Add(8, false);
            TabCheck8.Checked = false;
            CONF_tabcheck.Add(9, false);
            TabCheck9.Checked = false;
            CONF_tabcheck.Add(10, false);
            TabCheck10.Checked = false;

            // These are plain control defaults. Any of them is replaced when LoadConfig finds a
            // line with the matching key.
            CONF_openwinmsg.Checked = false;
            CONF_openwinpriv.Checked = true;
            CONF_showtopic.Checked = true;
            CONF_usetimestamp.Checked = true;
            CONF_timestamp.Text = "[%h:%m:%s]";
            CONF_font.Text = "Verdana 8";
            CONF_prefixsys.Text = "*";
            // \x02 inserts the control character U+0002 on both sides of the text. A C# \x escape
            // takes up to four hex digits, so a hex digit placed straight after it would be
            // absorbed: "\x02A" is the single character U+002A, not U+0002 followed by 'A'.
            CONF_prefixuser.Text = "\x02<$user>\x02";
            CONF_prefixctcp.Text = ">";
            CONF_prefixemote.Text = "\x02* $user\x02";
            CONF_stripmirc.Checked = false;
            CONF_usehighlight.Checked = true;
            CONF_flash1.Checked = true;
            CONF_flash2.Checked = false;
            CONF_flashwhole.Checked = true;
            CONF_highflashtime.Value = 10;
            CONF_highlight.Text = "$me";
            CONF_winampmsg1.Text = "is bouncing to '\x02%song\x02'";
            CONF_winampmsg2.Text = "is bouncing for '\x02%user\x02' to '\x02%song\x02'";
            CONF_winampouttype1.Checked = true;
            CONF_winampouttype2.Checked = true;
            // The log folder defaults to the process's current directory at the moment the dialog
            // is built, not to a fixed path.
            CONF_logfolder.Text = System.Environment.CurrentDirectory;
            CONF_logprivchat.Checked = false;
            CONF_logchannels.Checked = false;
            CONF_logmakefolder.Checked = false;
            CONF_logusetimestamp.Checked = false;
            CONF_logtimestamp.Text = "[%Y-%M-%D %h:%m:%s]";
            CONF_logstripmirc.Checked = true;
            CONF_usetray.Checked = false;
            CONF_minimizetray.Checked = false;
            CONF_autoupdate.Checked = true;
            CONF_autoinvite.Checked = false;
            CONF_alwaysontop.Checked = false;
            CONF_keepopen.Checked = false;
            CONF_rejoinkick.Checked = false;
            CONF_linksdefault.Checked = true;
            CONF_linkscustom.Checked = false;
            CONF_linksbrowser.Text = "";
            CONF_nickcolors.Checked = false;
            CONF_useident.Checked = true;
            CONF_identnick.Text = "ZensaLix";
            CONF_identsys.Text = "UNIX";
            // Port numbers are kept as text and saved as typed; nothing here checks that they are
            // numeric.
            CONF_identport.Text = "113";
            CONF_autoreconnect.Checked = true;
            CONF_reconnectafter.Value = 10;
            CONF_quitmsg.Text = "Going offline, see ya!";
            CONF_nick.Text = "Nick";
            CONF_nick2.Text = "Nick_";
            CONF_usernick.Text = "UserNick";
            CONF_realname.Text = "RealName";
            CONF_autojoin.Text = "#examplechat";
            CONF_serverport.Text = "6667";
            CONF_serverhost.Text = "irc.examplechat.example";
        }

        /// <summary>
        /// If the file does not exist, nothing changes and the InitConfig defaults stay. Each line
        /// is split on '=' and is used only when that gives exactly two parts. A value containing
        /// '=', such as "CONF_quitmsg=bye=now" with three parts, is skipped entirely and the
        /// earlier value stays. A line ending in '=' gives an empty second part and sets an empty
        /// value.
        /// </summary>
        private void LoadConfig() {
            if (File.Exists(mainForm.ConfigFile)) {
                string[] varArray;
                StreamReader config = new StreamReader(mainForm.ConfigFile);
                try {
                    // Peek returns -1 at the end of the stream, so every line is read, including
                    // blank ones, which split into a single part and are ignored.
                    while (config.Peek() >= 0) {
                        varArray = config.ReadLine().Split('=');
                        
                        // make sure we have a length of two after the split...
                        if (varArray.Length == 2) {
                            // Keys are matched with StartsWith in this order and the first match
                            // wins, so a key that is a prefix of another must be tested after it.
                            // For that reason CONF_nick2 is tested before CONF_nick; otherwise
                            // "CONF_nick2=x" would land in CONF_nick. Booleans compare the
                            // lowercased value with "true", so "True" and "TRUE" both tick, and
                            // any other text, including empty, unticks. A CONF_stripbold line sets
                            // the same checkbox as CONF_stripmirc, and whichever comes later in
                            // the file wins.
                            if (varArray[0].StartsWith("CONF_usetimestamp")) { CONF_usetimestamp.Checked = (varArray[1].ToLower() == "true") ? true : false; }
                            else if (varArray[0].StartsWith("CONF_font")) { CONF_font.Text = varArray[1]; }
                            else if (varArray[0].StartsWith("CONF_timestamp")) { CONF_timestamp.Text = varArray[1]; }
                            else if (varArray[0].StartsWith("CONF_stripbold")) { CONF_stripmirc.Checked = (varArray[1].ToLower() == "true") ? true : false; }
                            else if (varArray[0].StartsWith("CONF_stripmirc")) { CONF_stripmirc.Checked = (varArray[1].ToLower() == "true") ? true : false; }
                            else if (varArray[0].StartsWith("CONF_winampmsg1")) { CONF_winampmsg1.Text = varArray[1]; }
                            else if (varArray[0].StartsWith("CONF_winampmsg2")) { CONF_winampmsg2.Text = varArray[1]; }
                            else if (varArray[0].StartsWith("CONF_winampouttype1")) { CONF_winampouttype1.Checked = (varArray[1].ToLower() == "true") ? true : false; }
                            else if (varArray[0].StartsWith("CONF_winampouttype2")) { CONF_winampouttype2.Checked = (varArray[1].ToLower() == "true") ? true : false; }
                            else if (varArray[0].StartsWith("CONF_colors")) {
                                // The value must split on '¦' into exactly 31 entries, one per
                                // colour key. With any other count the whole line is ignored and
                                // all colours stay as they were.
                                string[] tmpColors = varArray[1].Split('¦');
                                // -1 marks a component that failed to parse or lies outside 0 to 255.
                                // An entry is applied only if all three components converted.
                                int red = -1;
                                int green = -1;
                                int blue = -1;
                                if (tmpColors.Length == 31) {
                                    string[] tmpColor = null;
                                    for (int i = 0; i < tmpColors.Length; i++) {
                                        // Each entry is "R,G,B". An entry that does not split into
                                        // exactly three parts is skipped, and that key keeps its
                                        // current colour.
                                        tmpColor = tmpColors[i].Split(',');
                                        if (tmpColor.Length == 3) {
                                            // Convert.ToByte throws for text that is not a number
                                            // or lies outside 0 to 255, and the empty catch leaves
                                            // the component at -1. So "300,0,0" is skipped, while
                                            // "255,128,0" gives red 255, green 128 and blue 0.
                                            try { red = Convert.ToByte(tmpColor[0]); } catch { }
                                            try { green = Convert.ToByte(tmpColor[1]); } catch { }
                                            try { blue = Convert.ToByte(tmpColor[2]); } catch { }
                                            if ((red > -1) && (green > -1) && (blue > -1)) {
                                                // Remove followed by Add replaces the entry. Add
                                                // alone would throw, because InitConfig has already
                                                // added this key.
                                                CONF_colors.Remove((i + 1));
                                                CONF_colors.Add((i + 1), Color.FromArgb(red, green, blue));
                                            }
                                            // Resetting to -1 stops a good value from one entry
                                            // carrying into the next. Without it, "10,20,30"
                                            // followed by "x,0,0" would reuse red 10 and apply a
                                            // colour that was never written.
                                            red = -1;
                                            green = -1;
                                            blue = -1;
                                        }
                                    }
                                    // Repaints all 31 buttons from the updated table; entries that
                                    // failed keep their previous colour on screen as well.
                                    InitColors();
                                }
                            }
                            else if (varArray[0].StartsWith("CONF_layout")) {
                                // A true value selects the second layout and anything else selects
                                // the first. SaveConfig writes CONF_layout2's state under this
                                // key, so the pair round-trips.
                                if (varArray[1].ToLower() == "true") { CONF_layout1.Checked = false; CONF_layout2.Checked = true; }
                                else { CONF_layout1.Checked = true; CONF_layout2.Checked = false; }
                            }
                            else if (varArray[0].StartsWith("CONF_tabcheck")) {
                                // Exactly 10 '¦'-separated entries are needed, otherwise the line
                                // is ignored. Each entry becomes true only if it lowercases to
                                // "true".
                                string[] tmpTabs = varArray[1].Split('¦');
                                if (tmpTabs.Length == 10) {
                                    for (int i = 0; i < tmpTabs.Length; i++) {
                                        // InitConfig adds keys 1 to 10 before LoadConfig runs, so
                                        // this check passes for every entry and each one is
                                        // applied.
                                        if (CONF_tabcheck.ContainsKey((i + 1))) {
                                            CONF_tabcheck.Remove((i + 1));
                                            CONF_tabcheck.Add((i + 1), (tmpTabs[i].ToLower() == "true") ? true : false);

                                        }
                                    }
                                    // Copies the updated table onto the ten checkboxes.
                                    InitTabs();
                                }
                            }
                            else if (varArray[0].StartsWith("CONF_tabfocus")) { }
                            else if (varArray[0].StartsWith("CONF_taborder")) { }
                            else if (varArray[0].StartsWith("CONF_openwinmsg")) { CONF_openwinmsg.Checked = (varArray[1].ToLower() == "true") ? true : false; }
                            else if (varArray[0].StartsWith("CONF_openwinpriv")) { CONF_openwinpriv.Checked = (varArray[1].ToLower() == "true") ? true : false; }
                            else if (varArray[0].StartsWith("CONF_showtopic")) { CONF_showtopic.Checked = (varArray[1].ToLower() == "true") ? true : false; }
                            else if (varArray[0].StartsWith("CONF_prefixsys")) { CONF_prefixsys.Text = varArray[1]; }
                            else if (varArray[0].StartsWith("CONF_prefixuser")) { CONF_prefixuser.Text = varArray[1]; }
                            else if (varArray[0].StartsWith("CONF_prefixctcp")) { CONF_prefixctcp.Text = varArray[1]; }
                            else if (varArray[0].StartsWith("CONF_prefixemote")) { CONF_prefixemote.Text = varArray[1]; }
                            else if (varArray[0].StartsWith("CONF_usehighlight")) { CONF_usehighlight.Checked = (varArray[1].ToLower() == "true") ? true : false; }
                            else if (varArray[0].StartsWith("CONF_flash1")) { CONF_flash1.Checked = (varArray[1].ToLower() == "true") ? true : false; }
                            else if (varArray[0].StartsWith("CONF_flash2")) { CONF_flash2.Checked = (varArray[1].ToLower() == "true") ? true : false; }
                            else if (varArray[0].StartsWith("CONF_highflashtime")) { try { CONF_highflashtime.Value = Convert.ToInt32(varArray[1]); } catch { } }
                            else if (varArray[0].StartsWith("CONF_highlight")) { CONF_highlight.Text = varArray[1]; }
                            else if (varArray[0].StartsWith("CONF_flashwhole")) { CONF_flashwhole.Checked = (varArray[1].ToLower() == "true") ? true : false; }
                            else if (varArray[0].StartsWith("CONF_customcolors")) {
                                // The array takes the number of entries on the line, not a fixed
                                // 16. An entry that fails to convert stays 0, and an empty value
                                // splits into one empty entry, giving a one-element array holding
                                // 0.
                                string[] tmpCustom = varArray[1].Split('¦');
                                m_CustomColors = new int[tmpCustom.Length];
                                for (int i = 0; i < tmpCustom.Length; i++) {
                                    try { m_CustomColors[i] = Convert.ToInt32(tmpCustom[i]); } catch { }
                                }
                            }
                            else if (varArray[0].StartsWith("CONF_logfolder")) { CONF_logfolder.Text = varArray[1]; }
                            else if (varArray[0].StartsWith("CONF_logprivchat")) { CONF_logprivchat.Checked = (varArray[1].ToLower() == "true") ? true : false; }
                            else if (varArray[0].StartsWith("CONF_logchannels")) { CONF_logchannels.Checked = (varArray[1].ToLower() == "true") ? true : false; }
                            else if (varArray[0].StartsWith("CONF_logmakefolder")) { CONF_logmakefolder.Checked = (varArray[1].ToLower() == "true") ? true : false; }
                            else if (varArray[0].StartsWith("CONF_logusetimestamp")) { CONF_logusetimestamp.Checked = (varArray[1].ToLower() == "true") ? true : false; }
                            else if (varArray[0].StartsWith("CONF_logtimestamp")) { CONF_logtimestamp.Text = varArray[1]; }
                            else if (varArray[0].StartsWith("CONF_logstripmirc")) { CONF_logstripmirc.Checked = (varArray[1].ToLower() == "true") ? true : false; }
                            else if (varArray[0].StartsWith("CONF_usetray")) { CONF_usetray.Checked = (varArray[1].ToLower() == "true") ? true : false; }
                            else if (varArray[0].StartsWith("CONF_minimizetray")) { CONF_minimizetray.Checked = (varArray[1].ToLower() == "true") ? true : false; }
                            else if (varArray[0].StartsWith("CONF_autoupdate")) { CONF_autoupdate.Checked = (varArray[1].ToLower() == "true") ? true : false; }
                            else if (varArray[0].StartsWith("CONF_autoinvite")) { CONF_autoinvite.Checked = (varArray[1].ToLower() == "true") ? true : false; }
                            else if (varArray[0].StartsWith("CONF_alwaysontop")) { CONF_alwaysontop.Checked = (varArray[1].ToLower() == "true") ? true : false; }
                            else if (varArray[0].StartsWith("CONF_keepopen")) { CONF_keepopen.Checked = (varArray[1].ToLower() == "true") ? true : false; }
                            else if (varArray[0].StartsWith("CONF_rejoinkick")) { CONF_rejoinkick.Checked = (varArray[1].ToLower() == "true") ? true : false; }
                            else if (varArray[0].StartsWith("CONF_linksdefault")) { if (varArray[1].ToLower() == "true") { CONF_linksdefault.Checked = true; CONF_linkscustom.Checked = false; } else { CONF_linksdefault.Checked = false; CONF_linkscustom.Checked = true; } }
                            else if (varArray[0].StartsWith("CONF_linksbrowser")) { CONF_linksbrowser.Text = varArray[1]; }
                            else if (varArray[0].StartsWith("CONF_nickcolors")) { CONF_nickcolors.Checked = (varArray[1].ToLower() == "true") ? true : false; }
                            else if (varArray[0].StartsWith("CONF_useident")) { CONF_useident.Checked = (varArray[1].ToLower() == "true") ? true : false; }
                            else if (varArray[0].StartsWith("CONF_identnick")) { CONF_identnick.Text = varArray[1]; }
                            else if (varArray[0].StartsWith("CONF_identsys")) { CONF_identsys.Text = varArray[1]; }
                            else if (varArray[0].StartsWith("CONF_identport")) { CONF_identport.Text = varArray[1]; }
                            else if (varArray[0].StartsWith("CONF_autoreconnect")) { CONF_autoreconnect.Checked = (varArray[1].ToLower() == "true") ? true : false; }
                            else if (varArray[0].StartsWith("CONF_reconnectafter")) { try { CONF_reconnectafter.Value = Convert.ToInt32(varArray[1]); } catch { } }
                            else if (varArray[0].StartsWith("CONF_quitmsg")) { CONF_quitmsg.Text = varArray[1]; }
                            else if (varArray[0].StartsWith("CONF_usernick")) { CONF_usernick.Text = varArray[1]; }
                            else if (varArray[0].StartsWith("CONF_nick2")) { CONF_nick2.Text = varArray[1]; }
                            else if (varArray[0].StartsWith("CONF_nick")) { CONF_nick.Text = varArray[1]; }
                            else if (varArray[0].StartsWith("CONF_realname")) { CONF_realname.Text = varArray[1]; }
                            else if (varArray[0].StartsWith("CONF_autojoin")) { CONF_autojoin.Text = varArray[1]; }
                            else if (varArray[0].StartsWith("CONF_dockbar")) { CONF_dockbar = varArray[1]; }
                            else if (varArray[0].StartsWith("CONF_serverhost")) { CONF_serverhost.Text = varArray[1]; }
                            else if (varArray[0].StartsWith("CONF_serverport")) { CONF_serverport.Text = varArray[1]; }
                        }
                        varArray = null;
                    }
                }
                finally {
                    // The reader is closed even when a line throws.
                    config.Close(); config = null;
                }
            }
        }

        // Initialize colors in the Config Channels window
        private void InitColors() {
            // Setting backgroundcolors of the buttons for the color-scheme
            Color1.BackColor = (Color)CONF_colors[1];
            // Each cast unboxes a table entry, so every key from 1 to 31 must be present as a
            // Color. A missing key returns null and the cast throws NullReferenceException.
            Color2.BackColor = (Color)CONF_colors[2];
            Color3.BackColor = (Color)CONF_colors[3];
            Color4.BackColor = (Color)CONF_colors[4];
            Color5.BackColor = (Color)CONF_colors[5];
            Color6.BackColor = (Color)CONF_colors[6];
            Color7.BackColor = (Color)CONF_colors[7];
            Color8.BackColor = (Color)CONF_colors[8];
            Color9.BackColor = (Color)CONF_colors[9];
            Color10.BackColor = (Color)CONF_colors[10];
            Color11.BackColor = (Color)CONF_colors[11];
            Color12.BackColor = (Color)CONF_colors[12];
            Color13.BackColor = (Color)CONF_colors[13];
            Color14.BackColor = (Color)CONF_colors[14];
            Color15.BackColor = (Color)CONF_colors[15];
            Color16.BackColor = (Color)CONF_colors[16];

            Color17.BackColor = (Color)CONF_colors[17];
            Color18.BackColor = (Color)CONF_colors[18];
            Color19.BackColor = (Color)CONF_colors[19];
            Color20.BackColor = (Color)CONF_colors[20];
            Color21.BackColor = (Color)CONF_colors[21];
            Color22.BackColor = (Color)CONF_colors[22];
            Color23.BackColor = (Color)CONF_colors[23];
            Color24.BackColor = (Color)CONF_colors[24];
            Color25.BackColor = (Color)CONF_colors[25];
            Color26.BackColor = (Color)CONF_colors[26];
            Color27.BackColor = (Color)CONF_colors[27];
            Color28.BackColor = (Color)CONF_colors[28];
            Color29.BackColor = (Color)CONF_colors[29];
            Color30.BackColor = (Color)CONF_colors[30];
            Color31.BackColor = (Color)CONF_colors[31];
        }

        // Initialize tabs in the Config Channels window
        private void InitTabs() {
            // As with the colours, a key missing from 1 to 10 returns null and the (bool) cast
            // throws.
            TabCheck1.Checked = (bool)CONF_tabcheck[1];
            TabCheck2.Checked = (bool)CONF_tabcheck[2];
            TabCheck3.Checked = (bool)CONF_tabcheck[3];
            TabCheck4.Checked = (bool)CONF_tabcheck[4];
            TabCheck5.Checked = (bool)CONF_tabcheck[5];
            TabCheck6.Checked = (bool)CONF_tabcheck[6];
            TabCheck7.Checked = (bool)CONF_tabcheck[7];
            TabCheck8.Checked = (bool)CONF_tabcheck[8];
            TabCheck9.Checked = (bool)CONF_tabcheck[9];
            TabCheck10.Checked = (bool)CONF_tabcheck[10];
        }

        /// <summary>
        /// Writes every key LoadConfig reads, in the form it reads them, then has the main form
        /// read the file again.
        /// </summary>
        public void SaveConfig() {
            // This StreamWriter constructor overwrites the file, so the whole file is rebuilt from
            // the current controls on each save. Any line in the old file that this method does
            // not write is lost. The writer uses UTF-8, which the StreamReader in LoadConfig also
            // reads by default, so the '¦' separator round-trips.
            StreamWriter config = new StreamWriter(mainForm.ConfigFile);
            // Booleans concatenate as "True" or "False", which LoadConfig accepts through ToLower.
            config.WriteLine("CONF_usetimestamp=" + CONF_usetimestamp.Checked);
            // Text values are written raw. A value containing '=' makes LoadConfig skip that line
            // on the next load, so the setting falls back to its default.
            config.WriteLine("CONF_font=" + CONF_font.Text);
            config.WriteLine("CONF_timestamp=" + CONF_timestamp.Text);
            config.WriteLine("CONF_stripmirc=" + CONF_stripmirc.Checked);
            config.WriteLine("CONF_winampmsg1=" + CONF_winampmsg1.Text);
            config.WriteLine("CONF_winampmsg2=" + CONF_winampmsg2.Text);
            config.WriteLine("CONF_winampouttype1=" + CONF_winampouttype1.Checked);
            config.WriteLine("CONF_winampouttype2=" + CONF_winampouttype2.Checked);
            // Colours come from CONF_colors, which Color_Click updates. Each becomes decimal
            // "R,G,B", so white is "255,255,255", and the 31 entries joined with '¦' match the
            // count LoadConfig demands. Alpha is not written; LoadConfig rebuilds each colour
            // opaque.
            string[] tmpColors = new string[31];
            for (int i = 0; i < 31; i++) {
                Color color = (Color)CONF_colors[i + 1];
                tmpColors[i] = color.R + "," + color.G + "," + color.B;
            }
            config.WriteLine("CONF_colors=" + string.Join("¦", tmpColors));
            config.WriteLine("CONF_layout=" + CONF_layout2.Checked);
            // Tab flags are taken from the checkboxes rather than CONF_tabcheck, so changes made
            // on screen are what gets saved. The ten entries match LoadConfig's required count.
            config.WriteLine("CONF_tabcheck=" + string.Join("¦", new string[] { TabCheck1.Checked.ToString(), TabCheck2.Checked.ToString(), TabCheck3.Checked.ToString(), TabCheck4.Checked.ToString(), TabCheck5.Checked.ToString(), TabCheck6.Checked.ToString(), TabCheck7.Checked.ToString(), TabCheck8.Checked.ToString(), TabCheck9.Checked.ToString(), TabCheck10.Checked.ToString() }));
            config.WriteLine("CONF_openwinmsg=" + CONF_openwinmsg.Checked);
            config.WriteLine("CONF_openwinpriv=" + CONF_openwinpriv.Checked);
            config.WriteLine("CONF_showtopic=" + CONF_showtopic.Checked);
            config.WriteLine("CONF_prefixsys=" + CONF_prefixsys.Text);
            config.WriteLine("CONF_prefixuser=" + CONF_prefixuser.Text);
            config.WriteLine("CONF_prefixctcp=" + CONF_prefixctcp.Text);
            config.WriteLine("CONF_prefixemote=" + CONF_prefixemote.Text);
            config.WriteLine("CONF_usehighlight=" + CONF_usehighlight.Checked);
            config.WriteLine("CONF_flash1=" + CONF_flash1.Checked);
            config.WriteLine("CONF_flash2=" + CONF_flash2.Checked);
            // NumericUpDown.Value is a decimal. LoadConfig reads it back with Convert.ToInt32; if
            // that fails or the number is outside the control's range, the catch keeps the
            // previous value.
            config.WriteLine("CONF_highflashtime=" + CONF_highflashtime.Value);
            config.WriteLine("CONF_highlight=" + CONF_highlight.Text);
            config.WriteLine("CONF_flashwhole=" + CONF_flashwhole.Checked);
            // Writes as many entries as the array holds, and LoadConfig sizes its array to the
            // same count, so the length survives a round trip.
            config.WriteLine("CONF_customcolors=" + string.Join("¦", Array.ConvertAll(m_CustomColors, c => c.ToString())));
            config.WriteLine("CONF_logfolder=" + CONF_logfolder.Text);
            config.WriteLine("CONF_logprivchat=" + CONF_logprivchat.Checked);
            config.WriteLine("CONF_logchannels=" + CONF_logchannels.Checked);
            config.WriteLine("CONF_logmakefolder=" + CONF_logmakefolder.Checked);
            config.WriteLine("CONF_logusetimestamp=" + CONF_logusetimestamp.Checked);
            config.WriteLine("CONF_logtimestamp=" + CONF_logtimestamp.Text);
            config.WriteLine("CONF_logstripmirc=" + CONF_logstripmirc.Checked);
            config.WriteLine("CONF_usetray=" + CONF_usetray.Checked);
            config.WriteLine("CONF_minimizetray=" + CONF_minimizetray.Checked);
            config.WriteLine("CONF_autoupdate=" + CONF_autoupdate.Checked);
            config.WriteLine("CONF_autoinvite=" + CONF_autoinvite.Checked);
            config.WriteLine("CONF_alwaysontop=" + CONF_alwaysontop.Checked);
            config.WriteLine("CONF_keepopen=" + CONF_keepopen.Checked);
            config.WriteLine("CONF_rejoinkick=" + CONF_rejoinkick.Checked);
            config.WriteLine("CONF_linksdefault=" + CONF_linksdefault.Checked);
            config.WriteLine("CONF_linksbrowser=" + CONF_linksbrowser.Text);
            config.WriteLine("CONF_nickcolors=" + CONF_nickcolors.Checked);
            config.WriteLine("CONF_useident=" + CONF_useident.Checked);
            config.WriteLine("CONF_identnick=" + CONF_identnick.Text);
            config.WriteLine("CONF_identsys=" + CONF_identsys.Text);
            config.WriteLine("CONF_identport=" + CONF_identport.Text);
            config.WriteLine("CONF_autoreconnect=" + CONF_autoreconnect.Checked);
            config.WriteLine("CONF_reconnectafter=" + CONF_reconnectafter.Value);
            config.WriteLine("CONF_quitmsg=" + CONF_quitmsg.Text);
            config.WriteLine("CONF_usernick=" + CONF_usernick.Text);
            // The order of lines does not matter when loading, because each line is matched on its
            // own; only the order of the tests inside LoadConfig does.
            config.WriteLine("CONF_nick2=" + CONF_nick2.Text);
            config.WriteLine("CONF_nick=" + CONF_nick.Text);
            config.WriteLine("CONF_realname=" + CONF_realname.Text);
            config.WriteLine("CONF_autojoin=" + CONF_autojoin.Text);
            // Written back exactly as LoadConfig stored it, since no control edits it.
            config.WriteLine("CONF_dockbar=" + CONF_dockbar);
            config.WriteLine("CONF_serverhost=" + CONF_serverhost.Text);
            config.WriteLine("CONF_serverport=" + CONF_serverport.Text);
            // Close flushes the buffered lines and releases the file before the main form reads it
            // again on the next line.
            config.Close(); config = null;
            // Makes the main form apply the settings just written, so it works from the file
            // rather than from this dialog's controls.
            mainForm.LoadConfig();
        }

        // Escape closes the dialog without saving.
        private void Options_KeyDown(object Sender, KeyEventArgs e) {
            // Dispose destroys the handle, which raises HandleDestroyed and clears
            // mainForm.options. Nothing is saved here, so edits since the last save through
            // button2_Click or button4_Click are discarded.
            if (e.KeyCode == Keys.Escape) {
                Dispose();
            }
        }

        private void ConfigForm_HandleDestroyed(object Sender, EventArgs e) {
            // Runs whether the form goes away through Escape, button2_Click or the window's own
            // close, so the main form's reference is cleared in each of those cases.
            mainForm.options = null;
        }

        // A colour button opens the colour dialog; Name "Color7" is CONF_colors[7].
        private void Color_Click(object Sender, EventArgs e) {
            // The sender is cast to Button, so wiring this handler to any other kind of control
            // throws InvalidCastException.
            Button button = (Button)Sender;
            ColorDialog dialog = new ColorDialog();
            // The dialog starts with the custom swatches loaded from the file, or 16 zeros before
            // any load, and with the button's current colour preselected.
            dialog.CustomColors = m_CustomColors;
            dialog.Color = button.BackColor;
            if (dialog.ShowDialog(this) == DialogResult.OK) {
                // Substring(5) drops the five letters of "Color", so "Color17" yields 17 and the
                // choice lands in CONF_colors[17]. A button named any other way throws
                // FormatException. The indexer replaces the entry, unlike Add, which would throw
                // on an existing key.
                CONF_colors[Convert.ToInt32(button.Name.Substring(5))] = dialog.Color;
                button.BackColor = dialog.Color;
            }
            // The custom swatches are copied back even when the dialog is cancelled, so swatches
            // defined in a cancelled dialog are still kept and written by the next save.
            m_CustomColors = dialog.CustomColors;
            dialog.Dispose();
        }

        private void button2_Click(object Sender, EventArgs e) {
            // Saves, which also makes the main form reload, then closes the dialog.
            SaveConfig();
            Dispose();
            mainForm.options = null;
        }

        private void button4_Click(object Sender, EventArgs e) {
            // Saves and makes the main form reload but keeps the dialog open. Focus returns
            // keyboard focus to this form.
            SaveConfig();
            Focus();
        }
    }
}
