using System;
using System.Drawing;
using System.Windows.Forms;

namespace ZensaLix {
    partial class Options {
        private TreeView treeView1;
        private SplitContainer splitContainer1;
        private Button button2;
        private Button button4;
        private Button Color1 = new Button(), Color2 = new Button(), Color3 = new Button(), Color4 = new Button(), Color5 = new Button(), Color6 = new Button(), Color7 = new Button(), Color8 = new Button();
        private Button Color9 = new Button(), Color10 = new Button(), Color11 = new Button(), Color12 = new Button(), Color13 = new Button(), Color14 = new Button(), Color15 = new Button(), Color16 = new Button();
        private Button Color17 = new Button(), Color18 = new Button(), Color19 = new Button(), Color20 = new Button(), Color21 = new Button(), Color22 = new Button(), Color23 = new Button(), Color24 = new Button();
        private Button Color25 = new Button(), Color26 = new Button(), Color27 = new Button(), Color28 = new Button(), Color29 = new Button(), Color30 = new Button(), Color31 = new Button();
        private CheckBox TabCheck1 = new CheckBox(), TabCheck2 = new CheckBox(), TabCheck3 = new CheckBox(), TabCheck4 = new CheckBox(), TabCheck5 = new CheckBox();
        private CheckBox TabCheck6 = new CheckBox(), TabCheck7 = new CheckBox(), TabCheck8 = new CheckBox(), TabCheck9 = new CheckBox(), TabCheck10 = new CheckBox();
        // Server
        private TextBox CONF_nick = new TextBox(), CONF_nick2 = new TextBox(), CONF_usernick = new TextBox(), CONF_realname = new TextBox();
        private TextBox CONF_serverhost = new TextBox(), CONF_serverport = new TextBox(), CONF_autojoin = new TextBox(), CONF_quitmsg = new TextBox();
        private CheckBox CONF_autoreconnect = new CheckBox();
        private NumericUpDown CONF_reconnectafter = new NumericUpDown();
        // Ident
        private CheckBox CONF_useident = new CheckBox();
        private TextBox CONF_identnick = new TextBox(), CONF_identsys = new TextBox(), CONF_identport = new TextBox();
        // Display
        private TextBox CONF_font = new TextBox(), CONF_timestamp = new TextBox();
        private CheckBox CONF_usetimestamp = new CheckBox(), CONF_stripmirc = new CheckBox(), CONF_showtopic = new CheckBox(), CONF_openwinmsg = new CheckBox(), CONF_openwinpriv = new CheckBox(), CONF_nickcolors = new CheckBox();
        // Prefixes
        private TextBox CONF_prefixsys = new TextBox(), CONF_prefixuser = new TextBox(), CONF_prefixctcp = new TextBox(), CONF_prefixemote = new TextBox();
        // Highlight
        private CheckBox CONF_usehighlight = new CheckBox(), CONF_flash1 = new CheckBox(), CONF_flash2 = new CheckBox(), CONF_flashwhole = new CheckBox();
        private TextBox CONF_highlight = new TextBox();
        private NumericUpDown CONF_highflashtime = new NumericUpDown();
        // Layout
        private RadioButton CONF_layout1 = new RadioButton(), CONF_layout2 = new RadioButton();
        // Winamp
        private TextBox CONF_winampmsg1 = new TextBox(), CONF_winampmsg2 = new TextBox();
        private CheckBox CONF_winampouttype1 = new CheckBox(), CONF_winampouttype2 = new CheckBox();
        // Logging
        private TextBox CONF_logfolder = new TextBox(), CONF_logtimestamp = new TextBox();
        private CheckBox CONF_logprivchat = new CheckBox(), CONF_logchannels = new CheckBox(), CONF_logmakefolder = new CheckBox(), CONF_logusetimestamp = new CheckBox(), CONF_logstripmirc = new CheckBox();
        // General
        private CheckBox CONF_usetray = new CheckBox(), CONF_minimizetray = new CheckBox(), CONF_autoupdate = new CheckBox(), CONF_autoinvite = new CheckBox();
        private CheckBox CONF_alwaysontop = new CheckBox(), CONF_keepopen = new CheckBox(), CONF_rejoinkick = new CheckBox();
        private RadioButton CONF_linksdefault = new RadioButton(), CONF_linkscustom = new RadioButton();
        private TextBox CONF_linksbrowser = new TextBox();

        private void InitializeComponent() {
            SuspendLayout();
            Text = "Settings";
            ClientSize = new Size(544, 454);

            treeView1 = new TreeView();
            treeView1.Name = "treeView1";
            treeView1.Dock = DockStyle.Fill;
            treeView1.HideSelection = false;
            TreeNode server = new TreeNode("Server", new TreeNode[] { Node("Ident") });
            server.Name = "Server";
            TreeNode display = new TreeNode("Display", new TreeNode[] { Node("Prefixes"), Node("Highlight"), Node("Colors"), Node("Layout"), Node("Tabs") });
            display.Name = "Display";
            treeView1.Nodes.AddRange(new TreeNode[] { server, display, Node("Winamp"), Node("Logging"), Node("General") });
            treeView1.AfterSelect += new TreeViewEventHandler(ChangeNode);

            splitContainer1 = new SplitContainer();
            splitContainer1.Name = "splitContainer1";
            splitContainer1.Location = new Point(0, 0);
            splitContainer1.Size = new Size(544, 410);
            splitContainer1.SplitterDistance = 130;
            splitContainer1.Panel1.Controls.Add(treeView1);

            // The panels in Panel2, in the order ChangeNode hides them; each is named like its node.
            Panel panel = Page("Server");
            AddControl(panel, CONF_nick, "CONF_nick", "Nick", 0);
            AddControl(panel, CONF_nick2, "CONF_nick2", "Second nick", 1);
            AddControl(panel, CONF_usernick, "CONF_usernick", "User name", 2);
            AddControl(panel, CONF_realname, "CONF_realname", "Real name", 3);
            AddControl(panel, CONF_serverhost, "CONF_serverhost", "Server", 4);
            AddControl(panel, CONF_serverport, "CONF_serverport", "Port", 5);
            AddControl(panel, CONF_autojoin, "CONF_autojoin", "Join on connect", 6);
            AddControl(panel, CONF_quitmsg, "CONF_quitmsg", "Quit message", 7);
            AddControl(panel, CONF_autoreconnect, "CONF_autoreconnect", "Reconnect when the connection is lost", 8);
            AddControl(panel, CONF_reconnectafter, "CONF_reconnectafter", "Reconnect after (seconds)", 9);
            panel = Page("Ident");
            AddControl(panel, CONF_useident, "CONF_useident", "Use ident", 0);
            AddControl(panel, CONF_identnick, "CONF_identnick", "Ident name", 1);
            AddControl(panel, CONF_identsys, "CONF_identsys", "System", 2);
            AddControl(panel, CONF_identport, "CONF_identport", "Port", 3);
            panel = Page("Display");
            AddControl(panel, CONF_font, "CONF_font", "Font", 0);
            AddControl(panel, CONF_usetimestamp, "CONF_usetimestamp", "Use timestamp", 1);
            AddControl(panel, CONF_timestamp, "CONF_timestamp", "Timestamp", 2);
            AddControl(panel, CONF_stripmirc, "CONF_stripmirc", "Strip mIRC codes", 3);
            AddControl(panel, CONF_showtopic, "CONF_showtopic", "Show topic box", 4);
            AddControl(panel, CONF_openwinmsg, "CONF_openwinmsg", "Open a window on a message", 5);
            AddControl(panel, CONF_openwinpriv, "CONF_openwinpriv", "Open a window on a private message", 6);
            AddControl(panel, CONF_nickcolors, "CONF_nickcolors", "Nick colours", 7);
            panel = Page("Prefixes");
            AddControl(panel, CONF_prefixsys, "CONF_prefixsys", "System", 0);
            AddControl(panel, CONF_prefixuser, "CONF_prefixuser", "User", 1);
            AddControl(panel, CONF_prefixctcp, "CONF_prefixctcp", "CTCP", 2);
            AddControl(panel, CONF_prefixemote, "CONF_prefixemote", "Action", 3);
            panel = Page("Highlight");
            AddControl(panel, CONF_usehighlight, "CONF_usehighlight", "Use highlight", 0);
            AddControl(panel, CONF_highlight, "CONF_highlight", "Highlight words", 1);
            AddControl(panel, CONF_flash1, "CONF_flash1", "Flash the button", 2);
            AddControl(panel, CONF_flash2, "CONF_flash2", "Flash the window", 3);
            AddControl(panel, CONF_flashwhole, "CONF_flashwhole", "Flash the whole line", 4);
            AddControl(panel, CONF_highflashtime, "CONF_highflashtime", "Flash time", 5);
            panel = Page("Colors");
            Button[] colors = { Color1, Color2, Color3, Color4, Color5, Color6, Color7, Color8, Color9, Color10, Color11, Color12, Color13, Color14, Color15, Color16,
                Color17, Color18, Color19, Color20, Color21, Color22, Color23, Color24, Color25, Color26, Color27, Color28, Color29, Color30, Color31 };
            for (int i = 0; i < colors.Length; i++) {
                colors[i].Name = "Color" + (i + 1);
                colors[i].Size = new Size(36, 28);
                colors[i].Location = new Point(10 + (i % 8) * 42, 10 + (i / 8) * 34);
                colors[i].FlatStyle = FlatStyle.Flat;
                colors[i].Click += new EventHandler(Color_Click);
                panel.Controls.Add(colors[i]);
            }
            panel = Page("Layout");
            AddControl(panel, CONF_layout1, "CONF_layout1", "Layout 1", 0);
            AddControl(panel, CONF_layout2, "CONF_layout2", "Layout 2", 1);
            panel = Page("Tabs");
            CheckBox[] tabs = { TabCheck1, TabCheck2, TabCheck3, TabCheck4, TabCheck5, TabCheck6, TabCheck7, TabCheck8, TabCheck9, TabCheck10 };
            for (int i = 0; i < tabs.Length; i++) {
                AddControl(panel, tabs[i], "TabCheck" + (i + 1), "Tab " + (i + 1), i);
            }
            panel = Page("Winamp");
            AddControl(panel, CONF_winampmsg1, "CONF_winampmsg1", "Message", 0);
            AddControl(panel, CONF_winampmsg2, "CONF_winampmsg2", "Message for a user", 1);
            AddControl(panel, CONF_winampouttype1, "CONF_winampouttype1", "Output 1", 2);
            AddControl(panel, CONF_winampouttype2, "CONF_winampouttype2", "Output 2", 3);
            panel = Page("Logging");
            AddControl(panel, CONF_logfolder, "CONF_logfolder", "Log folder", 0);
            AddControl(panel, CONF_logprivchat, "CONF_logprivchat", "Log private chats", 1);
            AddControl(panel, CONF_logchannels, "CONF_logchannels", "Log channels", 2);
            AddControl(panel, CONF_logmakefolder, "CONF_logmakefolder", "Make a folder", 3);
            AddControl(panel, CONF_logusetimestamp, "CONF_logusetimestamp", "Use timestamp", 4);
            AddControl(panel, CONF_logtimestamp, "CONF_logtimestamp", "Timestamp", 5);
            AddControl(panel, CONF_logstripmirc, "CONF_logstripmirc", "Strip mIRC codes", 6);
            panel = Page("General");
            AddControl(panel, CONF_usetray, "CONF_usetray", "Use tray", 0);
            AddControl(panel, CONF_minimizetray, "CONF_minimizetray", "Minimize to tray", 1);
            AddControl(panel, CONF_autoupdate, "CONF_autoupdate", "Auto update", 2);
            AddControl(panel, CONF_autoinvite, "CONF_autoinvite", "Join on invite", 3);
            AddControl(panel, CONF_alwaysontop, "CONF_alwaysontop", "Always on top", 4);
            AddControl(panel, CONF_keepopen, "CONF_keepopen", "Keep windows open", 5);
            AddControl(panel, CONF_rejoinkick, "CONF_rejoinkick", "Rejoin on kick", 6);
            AddControl(panel, CONF_linksdefault, "CONF_linksdefault", "Open links in the default browser", 7);
            AddControl(panel, CONF_linkscustom, "CONF_linkscustom", "Open links in this browser", 8);
            AddControl(panel, CONF_linksbrowser, "CONF_linksbrowser", "Browser", 9);

            button2 = new Button();
            button2.Name = "button2";
            button2.Text = "OK";
            button2.Location = new Point(376, 420);
            button2.Click += new EventHandler(button2_Click);
            button4 = new Button();
            button4.Name = "button4";
            button4.Text = "Apply";
            button4.Location = new Point(460, 420);
            button4.Click += new EventHandler(button4_Click);

            Controls.Add(splitContainer1);
            Controls.Add(button2);
            Controls.Add(button4);
            ResumeLayout(false);
        }

        private TreeNode Node(string _Name) {
            TreeNode node = new TreeNode(_Name);
            node.Name = _Name;
            return node;
        }

        private Panel Page(string _Name) {
            Panel panel = new Panel();
            panel.Name = _Name;
            panel.Dock = DockStyle.Fill;
            panel.Visible = false;
            splitContainer1.Panel2.Controls.Add(panel);
            return panel;
        }

        // Puts a control in row _Row of a panel; a box gets a label with _Text before it.
        private void AddControl(Panel _Panel, Control _Control, string _Name, string _Text, int _Row) {
            _Control.Name = _Name;
            if (_Control is ButtonBase) {
                _Control.Text = _Text;
                _Control.AutoSize = true;
                _Control.Location = new Point(10, 10 + _Row * 28);
            }
            else {
                Label label = new Label();
                label.Text = _Text;
                label.AutoSize = true;
                label.Location = new Point(10, 13 + _Row * 28);
                _Panel.Controls.Add(label);
                _Control.Location = new Point(170, 10 + _Row * 28);
                _Control.Width = 220;
            }
            _Panel.Controls.Add(_Control);
        }
    }
}
