/*
 * Builds the MDI main window and connects the settings, the output and the input line. The
 * constructor first makes the send button and the controllers. It then loads the settings through
 * a short-lived Options dialog and places the dock bar before the container joins the form. Load
 * opens and connects the configured server. Print formats a line and appends it run by run,
 * following mIRC colour and bold codes. ParseOutput turns a typed line into raw IRC lines for the
 * window's server. SendButton_Click and Input_Changed connect the input boxes to these, and all
 * windows share HistPointer and FirstMsg while walking the history.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace ZensaLix
{
    /// <summary>
    /// The MDI main window: the dock bar, the settings, the input line and the printing of lines
    /// into the windows that WindowControl makes.
    /// </summary>
    public class MainForm : Form
    {
        public ToolStripContainer toolStripContainer1;
        public ToolStrip toolStrip1;
        public Button SendButton;
        public DockBar dockBar;
        public Options options;
        public WindowControl windowControl;
        public ServerControl serverControl;
        /// <summary>
        /// The file is looked up relative to the current directory, not the program's folder.
        /// </summary>
        public string ConfigFile = Path.Combine(Environment.CurrentDirectory, "config.ini");
        // "#chan¦server" -> ChannelControl
        public Hashtable Channels = new Hashtable(StringComparer.OrdinalIgnoreCase);
        // Window name -> ArrayList of the lines typed there
        public Hashtable History = new Hashtable(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// -1 means no history walk is under way. Otherwise it is an index into the focused
        /// window's history list. ParseOutput resets it after every sent line.
        /// </summary>
        public int HistPointer = -1;
        public string FirstMsg = "";
        // Server -> nick in use, second nick, user name, real name
        public Hashtable UserInfo = new Hashtable(StringComparer.OrdinalIgnoreCase);
        // 1..31 -> Color
        public Hashtable Colors = new Hashtable();
        public string MsgFont = "Verdana";
        public float MsgFontSize = 8;
        public bool ShowTopic = true;
        public int NickMaxLength = 9;
        public bool AutoRecon = true;
        public bool OpenLinksDefault = true;
        public string LinksBrowser = "";
        // The key=value lines of the settings file
        private Hashtable Config = new Hashtable();
        // mIRC codes: colour with its numbers, bold, reset, reverse, italic, underline
        private static Regex MircCodes = new Regex("\x03(\\d{1,2})?(,(\\d{1,2}))?|[\x02\x0F\x16\x1D\x1F]");

        public MainForm()
        {
            Text = "IRC";
            IsMdiContainer = true;
            ClientSize = new Size(800, 600);

            toolStrip1 = new ToolStrip();
            toolStrip1.Name = "toolStrip1";
            toolStrip1.GripStyle = ToolStripGripStyle.Hidden;
            toolStrip1.Stretch = true;
            toolStripContainer1 = new ToolStripContainer();
            toolStripContainer1.Name = "toolStripContainer1";
            // The children's AcceptButton: Enter in an input box clicks it.
            SendButton = new Button();
            SendButton.Name = "SendButton";
            // A zero size keeps the button out of sight while PerformClick still works on it.
            SendButton.Size = new Size(0, 0);
            SendButton.TabStop = false;
            SendButton.Click += SendButton_Click;
            toolStripContainer1.ContentPanel.Controls.Add(SendButton);

            // These must exist before the Options dialog below. Its SaveConfig leads to
            // LoadConfig, which calls windowControl.ConvertTopic when the file turns the topic box
            // off, since ShowTopic starts as true.
            windowControl = new WindowControl(this);
            serverControl = new ServerControl(this);
            dockBar = new DockBar(this);
            // The dialog reads the file over its defaults and writes it back whole; its
            // SaveConfig then calls LoadConfig here.
            Options settings = new Options(this);
            settings.SaveConfig();
            settings.Dispose();
            // The dock bar is placed once, before its container joins the form: under Mono a strip
            // on the left or right placed later lays itself out without end.
            SetDockBar();
            Controls.Add(toolStripContainer1);
            // A MenuStrip, not a MainMenu: under Mono a MainMenu keeps Alt+click from the dock bar.
            MainMenuStrip = new MenuStrip();
            MainMenuStrip.Items.Add("Settings", null, Menu_Settings);
            Controls.Add(MainMenuStrip);
            Load += MainForm_Load;
            // Mono raises an MDI child's Activated only the first time; this follows every change.
            MdiChildActivate += MainForm_MdiChildActivate;
        }
        private void MainForm_MdiChildActivate(object Sender, EventArgs e)
        {
            if (ActiveMdiChild != null)
            {
                windowControl.ChangeFocus(ActiveMdiChild, e);
            }
        }
        private void MainForm_Load(object Sender, EventArgs e)
        {
            windowControl.InitInterface();
            // A missing or non-numeric port makes Convert.ToInt32 throw, so 6667 stays. The window
            // is named by the host as written, while the connection gets the host lowercased.
            string host = Conf("CONF_serverhost");
            int port = 6667;
            try { port = Convert.ToInt32(Conf("CONF_serverport")); } catch { }
            windowControl.AddWindow(host, host, true, host, port);
            serverControl.Connect(host.ToLower(), host, port);
        }
        public string Conf(string _Key)
        {
            // A missing key gives "" rather than null, so callers can call ToLower and compare
            // without checks.
            return Config.ContainsKey(_Key) ? (string)Config[_Key] : "";
        }
        /// <summary>
        /// Reads the settings file that Options.SaveConfig writes.
        /// </summary>
        public void LoadConfig()
        {
            Config.Clear();
            // Lines with no "=" or with more than one are skipped. A repeated key keeps its last
            // value.
            foreach (string line in File.ReadAllLines(ConfigFile))
            {
                string[] varArray = line.Split('=');
                if (varArray.Length == 2)
                {
                    Config[varArray[0]] = varArray[1];
                }
            }
            // The i-th "r,g,b" entry becomes Colors[i + 1]. For example, "0,0,0¦255,255,255" sets
            // Colors[1] to black and Colors[2] to white. An entry without three parts leaves
            // whatever colour that index already had.
            string[] tmpColors = Conf("CONF_colors").Split('¦');
            for (int i = 0; i < tmpColors.Length; i++)
            {
                string[] tmpColor = tmpColors[i].Split(',');
                if (tmpColor.Length == 3)
                {
                    Colors[i + 1] = Color.FromArgb(Convert.ToInt32(tmpColor[0]), Convert.ToInt32(tmpColor[1]), Convert.ToInt32(tmpColor[2]));
                }
            }
            // "Verdana 8": the font's name, then its size
            string font = Conf("CONF_font").Trim();
            // For example, "Courier New 10" splits at index 11 into the name "Courier New" and the
            // size 10. With no space, or a size that is not a number, the previous font stays.
            int space = font.LastIndexOf(' ');
            float size;
            if (space > 0 && float.TryParse(font.Substring(space + 1), out size))
            {
                MsgFont = font.Substring(0, space);
                MsgFontSize = size;
            }
            // The old value is kept so that the topic boxes are converted only when the setting
            // actually changes.
            bool showTopic = ShowTopic;
            ShowTopic = Conf("CONF_showtopic").ToLower() == "true";
            AutoRecon = Conf("CONF_autoreconnect").ToLower() == "true";
            OpenLinksDefault = Conf("CONF_linksdefault").ToLower() == "true";
            LinksBrowser = Conf("CONF_linksbrowser");
            if (showTopic != ShowTopic)
            {
                windowControl.ConvertTopic(ShowTopic);
            }
        }
        // Puts the dock bar into the container's panel named by CONF_dockbar.
        private void SetDockBar()
        {
            // A missing or unknown CONF_dockbar value leaves the bar at the top.
            ToolStripPanel panel = toolStripContainer1.TopToolStripPanel;
            DockStyle dock = DockStyle.Top;
            switch (Conf("CONF_dockbar").ToLower())
            {
                case "bottom": panel = toolStripContainer1.BottomToolStripPanel; dock = DockStyle.Bottom; break;
                case "left": panel = toolStripContainer1.LeftToolStripPanel; dock = DockStyle.Left; break;
                case "right": panel = toolStripContainer1.RightToolStripPanel; dock = DockStyle.Right; break;
            }
            toolStripContainer1.Dock = dock;
            // A bar across the window gets a fixed height, and one down a side gets a fixed width.
            if (dock == DockStyle.Top || dock == DockStyle.Bottom)
            {
                toolStrip1.LayoutStyle = ToolStripLayoutStyle.HorizontalStackWithOverflow;
                toolStripContainer1.Height = 27;
            }
            else
            {
                toolStrip1.LayoutStyle = ToolStripLayoutStyle.VerticalStackWithOverflow;
                toolStripContainer1.Width = 110;
            }
            panel.Controls.Add(toolStrip1);
        }
        private void Menu_Settings(object Sender, EventArgs e)
        {
            // Only one settings dialog is made. Later clicks bring the existing one forward.
            if (options == null)
            {
                options = new Options(this);
                options.Show(this);
            }
            options.Activate();
        }
        public ChannelControl Channel(string _Name)
        {
            // Unknown names give null. The table ignores case.
            return (ChannelControl)Channels[_Name];
        }
        public string Nick(string _Server)
        {
            // The first entry of a server's UserInfo is the nick in use. A server with no entry
            // gives "".
            string[] info = (string[])UserInfo[_Server];
            return info != null ? info[0] : "";
        }
        /// <summary>
        /// Prints a line into a window. _Prefix names the settings prefix: sys, user, emote or ctcp.
        /// </summary>
        public void Print(string _Name, string _Prefix, string _User, string _Text)
        {
            RichTextBox messageBox = windowControl.GetRichTextBox(_Name);
            if (messageBox == null)
            {
                return;
            }
            // For example, CONF_prefixuser "<$user>" with user "bob" and text "hi" gives "<bob>
            // hi". With CONF_timestamp "[%h:%m]" at 14:05 this becomes "[14:05] <bob> hi".
            string line = Conf("CONF_prefix" + _Prefix).Replace("$user", _User) + " " + _Text;
            if (Conf("CONF_usetimestamp").ToLower() == "true")
            {
                DateTime now = DateTime.Now;
                line = Conf("CONF_timestamp").Replace("%h", now.ToString("HH")).Replace("%m", now.ToString("mm")).Replace("%s", now.ToString("ss")) + " " + line;
            }
            // The newline goes before the line, and only when the box already has text, so the
            // first line has no blank line above it.
            if (messageBox.TextLength > 0)
            {
                line = "\n" + line;
            }
            // Once the codes are stripped, the loop below sees only the appended \x0F and writes
            // the whole line in the default style.
            if (Conf("CONF_stripmirc").ToLower() == "true")
            {
                line = MircCodes.Replace(line, "");
            }
            // Each code ends a run: the text since the previous code is written in the current
            // style, and then the code changes the style. For "x\x034,2y", "x" is written in
            // Colors[17] on Colors[22]. Then foreground and background become Colors[5] and
            // Colors[3], and the closing \x0F writes "y" in them.
            bool bold = false;
            Color fore = (Color)Colors[17];
            Color back = (Color)Colors[22];
            int start = 0;
            // The closing \x0F writes the last run.
            foreach (Match code in MircCodes.Matches(line + "\x0F"))
            {
                messageBox.SelectionStart = messageBox.TextLength;
                messageBox.SelectionFont = new Font(MsgFont, MsgFontSize, bold ? FontStyle.Bold : FontStyle.Regular);
                messageBox.SelectionColor = fore;
                messageBox.SelectionBackColor = back;
                messageBox.AppendText(line.Substring(start, code.Index - start));
                start = code.Index + code.Length;
                if (code.Value == "\x02")
                {
                    bold = !bold;
                }
                else if (code.Groups[1].Success)
                {
                    // mIRC colour n maps to Colors[n % 16 + 1], so 0..15 give entries 1..16 and 16
                    // wraps back to entry 1.
                    fore = (Color)Colors[Convert.ToInt32(code.Groups[1].Value) % 16 + 1];
                    if (code.Groups[3].Success)
                    {
                        back = (Color)Colors[Convert.ToInt32(code.Groups[3].Value) % 16 + 1];
                    }
                }
                else if (code.Value == "\x03" || code.Value == "\x0F")
                {
                    // A bare \x03 resets the colours but keeps bold, while \x0F resets bold as
                    // well. \x16, \x1D and \x1F end a run but change nothing.
                    fore = (Color)Colors[17];
                    back = (Color)Colors[22];
                    bold = bold && code.Value == "\x03";
                }
            }
            messageBox.SelectionStart = messageBox.TextLength;
            messageBox.ScrollToCaret();
            // "" + null gives "", so no selected window still compares. A window out of focus has
            // its button coloured with Colors[24] for user and action lines and Colors[25] for
            // others.
            if (_Name.ToLower() != ("" + windowControl.GetSelectedWindow()).ToLower())
            {
                windowControl.SetWindowForeColor((Color)Colors[(_Prefix == "user" || _Prefix == "emote") ? 24 : 25], _Name);
            }
        }
        /// <summary>
        /// Runs what was typed in a window: a /command, or text for its channel, query or server.
        /// </summary>
        public void ParseOutput(string _Text, string _Window)
        {
            // Blank input is neither sent nor recorded in the history.
            if (_Text == null || _Text.Trim() == "")
            {
                return;
            }
            ArrayList history = (ArrayList)History[_Window];
            if (history != null)
            {
                history.Add(_Text);
            }
            HistPointer = -1;
            // "#chan¦irc.x" gives server irc.x and target #chan. A server window's name has no
            // "¦", so the whole name is the server. A leading "!" is dropped from the target, so
            // "!bob¦irc.x" sends to bob.
            string[] Param = _Window.Split('¦');
            string server = Param.Length == 2 ? Param[1] : _Window;
            // The channel or the nick of a query; a server window has none.
            string target = Param.Length == 2 ? (Param[0].StartsWith("!") ? Param[0].Substring(1) : Param[0]) : "";
            if (!_Text.StartsWith("/"))
            {
                if (target == "")
                {
                    // Text typed in a server window goes out unchanged as a raw line.
                    serverControl.SendRaw(_Text, server);
                }
                else
                {
                    serverControl.SendRaw("PRIVMSG " + target + " :" + _Text, server);
                    Print(_Window, "user", Nick(server), _Text);
                }
                return;
            }
            // "/msg bob hello there" gives the command "msg", args "bob hello there" and nick
            // "bob". The command is matched without case.
            string[] command = _Text.Substring(1).Split(new char[] { ' ' }, 2);
            string args = command.Length > 1 ? command[1].Trim() : "";
            string nick = args.Split(' ')[0];
            switch (command[0].ToLower())
            {
                case "clear":
                    RichTextBox messageBox = windowControl.GetRichTextBox(_Window);
                    if (messageBox != null)
                    {
                        messageBox.Clear();
                    }
                    break;
                case "part":
                    // Without arguments, the window's own channel is left.
                    serverControl.SendRaw("PART " + (args != "" ? args : target), server);
                    break;
                case "quit":
                    serverControl.Disconnect(server);
                    break;
                case "msg":
                    string[] msg = args.Split(new char[] { ' ' }, 2);
                    if (msg.Length == 2)
                    {
                        serverControl.SendRaw("PRIVMSG " + msg[0] + " :" + msg[1], server);
                        Print(_Window, "user", Nick(server), "-> " + msg[0] + ": " + msg[1]);
                    }
                    break;
                case "slap":
                    // The text is built here and then sent as an action through the "me" case.
                    args = "slaps " + nick + " around a bit with a large trout";
                    goto case "me";
                case "me":
                    serverControl.SendRaw("PRIVMSG " + target + " :\x01" + "ACTION " + args + "\x01", server);
                    Print(_Window, "emote", Nick(server), args);
                    break;
                case "whois":
                case "who":
                case "whowas":
                case "kill":
                    serverControl.SendRaw(command[0].ToUpper() + " " + nick, server);
                    break;
                case "kick":
                    serverControl.SendRaw("KICK " + target + " " + nick, server);
                    break;
                case "ban":
                    serverControl.SendRaw("MODE " + target + " +b " + nick + "!*@*", server);
                    break;
                case "kickban":
                    serverControl.SendRaw("MODE " + target + " +b " + nick + "!*@*", server);
                    serverControl.SendRaw("KICK " + target + " " + nick, server);
                    break;
                case "op":
                case "deop":
                case "voice":
                case "devoice":
                    string mode = command[0].ToLower();
                    // "deop" gives "-o" and "devoice" gives "-v", taking the letter after "de".
                    // "op" and "voice" give "+o" and "+v" from their first letter.
                    serverControl.SendRaw("MODE " + target + " " + (mode.StartsWith("de") ? "-" : "+") + mode.Substring(mode.StartsWith("de") ? 2 : 0, 1) + " " + nick, server);
                    break;
                case "version":
                case "ping":
                case "time":
                    // PING carries the current tick count. All three go to the first word of the
                    // arguments.
                    string ctcp = command[0].ToUpper() + (command[0].ToLower() == "ping" ? " " + DateTime.Now.Ticks : "");
                    serverControl.SendRaw("PRIVMSG " + nick + " :\x01" + ctcp + "\x01", server);
                    break;
                default:
                    // Any other command is sent uppercased with its arguments, so "/join #x"
                    // becomes "JOIN #x".
                    serverControl.SendRaw(command[0].ToUpper() + (args != "" ? " " + args : ""), server);
                    break;
            }
        }
        private void SendButton_Click(object Sender, EventArgs e)
        {
            string _Name = windowControl.GetSelectedWindow();
            TextBox inputBox = _Name != null ? windowControl.GetInputTextBox(_Name) : null;
            if (inputBox != null)
            {
                string text = inputBox.Text;
                // The box is emptied before the line is run.
                inputBox.Text = "";
                ParseOutput(text, _Name);
            }
        }
        /// <summary>
        /// Up and Down walk the lines typed in the input box's window; FirstMsg keeps what was
        /// typed before.
        /// </summary>
        public void Input_Changed(object Sender, KeyEventArgs e)
        {
            // Under Mono a box with AcceptsTab inserts the tab on KeyDown, before TextBox_Pressed.
            if (e.KeyCode == Keys.Tab)
            {
                e.SuppressKeyPress = true;
            }
            TextBox inputBox = (TextBox)Sender;
            // The history is the one kept for the window that holds the box.
            ArrayList history = (ArrayList)History[inputBox.FindForm().Name];
            if (history == null || history.Count == 0)
            {
                return;
            }
            if (e.KeyCode == Keys.Up)
            {
                // With history ["a", "b"], the first Up saves the typed text, sets 2 and steps
                // back to 1 to show "b". The next Up shows "a", and further Ups stay at 0.
                if (HistPointer == -1)
                {
                    FirstMsg = inputBox.Text;
                    HistPointer = history.Count;
                }
                if (HistPointer > 0)
                {
                    HistPointer--;
                }
                inputBox.Text = (string)history[HistPointer];
            }
            else if (e.KeyCode == Keys.Down && HistPointer != -1)
            {
                // Stepping past the newest line ends the walk and brings back the text saved at
                // the first Up.
                HistPointer++;
                if (HistPointer >= history.Count)
                {
                    HistPointer = -1;
                    inputBox.Text = FirstMsg;
                }
                else
                {
                    inputBox.Text = (string)history[HistPointer];
                }
            }
            else
            {
                // Other keys return without setting Handled, so the box handles them as usual.
                return;
            }
            // The caret moves to the end of the recalled line. Handled keeps the box from also
            // moving the caret for the arrow key.
            inputBox.SelectionStart = inputBox.TextLength;
            e.Handled = true;
        }
    }
}
