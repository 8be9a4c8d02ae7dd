/*
 * Keeps the IRC-style chat windows (server, channel and query windows) that live as MDI children
 * of the main form. It builds each window's controls and context menus, and it routes their UI
 * events. Each window is found by its Name: the lowercased server name for a server window, or
 * 'target¦server' for the others. Names are compared without case in GetArrayObjectFromString.
 * AddWindow adds the controls in a fixed order, and the getters reach them by index. Closing is
 * driven by each window's Disposed event: the close paths only dispose, and CloseWindow then
 * parts, disconnects and unregisters the window through RemoveDock.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;

namespace ZensaLix
{
    public class WindowControl
    {
        /// <summary>
        /// This class reads and writes the owning form's shared tables directly: History, Channels,
        /// UserInfo and Colors, plus the dock bar, tool strip and serverControl. It has no copies
        /// of its own, so every change lands in the main form.
        /// </summary>
        private MainForm mainForm;
        private TabControl tabControl;
        /// <summary>
        /// Ordered list of FormWindow objects. AddWindow inserts a new channel or query window
        /// right after its server's last window, so each server's windows stay together. RemoveDock
        /// deletes entries, which shifts the indexes of every later window.
        /// </summary>
        public ArrayList Windows = new ArrayList();
        /// <summary>
        /// Becomes true only when InitInterface has run InitWindows, which makes the main form's
        /// tool strip container and tool strip visible.
        /// </summary>
        public bool isLoaded = false;
        /// <summary>
        /// Key of the window last activated or selected. It stays null until a window is focused or
        /// selected; GetSelectedWindow then falls back to the first window in the list. The
        /// list-box and message-menu handlers act on the window named here.
        /// </summary>
        public string ActiveWindow;

        /// <summary>
        /// Stores the owning form; nothing else is built until AddWindow or InitInterface is
        /// called.
        /// </summary>
        public WindowControl(MainForm _mainForm)
        {
            mainForm = _mainForm;
        }
        public void InitInterface()
        {
            InitWindows();
            isLoaded = true;
        }
        /// <summary>
        /// Only shows the main form's tool strip container and tool strip; the chat windows
        /// themselves are created one by one by AddWindow.
        /// </summary>
        public void InitWindows()
        {
            mainForm.toolStripContainer1.Visible = true;
            mainForm.toolStrip1.Visible = true;
        }
        /// <summary>
        /// Scans the whole list and compares lowercased names, so callers may pass any case. When
        /// several windows share a name, the last index wins; -1 means no match. Example: with
        /// Windows holding 'srv' and '#a¦srv', passing '#A¦SRV' returns 1.
        /// </summary>
        public int GetArrayObjectFromString(string _Name)
        {
            int pointer = -1;
            for (int i = 0; i < Windows.Count; i++)
            {
                FormWindow window = (FormWindow)Windows[i];
                if (window != null && window.Name.ToLower() == _Name.ToLower())
                {
                    pointer = i;
                }
            }
            return pointer;
        }
        /// <summary>
        /// Creates a server, channel or query window and registers it. _Element is the target
        /// ("#chan", "!nick" or the server name itself). _Server is the server it belongs to.
        /// When both are equal (ignoring case), this is the server's own window.
        /// </summary>
        public void AddWindow(string _Element, string _Server, bool _Focus, string _ServerHost, int _Port)
        {
            FormWindow window = null;
            TextBox inputBox = null;
            TextBox topicBox = null;
            ListBox listBox = null;
            RichTextBox messageBox = null;
            SplitContainer splitContainer = null;
            bool isSingleWindow = false;
            // disName keeps the caller's casing for the window title and dock label. _Element is
            // lowercased next and used for every key and every control name built below.
            string disName = _Element;
            _Element = _Element.ToLower();

            // A query target starts with '!'. The '!' is removed from the display name only; it
            // stays in the key, so query keys look like '!nick¦server'.
            if (_Element.StartsWith("!") == true)
            {
                disName = disName.Substring(1);
            }
            else if (_Element.StartsWith("#") == true && mainForm.Channel(_Element + "¦" + _Server) == null)
            {
                // A channel gets a new ChannelControl only when none is registered under
                // 'chan¦server'. Reopening a window for a known channel reuses the existing
                // control. The TopicChanged subscription keeps this window's title or topic box in
                // step with the channel topic.
                ChannelControl channel = new ChannelControl(mainForm, _Element, _Server, disName);
                channel.TopicChanged += new EventHandler(TopicChanged);
                mainForm.Channels.Add((_Element + "¦" + _Server), channel);
            }

            // A window whose target equals its server name, ignoring case, is the server's own
            // window. It gets no topic box and no nick list, and its key is just the lowercased
            // server name, with no '¦'.
            if (_Element == _Server.ToLower())
            {
                isSingleWindow = true;
            }

            // Registers an empty history list under the window's key only if none exists, so an
            // entry that is already there is left untouched. Channel and query keys include
            // '¦server'; the server key is only the server name.
            ArrayList arr = new ArrayList();
            if (isSingleWindow == false)
            {
                if (mainForm.History.ContainsKey(_Element + "¦" + _Server) == false)
                {
                    mainForm.History.Add((_Element + "¦" + _Server), arr);
                }
            }
            else
            {
                if (mainForm.History.ContainsKey(_Element) == false)
                {
                    mainForm.History.Add(_Element, arr);
                }
            }
            string winName = "";
            string winText = "";
            if (isSingleWindow == false)
            {
                winText = disName;
                // The window Name is the lookup key for every other method here. _Server is not
                // lowercased at this point, and lookups compare without case.
                winName = _Element + "¦" + _Server;
            }
            else
            {
                // Every server window is titled 'Server'; its dock entry is labeled ' Server'
                // further down.
                winText = "Server";
                winName = _Element;
            }

            // The FormWindow receives its key as its name, plus the host, the port and the main
            // form's AutoRecon setting. Query windows opened from the nick menus pass an empty
            // host and port 0.
            window = new FormWindow(winName, mainForm, _ServerHost, _Port, mainForm.AutoRecon);
            window.Text = winText; //Name
            window.ClientSize = new Size(500, 400); //Size
            // Disposed drives all cleanup. Disposing a window from anywhere runs CloseWindow,
            // which sends PART or disconnects as needed and unregisters the window. Activated runs
            // ChangeFocus, and Resize runs Form_Resize.
            window.Disposed += CloseWindow;
            window.Activated += ChangeFocus;
            // With AcceptButton set, Enter in this window clicks the main form's send button,
            // because the input box below does not accept Return.
            window.AcceptButton = mainForm.SendButton;
            window.Resize += Form_Resize;



            //User menus
            if (_Element.StartsWith("#"))
            {
                // Context menu for the channel's nick list. Each action item carries its command
                // word in Tag. UserMenu_Click turns that word into a slash command for the
                // selected nick, so a new action only needs an item with a Tag and that Click
                // handler.
                MenuItem userMenu1 = new MenuItem();
                userMenu1.Name = "MenuStrip¦" + _Element;
                userMenu1.Text = "Open Tab";
                userMenu1.Click += new EventHandler(UserMenu_OpenUserTab);

                MenuItem userInfoMenu1 = new MenuItem();
                userInfoMenu1.Name = "InfoMenu1¦" + _Element;
                userInfoMenu1.Text = "Whois";
                userInfoMenu1.Tag = "whois";
                userInfoMenu1.Click += new EventHandler(UserMenu_Click);

                MenuItem userInfoMenu2 = new MenuItem();
                userInfoMenu2.Name = "InfoMenu2¦" + _Element;
                userInfoMenu2.Text = "Who";
                userInfoMenu2.Tag = "who";
                userInfoMenu2.Click += new EventHandler(UserMenu_Click);

                MenuItem userInfoMenu3 = new MenuItem();
                userInfoMenu3.Name = "InfoMenu3¦" + _Element;
                userInfoMenu3.Text = "Whowas";
                userInfoMenu3.Tag = "whowas";
                userInfoMenu3.Click += new EventHandler(UserMenu_Click);

                MenuItem userMenu2 = new MenuItem();
                userMenu2.Name = "MenuStrip2¦" + _Element;
                userMenu2.Text = "Info";
                userMenu2.MenuItems.AddRange(new MenuItem[] { userInfoMenu1, userInfoMenu2, userInfoMenu3 });

                MenuItem userOperatorMenu1 = new MenuItem();
                userOperatorMenu1.Name = "OperatorMenu1¦" + _Element;
                userOperatorMenu1.Text = "Kill";
                userOperatorMenu1.Tag = "kill";
                userOperatorMenu1.Click += new EventHandler(UserMenu_Click);

                MenuItem userOperatorMenu2 = new MenuItem();
                userOperatorMenu2.Name = "MenuSep1¦" + _Element;
                // Menu items whose text is '-' are drawn as separators and carry no handler.
                userOperatorMenu2.Text = "-";

                MenuItem userOperatorMenu3 = new MenuItem();
                userOperatorMenu3.Name = "OperatorMenu2¦" + _Element;
                userOperatorMenu3.Text = "Kick";
                userOperatorMenu3.Tag = "kick";
                userOperatorMenu3.Click += new EventHandler(UserMenu_Click);

                MenuItem userOperatorMenu4 = new MenuItem();
                userOperatorMenu4.Name = "OperatorMenu3¦" + _Element;
                userOperatorMenu4.Text = "Ban";
                userOperatorMenu4.Tag = "ban";
                userOperatorMenu4.Click += new EventHandler(UserMenu_Click);

                MenuItem userOperatorMenu5 = new MenuItem();
                userOperatorMenu5.Name = "OperatorMenu4¦" + _Element;
                userOperatorMenu5.Text = "Kick/Ban";
                userOperatorMenu5.Tag = "kickban";
                userOperatorMenu5.Click += new EventHandler(UserMenu_Click);

                MenuItem userOperatorMenu6 = new MenuItem();
                userOperatorMenu6.Name = "MenuSep2¦" + _Element;
                userOperatorMenu6.Text = "-";

                MenuItem userOperatorMenu7 = new MenuItem();
                userOperatorMenu7.Name = "OperatorMenu5¦" + _Element;
                userOperatorMenu7.Text = "Give Op";
                userOperatorMenu7.Tag = "op";
                userOperatorMenu7.Click += new EventHandler(UserMenu_Click);

                MenuItem userOperatorMenu8 = new MenuItem();
                userOperatorMenu8.Name = "OperatorMenu6¦" + _Element;
                userOperatorMenu8.Text = "Take Op";
                userOperatorMenu8.Tag = "deop";
                userOperatorMenu8.Click += new EventHandler(UserMenu_Click);

                MenuItem userOperatorMenu9 = new MenuItem();
                userOperatorMenu9.Name = "MenuSep3¦" + _Element;
                userOperatorMenu9.Text = "-";

                MenuItem userOperatorMenu10 = new MenuItem();
                userOperatorMenu10.Name = "OperatorMenu7¦" + _Element;
                userOperatorMenu10.Text = "Give Voice";
                userOperatorMenu10.Tag = "voice";
                userOperatorMenu10.Click += new EventHandler(UserMenu_Click);

                MenuItem userOperatorMenu11 = new MenuItem();
                userOperatorMenu11.Name = "OperatorMenu8¦" + _Element;
                userOperatorMenu11.Text = "Take Voice";
                userOperatorMenu11.Tag = "devoice";
                userOperatorMenu11.Click += new EventHandler(UserMenu_Click);

                MenuItem userMenu3 = new MenuItem();
                userMenu3.Name = "MenuStrip3¦" + _Element;
                userMenu3.Text = "Operate";
                // The Operate submenu lists the operator actions in order, with separators between
                // the groups. Each Tag is sent as the command word, e.g. 'kickban' or 'devoice'.
                userMenu3.MenuItems.AddRange(new MenuItem[] { userOperatorMenu1, userOperatorMenu2, userOperatorMenu3, userOperatorMenu4, userOperatorMenu5, userOperatorMenu6, userOperatorMenu7, userOperatorMenu8, userOperatorMenu9, userOperatorMenu10, userOperatorMenu11 });

                MenuItem userCTCPMenu1 = new MenuItem();
                userCTCPMenu1.Name = "CTCPMenu1¦" + _Element;
                userCTCPMenu1.Text = "Version";
                userCTCPMenu1.Tag = "version";
                userCTCPMenu1.Click += new EventHandler(UserMenu_Click);

                MenuItem userCTCPMenu2 = new MenuItem();
                userCTCPMenu2.Name = "CTCPMenu2¦" + _Element;
                userCTCPMenu2.Text = "Ping";
                userCTCPMenu2.Tag = "ping";
                userCTCPMenu2.Click += new EventHandler(UserMenu_Click);

                MenuItem userCTCPMenu3 = new MenuItem();
                userCTCPMenu3.Name = "CTCPMenu3¦" + _Element;
                userCTCPMenu3.Text = "Time";
                userCTCPMenu3.Tag = "time";
                userCTCPMenu3.Click += new EventHandler(UserMenu_Click);

                MenuItem userMenu4 = new MenuItem();
                userMenu4.Name = "MenuStrip4¦" + _Element;
                userMenu4.Text = "CTCP";
                userMenu4.MenuItems.AddRange(new MenuItem[] { userCTCPMenu1, userCTCPMenu2, userCTCPMenu3 });

                MenuItem userMenu5 = new MenuItem();
                userMenu5.Name = "MenuStrip4¦" + _Element;
                userMenu5.Text = "DCC";

                MenuItem userMenu6 = new MenuItem();
                userMenu6.Name = "MenuStrip6¦" + _Element;
                userMenu6.Text = "SLAP!";
                userMenu6.Tag = "slap";
                userMenu6.Click += new EventHandler(UserMenu_Click);

                ContextMenu userMenu = new ContextMenu();
                // Item order here is the order shown on right-click. The menu is attached to the
                // nick list only; the message box gets its own menu from RefreshChannelMenu.
                userMenu.MenuItems.AddRange(new MenuItem[] { userMenu1, userMenu2, userMenu3, userMenu4, userMenu5, userMenu6 });
                userMenu.Name = "UserMenu¦" + _Element;


                //List box
                listBox = new ListBox();
                // The nick list exists only for channel windows and fills Panel2 of the split
                // container. In every other window listBox stays null.
                listBox.Dock = DockStyle.Fill;
                listBox.FormattingEnabled = true;
                listBox.Location = new Point(0, 0);
                listBox.Font = new Font(mainForm.MsgFont, mainForm.MsgFontSize, FontStyle.Regular);
                listBox.MultiColumn = false;
                listBox.Name = "lb¦" + _Element;
                listBox.ScrollAlwaysVisible = false;
                listBox.AutoSize = true;
                // Sorted orders the entries by their displayed strings, and these include any mode
                // prefix such as '@' or '+'.
                listBox.Sorted = true;
                listBox.Size = new Size(100, 212);
                // Double-clicking a nick does the same as the menu's Open Tab: it opens or focuses
                // a query window for that nick.
                listBox.DoubleClick += UserMenu_OpenUserTab;
                listBox.ContextMenu = userMenu;
                listBox.TabStop = false;
                listBox.BackColor = ((Color)mainForm.Colors[27]);
                listBox.ForeColor = ((Color)mainForm.Colors[28]);
                listBox.BorderStyle = BorderStyle.None;
            }

            // Topic
            topicBox = new TextBox();
            topicBox.TabStop = false;
            topicBox.AutoSize = false;
            topicBox.Dock = DockStyle.Top;
            topicBox.Location = new Point(0, 0);
            topicBox.Font = new Font(mainForm.MsgFont, mainForm.MsgFontSize, FontStyle.Regular);
            topicBox.Size = new Size(292, 19);
            topicBox.Name = "Topic¦" + _Element;
            topicBox.Multiline = false;
            if (_Element.StartsWith("!")) { topicBox.ReadOnly = true; }
            topicBox.BackColor = ((Color)mainForm.Colors[29]);
            topicBox.ForeColor = ((Color)mainForm.Colors[30]);

            topicBox.Visible = mainForm.ShowTopic;

            // Text input
            inputBox = new TextBox();
            inputBox.TabStop = true;
            inputBox.AutoSize = false;
            inputBox.Dock = DockStyle.Bottom;
            inputBox.Location = new Point(0, 0);
            inputBox.Size = new Size(292, 19);
            inputBox.Name = "Input¦" + _Element;
            inputBox.Font = new Font(mainForm.MsgFont, mainForm.MsgFontSize, FontStyle.Regular);
            inputBox.BackColor = ((Color)mainForm.Colors[29]);
            inputBox.ForeColor = ((Color)mainForm.Colors[30]);
            // AcceptsTab lets the Tab key reach the key handlers instead of moving focus.
            // TextBox_Pressed then swallows the tab character so it is never inserted.
            // AcceptsReturn false leaves Enter to the form's AcceptButton.
            inputBox.AcceptsTab = true;
            inputBox.Multiline = true;
            inputBox.AcceptsReturn = false;
            inputBox.KeyPress += TextBox_Pressed;
            // KeyDown goes to the main form's Input_Changed, which all windows share. KeyPress
            // stays local to remove tab characters.
            inputBox.KeyDown += mainForm.Input_Changed;
            // Each time an input box gains focus, TextBox_GotFocus resets the main form's
            // HistPointer and FirstMsg.
            inputBox.GotFocus += TextBox_GotFocus;
            // A wheel turn over the input line scrolls the message box, not the input (see
            // Input_MouseWheel).
            inputBox.MouseWheel += Input_MouseWheel;

            //messages window
            messageBox = new RichTextBox();
            messageBox.TabStop = false;
            messageBox.BorderStyle = BorderStyle.None;
            messageBox.Dock = DockStyle.Fill;
            messageBox.Location = new Point(3, 3);
            messageBox.Padding = new Padding(5);
            messageBox.Name = "rtb¦" + _Element;
            messageBox.Size = new Size(267, 155);
            messageBox.Text = "";
            messageBox.DetectUrls = true;
            messageBox.LinkClicked += OpenLink;
            messageBox.HideSelection = true;
            messageBox.ReadOnly = true;
            messageBox.BackColor = ((Color)mainForm.Colors[22]);
            messageBox.ForeColor = ((Color)mainForm.Colors[17]);
            // MouseClick and MouseUp share one handler that moves focus back to the input line.
            // MouseMove rebuilds the context menu for the word under the pointer. Click joins a
            // '#' word at the caret.
            messageBox.MouseClick += Messages_MouseClick;
            messageBox.MouseUp += Messages_MouseClick;
            messageBox.KeyUp += Messages_KeyUp;
            messageBox.MouseMove += Messages_MouseMove;
            messageBox.Click += Messages_Click;
            messageBox.MouseWheel += Messages_MouseWheel;

            //Splitters
            splitContainer = new SplitContainer();
            splitContainer.TabStop = false;
            splitContainer.Dock = DockStyle.Fill;
            splitContainer.Location = new Point(0, 0);
            splitContainer.Name = "sp¦" + _Element;
            splitContainer.Size = new Size(292, 266);
            splitContainer.SplitterDistance = 224;
            splitContainer.Text = "";
            splitContainer.BorderStyle = BorderStyle.Fixed3D;

            // The message box is the first control in Panel1. GetRichTextBox reads it back as
            // Panel1.Controls[0].
            splitContainer.Panel1.Controls.Add(messageBox);
            // Server and query windows collapse Panel2. They show no nick list, and GetListBox
            // finds nothing in Panel2 for them.
            if (isSingleWindow == true || _Element.StartsWith("!"))
            {
                splitContainer.Panel2Collapsed = true;
            }
            else
            {
                splitContainer.Panel2.Controls.Add(listBox);
                splitContainer.BackColor = ((Color)mainForm.Colors[27]);
                splitContainer.ForeColor = ((Color)mainForm.Colors[28]);
            }
            // The window becomes an MDI child of the main form before any controls are added to
            // it.
            window.MdiParent = mainForm;

            // The order of these Add calls fixes the indexes the getters rely on: Controls[0] is
            // the split container, Controls[1] the input box and, for channel and query windows,
            // Controls[2] the topic box. Reordering them breaks GetRichTextBox, GetListBox,
            // GetInputTextBox, GetTopicTextBox and ConvertTopic.
            window.Controls.Add(splitContainer);
            window.Controls.Add(inputBox);

            // addString becomes the dock label and always starts with a space.
            string addString = "";
            if (isSingleWindow == false)
            {
                window.Controls.Add(topicBox);
                // The dock label is cut to NickMaxLength characters. Example: with NickMaxLength
                // 9, 'abcdefghijk' (11 characters) becomes ' abcdefghi'. A 9-character name passes
                // the test too, but Substring(0, 9) keeps it whole.
                if (disName.Length > (mainForm.NickMaxLength - 1))
                {
                    addString = " " + disName.Substring(0, mainForm.NickMaxLength);
                }
                else
                {
                    addString = " " + disName;
                }
                //Add the new window after _Server
                int setPointer = -1;
                // Finds the last window that belongs to _Server, either the server window itself
                // or any 'x¦server' window. Example: with [srv, #a¦srv, other], adding '#b¦srv'
                // matches indexes 0 and 1, so the new window goes in at 2.
                for (int i = 0; i < Windows.Count; i++)
                {
                    FormWindow window2 = (FormWindow)Windows[i];
                    if (window2 != null)
                    {
                        string[] winElements = window2.Name.Split('¦');
                        if (window2.Name.ToLower() == _Server.ToLower() || (winElements.Length == 2 && winElements[1].ToLower() == _Server.ToLower()))
                        {
                            setPointer = i;
                        }
                    }
                }
                // If the server has no window yet, the new window is appended at the end of the
                // list.
                if (setPointer != -1)
                {
                    Windows.Insert(setPointer + 1, window);
                }
                else
                {
                    Windows.Add(window);
                }
            }
            else
            {
                Windows.Add(window);
                addString = " Server";
            }
            // The dock bar entry is keyed by the window key and grouped under _Server. Every later
            // dock call (ChangeText, Rename, ChangeFocus, Remove) uses the same key.
            mainForm.dockBar.Add(window.Name, _Server, addString);

            // Focus
            if (_Focus)
            {
                // Only a focused add shows the window; otherwise it is not shown here.
                // ActiveWindow is seeded when this is the only window, and SetSelectedWindow then
                // restores, shows and activates it.
                window.Show();
                if (Windows.Count == 1) { ActiveWindow = window.Name; }
                SetSelectedWindow(window.Name);
            }

            // Attaches the default (type 0) message-box menu for this kind of window. MouseMove
            // later swaps it as the pointer moves over words.
            RefreshChannelMenu(window.Name, 0, "");
        }
        /// <summary>
        /// Only disposes the window. Its Disposed event then runs CloseWindow, which removes the
        /// window from Windows, History, Channels and the dock bar. An unknown name does nothing.
        /// </summary>
        public void RemoveWindow(string _Name)
        {
            int pointer = GetArrayObjectFromString(_Name.ToLower());

            if (pointer > -1 && pointer < Windows.Count)
            {
                FormWindow window = (FormWindow)Windows[pointer];
                if (window != null)
                {
                    window.Dispose();
                }
            }
        }
        /// <summary>
        /// Unregisters a window key from the main form's History table, its Channels table (for '#'
        /// keys), the Windows list and the dock bar. History and Channels are checked with the name
        /// as given; the list lookup ignores case, and the dock bar receives the lowercased name.
        /// </summary>
        private void RemoveDock(string _Name)
        {
            if (mainForm.History.ContainsKey(_Name) == true)
            {
                mainForm.History.Remove(_Name);
            }
            if (_Name.StartsWith("#") == true && mainForm.Channels.ContainsKey(_Name) == true)
            {
                mainForm.Channels.Remove(_Name);
            }
            int pointer = GetArrayObjectFromString(_Name.ToLower());
            // Both upper-bound tests are the same; together with the lower bound they limit
            // RemoveAt to a valid index.
            if (pointer > -1 && pointer < Windows.Count && pointer < Windows.Count)
            {
                Windows.RemoveAt(pointer);
            }
            mainForm.dockBar.Remove(_Name.ToLower());
        }
        /// <summary>
        /// Flips the window's isActive flag. Going inactive also resets its channel, if it has one:
        /// the users are cleared, SyncChannel is set and the topic is emptied. Going active only
        /// sets the flag.
        /// </summary>
        public void ToggleActive(string _Name)
        {
            int pointer = GetArrayObjectFromString(_Name.ToLower());
            if (pointer > -1 && pointer < Windows.Count)
            {
                FormWindow window = (FormWindow)Windows[pointer];
                if (window != null)
                {
                    if (window.isActive == true)
                    {
                        window.isActive = false;
                        ChannelControl channel = mainForm.Channel(window.Name);
                        if (channel != null)
                        {
                            channel.ClearUsers();
                            channel.SyncChannel = true;
                            channel.Topic = "";
                        }
                    }
                    else
                    {
                        window.isActive = true;
                    }
                }
            }
        }
        /// <summary>
        /// Flips the window's Reconnect flag; an unknown name is ignored.
        /// </summary>
        public void ToggleReconnect(string _Name)
        {
            int pointer = GetArrayObjectFromString(_Name.ToLower());
            if (pointer > -1 && pointer < Windows.Count)
            {
                FormWindow window = (FormWindow)Windows[pointer];
                if (window != null)
                {
                    if (window.Reconnect == true)
                    {
                        window.Reconnect = false;
                    }
                    else
                    {
                        window.Reconnect = true;
                    }
                }
            }
        }
        /// <summary>
        /// Flips the window's isConnected flag; an unknown name is ignored.
        /// </summary>
        public void ToggleConnected(string _Name)
        {
            int pointer = GetArrayObjectFromString(_Name.ToLower());
            if (pointer > -1 && pointer < Windows.Count)
            {
                FormWindow window = (FormWindow)Windows[pointer];
                if (window != null)
                {
                    if (window.isConnected == true)
                    {
                        window.isConnected = false;
                    }
                    else
                    {
                        window.isConnected = true;
                    }
                }
            }
        }
        /// <summary>
        /// Returns true when no window matches, so an unknown name reads as 'reconnect on'.
        /// CheckConnected defaults the other way, to false.
        /// </summary>
        public bool CheckReconnect(string _Name)
        {
            bool returnBool = true;
            int pointer = GetArrayObjectFromString(_Name.ToLower());
            if (pointer > -1 && pointer < Windows.Count)
            {
                FormWindow window = (FormWindow)Windows[pointer];
                if (window != null)
                {
                    returnBool = window.Reconnect;
                }
            }
            return returnBool;
        }
        public bool CheckConnected(string _Name)
        {
            bool returnBool = false;
            int pointer = GetArrayObjectFromString(_Name.ToLower());
            if (pointer > -1 && pointer < Windows.Count)
            {
                FormWindow window = (FormWindow)Windows[pointer];
                if (window != null)
                {
                    returnBool = window.isConnected;
                }
            }
            return returnBool;
        }
        public int GetWindowCount()
        {
            return Windows.Count;
        }
        /// <summary>
        /// Returns the title text, not the key, at a list index, or null when the index is out of
        /// range or the entry is null.
        /// </summary>
        public string GetWindowText(int _Num)
        {
            string returnString = null;
            if (_Num > -1 && _Num < Windows.Count)
            {
                FormWindow window = (FormWindow)Windows[_Num];
                if (window != null)
                {
                    returnString = window.Text;
                }
            }
            return returnString;
        }
        /// <summary>
        /// Returns the title text of the named window, or null if there is none.
        /// </summary>
        public string GetWindowText(string _Name)
        {
            string returnString = null;
            int pointer = GetArrayObjectFromString(_Name);
            if (pointer > -1)
            {
                FormWindow window = (FormWindow)Windows[pointer];
                if (window != null)
                {
                    returnString = window.Text;
                }
            }
            return returnString;
        }
        /// <summary>
        /// Sets the window title. When _Button is true, the dock bar label for the same key is
        /// updated too. The title is what ConvertTopic splits on ' - '.
        /// </summary>
        public void SetWindowText(string _Name, string _Text, bool _Button)
        {
            int pointer = GetArrayObjectFromString(_Name);
            if (pointer > -1)
            {
                FormWindow window = (FormWindow)Windows[pointer];
                if (window != null)
                {
                    if (_Button)
                    {
                        mainForm.dockBar.ChangeText(_Name, _Text);
                    }
                    window.Text = _Text;
                }
            }
        }
        /// <summary>
        /// Renames a window key and moves the state tied to it. The dock bar entry is renamed
        /// first. The History entry under the old key is dropped and replaced by an empty list
        /// under the new key.
        /// </summary>
        public void SetWindowName(string _Name, string _NewName)
        {
            int pointer = GetArrayObjectFromString(_Name);
            if (pointer > -1)
            {
                FormWindow window = (FormWindow)Windows[pointer];
                if (window != null)
                {
                    mainForm.dockBar.Rename(_Name, _NewName);
                    if (mainForm.History.ContainsKey(_Name))
                    {
                        mainForm.History.Remove(_Name);
                    }
                    mainForm.History.Add(_NewName, new ArrayList());
                    // A name with neither '!' nor '#' belongs to a server window. Its UserInfo
                    // entry, a four-slot string array that is created empty if missing, moves to
                    // the new key.
                    if (_Name.StartsWith("!") == false && _Name.StartsWith("#") == false)
                    {
                        string[] info = new string[4];
                        if (mainForm.UserInfo.ContainsKey(_Name))
                        {
                            info = (string[])mainForm.UserInfo[_Name];
                            mainForm.UserInfo.Remove(_Name);
                        }
                        mainForm.UserInfo.Add(_NewName, info);
                    }
                    else if (_Name.StartsWith("#"))
                    {
                        // A channel window gets a new ChannelControl under the new key, built from
                        // the 'chan¦server' parts. Users and topic held by the old control are not
                        // carried over. A new name without '¦' leaves Channels unchanged. Query
                        // windows only get the dock and History changes.
                        string[] chan = _NewName.Split('¦');

                        if (chan.Length > 1)
                        {
                            if (mainForm.Channels.ContainsKey(_Name))
                            {
                                mainForm.Channels.Remove(_Name);
                            }
                            ChannelControl channel = new ChannelControl(mainForm, chan[0], chan[1], chan[0]);
                            channel.TopicChanged += new EventHandler(TopicChanged);
                            mainForm.Channels.Add(_NewName, channel);
                        }
                    }
                    // NewName is cleared and Name set last, so lookups by the old key keep working
                    // until the rename is complete.
                    window.NewName = "";
                    window.Name = _NewName;
                }
            }
        }
        /// <summary>
        /// Stores a pending name on the window without changing its key; SetWindowName clears it
        /// again.
        /// </summary>
        public void SetWindowNewName(string _Name, string _newName)
        {
            int pointer = GetArrayObjectFromString(_Name);
            if (pointer > -1)
            {
                FormWindow window = (FormWindow)Windows[pointer];
                if (window != null)
                {
                    window.NewName = _newName;
                }
            }
        }
        /// <summary>
        /// Updates the host and port held by the named window; the window key is not changed.
        /// </summary>
        public void SetServerInfo(string _Name, string _ServerHost, int _ServerPort)
        {
            int pointer = GetArrayObjectFromString(_Name);
            if (pointer > -1)
            {
                FormWindow window = (FormWindow)Windows[pointer];
                if (window != null)
                {
                    window.Server = _ServerHost;
                    window.Port = _ServerPort;
                }
            }
        }
        /// <summary>
        /// Reads a dock button's colour by tool strip index, which is not the same as the Windows
        /// index. Returns Color.Empty when the index is out of range.
        /// </summary>
        public Color GetWindowForeColor(int _Num)
        {
            Color returnColor = new Color();
            if (_Num > -1 && _Num < mainForm.toolStrip1.Items.Count)
            {
                returnColor = mainForm.toolStrip1.Items[_Num].ForeColor;
            }
            return returnColor;
        }
        /// <summary>
        /// Reads a dock button's colour by tool strip item key and returns Color.Empty when there
        /// is no such item. ChangeFocus and ChangeWindow compare the result with Colors[23].
        /// </summary>
        public Color GetWindowForeColor(string _Name)
        {
            Color returnColor = new Color();

            if (mainForm.toolStrip1.Items.ContainsKey(_Name))
            {
                returnColor = mainForm.toolStrip1.Items[_Name].ForeColor;
            }
            return returnColor;
        }
        /// <summary>
        /// Sets a dock button's colour by tool strip index; an index out of range is ignored. The
        /// string overload below does the same by item key.
        /// </summary>
        public void SetWindowForeColor(Color _Color, int _Num)
        {
            if (_Num > -1 && _Num < mainForm.toolStrip1.Items.Count)
            {
                mainForm.toolStrip1.Items[_Num].ForeColor = _Color;
            }
        }
        public void SetWindowForeColor(Color _Color, string _Name)
        {
            if (mainForm.toolStrip1.Items.ContainsKey(_Name))
            {
                mainForm.toolStrip1.Items[_Name].ForeColor = _Color;
            }
        }
        /// <summary>
        /// Returns ActiveWindow. If it is still null and windows exist, it first stores the first
        /// window's key, so later calls return that key until a window is activated.
        /// </summary>
        public string GetSelectedWindow()
        {
            if (ActiveWindow == null && Windows.Count > 0)
            {
                FormWindow firstWindow = (FormWindow)Windows[0];
                if (firstWindow != null)
                {
                    ActiveWindow = firstWindow.Name;
                }
            }
            return ActiveWindow;
        }
        /// <summary>
        /// Brings the named window forward: a minimized window is restored, a hidden one shown, and
        /// then it is activated. ActiveWindow is set to its key even though activation also runs
        /// ChangeFocus.
        /// </summary>
        public void SetSelectedWindow(string _Name)
        {
            int pointer = GetArrayObjectFromString(_Name);
            if (pointer > -1)
            {
                FormWindow window = (FormWindow)Windows[pointer];
                if (window != null)
                {
                    if (window.WindowState == FormWindowState.Minimized)
                    {
                        window.WindowState = FormWindowState.Normal;
                    }
                    if (!window.Visible)
                    {
                        window.Visible = true;
                    }
                    window.Activate();
                    ActiveWindow = window.Name;
                }
            }
        }
        /// <summary>
        /// Same as the name overload, but by list index; visibility is restored before the window
        /// state here.
        /// </summary>
        public void SetSelectedWindow(int _Num)
        {
            if (_Num > -1 && _Num < Windows.Count)
            {
                FormWindow window = (FormWindow)Windows[_Num];
                if (window != null)
                {
                    if (!window.Visible)
                    {
                        window.Visible = true;
                    }
                    if (window.WindowState == FormWindowState.Minimized)
                    {
                        window.WindowState = FormWindowState.Normal;
                    }
                    window.Activate();
                    ActiveWindow = window.Name;
                }
            }
        }
        /// <summary>
        /// Returns Controls[1], the input box that AddWindow adds second. The cast assumes that
        /// order; null when there is no such window.
        /// </summary>
        public TextBox GetInputTextBox(string _Name)
        {
            int pointer = GetArrayObjectFromString(_Name);
            if (pointer > -1)
            {
                FormWindow window = (FormWindow)Windows[pointer];
                if (window != null && window.Controls.Count > 1)
                {
                    return (TextBox)window.Controls[1];
                }
                return null;
            }
            return null;
        }
        /// <summary>
        /// Returns Controls[2], the topic box. Server windows have only two controls, so they get
        /// null.
        /// </summary>
        public TextBox GetTopicTextBox(string _Name)
        {
            int pointer = GetArrayObjectFromString(_Name);
            if (pointer > -1)
            {
                FormWindow window = (FormWindow)Windows[pointer];
                if (window != null && window.Controls.Count > 2)
                {
                    return (TextBox)window.Controls[2];
                }
                return null;
            }
            return null;
        }
        /// <summary>
        /// Goes through Controls[0], the split container, to the first control in Panel1, which is
        /// the message box.
        /// </summary>
        public RichTextBox GetRichTextBox(string _Name)
        {
            int pointer = GetArrayObjectFromString(_Name);
            if (pointer > -1)
            {
                FormWindow window = (FormWindow)Windows[pointer];
                if (window != null && window.Controls.Count > 0)
                {
                    SplitContainer splitContainer = (SplitContainer)window.Controls[0];
                    if (splitContainer.Panel1.Controls.Count > 0)
                    {
                        return (RichTextBox)splitContainer.Panel1.Controls[0];
                    }
                    return null;
                }
                return null;
            }
            return null;
        }
        /// <summary>
        /// Panel2 holds a nick list only for channel windows, so server and query windows get null.
        /// </summary>
        public ListBox GetListBox(string _Name)
        {
            int pointer = GetArrayObjectFromString(_Name);
            if (pointer > -1)
            {
                FormWindow window = (FormWindow)Windows[pointer];
                if (window != null && window.Controls.Count > 0)
                {
                    SplitContainer splitContainer = (SplitContainer)window.Controls[0];
                    if (splitContainer.Panel2.Controls.Count > 0)
                    {
                        return (ListBox)splitContainer.Panel2.Controls[0];
                    }
                    return null;
                }
                return null;
            }
            return null;
        }
        /// <summary>
        /// Returns Controls[0], the split container, or null.
        /// </summary>
        public SplitContainer GetSplitContainer(string _Name)
        {
            int pointer = GetArrayObjectFromString(_Name);
            if (pointer > -1)
            {
                FormWindow window = (FormWindow)Windows[pointer];
                if (window != null && window.Controls.Count > 0)
                {
                    return (SplitContainer)window.Controls[0];
                }
                return null;
            }
            return null;
        }
        /// <summary>
        /// True when any window has this key, ignoring case.
        /// </summary>
        public bool CheckWindow(string _Name)
        {
            int pointer = GetArrayObjectFromString(_Name);
            if (pointer > -1)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Returns the key at a list index, or null when the index is outside the list.
        /// </summary>
        public string GetWindowFromInt(int _Num)
        {
            if (_Num > -1 && _Num < Windows.Count)
            {
                FormWindow window = (FormWindow)Windows[_Num];
                return window.Name;
            }
            return null;
        }
        /// <summary>
        /// Toggles a window between an MDI child of the main form and a free top-level window.
        /// </summary>
        public void AttachDetachWindow(string _Name)
        {
            int pointer = GetArrayObjectFromString(_Name);
            if (pointer > -1)
            {
                FormWindow window = (FormWindow)Windows[pointer];
                if (window != null)
                {
                    // Re-attaching hides the taskbar button before the window goes back inside the
                    // main form.
                    if (window.MdiParent == null)
                    {
                        window.ShowInTaskbar = false;
                        window.MdiParent = mainForm;
                    }
                    else
                    {
                        // Before detaching, a hidden or minimized window is shown and restored so
                        // the detached window appears on screen. Detached windows show in the
                        // taskbar.
                        if (!window.Visible)
                        {
                            window.Visible = true;
                        }
                        if (window.WindowState == FormWindowState.Minimized)
                        {
                            window.WindowState = FormWindowState.Normal;
                        }
                        window.ShowInTaskbar = true;
                        window.MdiParent = null;
                    }
                }
            }
        }
        /// <summary>
        /// Moves channel and query topics between the title and the topic box when the ShowTopic
        /// setting changes. Server windows fail the prefix test and are skipped.
        /// </summary>
        public void ConvertTopic(bool _ShowTopic)
        {
            if (_ShowTopic == true)
            {
                int check;
                for (int i = 0; i < Windows.Count; i++)
                {
                    FormWindow window = (FormWindow)Windows[i];
                    if (window != null)
                    {
                        if (window.Name.StartsWith("#") || window.Name.StartsWith("!"))
                        {
                            // The title is split at its first ' - '. Example: title '#chat -
                            // welcome all' gives check 5, so the topic box gets 'welcome all' and
                            // the title becomes '#chat'. A title without ' - ' only has its topic
                            // box shown.
                            check = window.Text.IndexOf(" - ");
                            // The Count test guards the Controls[2] cast; only channel and query
                            // windows have a third control.
                            if (window.Controls.Count > 2)
                            {
                                TextBox topicBox = (TextBox)window.Controls[2];
                                if (topicBox != null)
                                {
                                    if (check > -1)
                                    {
                                        topicBox.Text = window.Text.Substring(check + 3);
                                    }
                                    topicBox.Visible = true;
                                }
                                topicBox = null;
                            }
                            if (check > -1)
                            {
                                window.Text = window.Text.Substring(0, check);
                            }
                        }
                    }
                    check = -1;
                    window = null;
                }
            }
            else
            {
                // Reverse direction: each topic box is hidden, its text appended to the title
                // after ' - ', and the box cleared. An empty topic leaves a title that ends in ' -
                // '.
                for (int i = 0; i < Windows.Count; i++)
                {
                    FormWindow window = (FormWindow)Windows[i];
                    if (window != null)
                    {
                        if (window.Name.StartsWith("#") || window.Name.StartsWith("!"))
                        {
                            if (window.Controls.Count > 2)
                            {
                                TextBox topicBox = (TextBox)window.Controls[2];
                                if (topicBox != null)
                                {
                                    topicBox.Visible = false;
                                    window.Text = window.Text + " - " + topicBox.Text;
                                    topicBox.Text = "";
                                }
                                topicBox = null;
                            }
                        }
                    }
                    window = null;
                }
            }
        }
        public void FlashWindow(string _Name)
        {
            int pointer = GetArrayObjectFromString(_Name);
            if (pointer > -1)
            {
                FormWindow window = (FormWindow)Windows[pointer];
            }
        }
        /// <summary>
        /// Rebuilds the right-click menu of a window's message box. _Type 0 is the default menu for
        /// the window kind, 1 is a channel word under the mouse, and 2 is a nick under the mouse.
        /// _Word carries that word.
        /// </summary>
        public void RefreshChannelMenu(string _Name, int _Type, string _Word)
        {
            RichTextBox messageBox;
            ContextMenu messageMenu;
            //Add or remove context (right click) menus

            if (CheckWindow(_Name) == true)
            {
                // Only windows with a message box get a menu. The menu is built new on every call
                // and replaces the previous ContextMenu at the end.
                messageBox = GetRichTextBox(_Name);
                if (messageBox != null)
                {
                    {
                        // Param splits the key into 'target' and 'server'; Param[1] is the server
                        // that the menu's commands go to. A server window key has no '¦', and the
                        // server branch, the only one reached for such keys, uses _Name instead of
                        // Param.
                        string[] Param = _Name.Split('¦');
                        // This empty menu stays attached when a channel has no ChannelControl on
                        // type 0, and type 2 fills it in place.
                        messageMenu = new ContextMenu();
                        if (_Name.StartsWith("#") == true) //Channel Menus
                        {
                            if (_Type == 0)
                            {
                                {
                                    // The default channel menu needs the ChannelControl for its
                                    // mode check marks. The lambdas capture that instance, so the
                                    // Info items send to its Name and Server.
                                    ChannelControl channel = mainForm.Channel(_Name);
                                    if (channel != null)
                                    {
                                        MenuItem messageMenuInfo1 = new MenuItem();
                                        messageMenuInfo1.Name = "MessageMenuInfo1";
                                        messageMenuInfo1.Text = "Modes";
                                        messageMenuInfo1.Click += (sender, e) =>
                                        {
                                            mainForm.serverControl.SendRaw("MODE " + channel.Name, channel.Server);
                                        };
                                        MenuItem messageMenuInfo2 = new MenuItem();
                                        messageMenuInfo2.Name = "MessageMenuInfo2";
                                        messageMenuInfo2.Text = "-";
                                        MenuItem messageMenuInfo3 = new MenuItem();
                                        messageMenuInfo3.Name = "MessageMenuInfo3";
                                        messageMenuInfo3.Text = "Topic";
                                        messageMenuInfo3.Click += (sender, e) =>
                                        {
                                            mainForm.serverControl.SendRaw("TOPIC " + channel.Name, channel.Server);
                                        };
                                        MenuItem messageMenuInfo4 = new MenuItem();
                                        messageMenuInfo4.Name = "MessageMenuInfo4";
                                        messageMenuInfo4.Text = "-";
                                        MenuItem messageMenuInfo5 = new MenuItem();
                                        messageMenuInfo5.Name = "MessageMenuInfo5";
                                        messageMenuInfo5.Text = "Who";
                                        messageMenuInfo5.Click += (sender, e) =>
                                        {
                                            mainForm.serverControl.SendRaw("WHO " + channel.Name, channel.Server);
                                        };
                                        MenuItem messageMenuInfo6 = new MenuItem();
                                        messageMenuInfo6.Name = "MessageMenuInfo6";
                                        messageMenuInfo6.Text = "Names";
                                        messageMenuInfo6.Click += (sender, e) =>
                                        {
                                            mainForm.serverControl.SendRaw("NAMES " + channel.Name, channel.Server);
                                        };

                                        MenuItem messageMenuItem1 = new MenuItem();
                                        messageMenuItem1.Name = "MessageMenuItem1";
                                        messageMenuItem1.Text = "Info";
                                        messageMenuItem1.MenuItems.AddRange(new MenuItem[] { messageMenuInfo1, messageMenuInfo2, messageMenuInfo3, messageMenuInfo4, messageMenuInfo5, messageMenuInfo6 });
                                        MenuItem messageMenuItem2 = new MenuItem();
                                        messageMenuItem2.Name = "MessageMenuItem2";
                                        messageMenuItem2.Text = "-";

                                        // Each mode item's Name is 'channel¦server' and its Tag is
                                        // the mode letter. Checked shows the current mode, and
                                        // ChannelMenu_Click sends the opposite. Rebuilding the
                                        // menu is what refreshes the check marks.
                                        MenuItem messageMenuMod1 = new MenuItem();
                                        messageMenuMod1.Name = channel.Name + "¦" + channel.Server;
                                        messageMenuMod1.Text = "Moderated";
                                        messageMenuMod1.Checked = channel.IsModerated;
                                        messageMenuMod1.Tag = "m";
                                        messageMenuMod1.Click += new EventHandler(ChannelMenu_Click);
                                        MenuItem messageMenuMod2 = new MenuItem();
                                        messageMenuMod2.Name = "MessageMenuMod2¦" + channel.Name;
                                        messageMenuMod2.Text = "-";
                                        MenuItem messageMenuMod3 = new MenuItem();
                                        messageMenuMod3.Name = channel.Name + "¦" + channel.Server;
                                        messageMenuMod3.Text = "Invite Only";
                                        messageMenuMod3.Checked = channel.IsInviteOnly;
                                        messageMenuMod3.Tag = "i";
                                        messageMenuMod3.Click += new EventHandler(ChannelMenu_Click);
                                        MenuItem messageMenuMod4 = new MenuItem();
                                        messageMenuMod4.Name = "MessageMenuMod4";
                                        messageMenuMod4.Text = "-";
                                        MenuItem messageMenuMod5 = new MenuItem();
                                        messageMenuMod5.Name = channel.Name + "¦" + channel.Server;
                                        messageMenuMod5.Text = "Private";
                                        messageMenuMod5.Checked = channel.IsPrivate;
                                        messageMenuMod5.Tag = "p";
                                        messageMenuMod5.Click += new EventHandler(ChannelMenu_Click);
                                        MenuItem messageMenuMod6 = new MenuItem();
                                        messageMenuMod6.Name = "MessageMenuMod6";
                                        messageMenuMod6.Text = "-";
                                        MenuItem messageMenuMod7 = new MenuItem();
                                        messageMenuMod7.Name = channel.Name + "¦" + channel.Server;
                                        messageMenuMod7.Text = "Secret";
                                        messageMenuMod7.Checked = channel.IsSecret;
                                        messageMenuMod7.Tag = "s";
                                        messageMenuMod7.Click += new EventHandler(ChannelMenu_Click);
                                        MenuItem messageMenuMod8 = new MenuItem();
                                        messageMenuMod8.Name = "MessageMenuMod8";
                                        messageMenuMod8.Text = "-";
                                        MenuItem messageMenuMod9 = new MenuItem();
                                        messageMenuMod9.Name = channel.Name + "¦" + channel.Server;
                                        messageMenuMod9.Text = "Only ops set Topic";
                                        messageMenuMod9.Checked = channel.OnlyOpsSetTopic;
                                        messageMenuMod9.Tag = "t";
                                        messageMenuMod9.Click += new EventHandler(ChannelMenu_Click);

                                        MenuItem messageMenuItem4 = new MenuItem();
                                        messageMenuItem4.Name = "Moderate";
                                        messageMenuItem4.Text = "Moderate";
                                        messageMenuItem4.MenuItems.AddRange(new MenuItem[] { messageMenuMod1, messageMenuMod2, messageMenuMod3, messageMenuMod4, messageMenuMod5, messageMenuMod6, messageMenuMod7, messageMenuMod8, messageMenuMod9 });
                                        MenuItem messageMenuItem5 = new MenuItem();
                                        messageMenuItem5.Name = "MessageMenuItem4";
                                        messageMenuItem5.Text = "-";
                                        MenuItem messageMenuClear = new MenuItem();
                                        messageMenuClear.Name = channel.Name + "¦" + channel.Server;
                                        messageMenuClear.Text = "Clear";
                                        // Clear is passed to the main form's ParseOutput as a
                                        // '/clear' command for this window's key.
                                        messageMenuClear.Click += (sender, e) =>
                                        {
                                            mainForm.ParseOutput("/clear", channel.Name + "¦" + channel.Server);
                                        };
                                        MenuItem messageMenuItem6 = new MenuItem();
                                        messageMenuItem6.Name = "MessageMenuItem6";
                                        messageMenuItem6.Text = "-";
                                        MenuItem messageMenuClose = new MenuItem();
                                        messageMenuClose.Name = channel.Name + "¦" + channel.Server;
                                        messageMenuClose.Text = "Close";
                                        // Close disposes the window through
                                        // MessagesMenu_CloseWindow, which finds it by the item's
                                        // Name. Alt+F4 is shown as its shortcut.
                                        messageMenuClose.Click += MessagesMenu_CloseWindow;
                                        messageMenuClose.Shortcut = Shortcut.AltF4;
                                        messageMenu = new ContextMenu();
                                        messageMenu.MenuItems.AddRange(new MenuItem[] { messageMenuItem1, messageMenuItem2, messageMenuItem4, messageMenuItem5, messageMenuClear, messageMenuItem6, messageMenuClose });
                                    }
                                }
                            }
                            else if (_Type == 1)
                            {
                                // Type 1: _Word is a channel name seen in the text. Each item
                                // sends a raw JOIN, NAMES, TOPIC or MODE for that channel to this
                                // window's server. _Word and Param are captured by the lambdas.
                                MenuItem messageMenu1 = new MenuItem();
                                messageMenu1.Name = "MessageLink1";
                                messageMenu1.Text = "Join " + _Word;
                                messageMenu1.Click += (sender, e) =>
                                {
                                    mainForm.serverControl.SendRaw("JOIN " + _Word, Param[1]);
                                };
                                MenuItem messageMenu2 = new MenuItem();
                                messageMenu2.Name = "MessageLink2";
                                messageMenu2.Text = "Show Users";
                                messageMenu2.Click += (sender, e) =>
                                {
                                    mainForm.serverControl.SendRaw("NAMES " + _Word, Param[1]);
                                };
                                MenuItem messageMenu3 = new MenuItem();
                                messageMenu3.Name = "MessageLink3";
                                messageMenu3.Text = "Show Topic";
                                messageMenu3.Click += (sender, e) =>
                                {
                                    mainForm.serverControl.SendRaw("TOPIC " + _Word, Param[1]);
                                };
                                MenuItem messageMenu4 = new MenuItem();
                                messageMenu4.Name = "MessageLink4";
                                messageMenu4.Text = "Show Mode";
                                messageMenu4.Click += (sender, e) =>
                                {
                                    mainForm.serverControl.SendRaw("MODE " + _Word, Param[1]);
                                };

                                messageMenu = new ContextMenu();
                                messageMenu.MenuItems.AddRange(new MenuItem[] { messageMenu1, messageMenu2, messageMenu3, messageMenu4 });
                            }
                            else if (_Type == 2)
                            {
                                // Type 2: _Word is a nick from this channel's user list. Every
                                // item carries the nick in its Name, and Messages_UserMenuClick
                                // sends '/' + Tag + ' ' + Name through ParseOutput. Example: Tag
                                // 'kick' on 'Bob' gives '/kick Bob'.
                                MenuItem messageMenu1 = new MenuItem();
                                messageMenu1.Name = _Word;
                                messageMenu1.Text = "Open Tab";
                                messageMenu1.Click += new EventHandler(Messages_OpenUserTab);

                                MenuItem messageInfoMenu1 = new MenuItem();
                                messageInfoMenu1.Name = _Word;
                                messageInfoMenu1.Text = "Whois";
                                messageInfoMenu1.Tag = "whois";
                                messageInfoMenu1.Click += new EventHandler(Messages_UserMenuClick);

                                MenuItem messageInfoMenu2 = new MenuItem();
                                messageInfoMenu2.Name = _Word;
                                messageInfoMenu2.Text = "Who";
                                messageInfoMenu2.Tag = "who";
                                messageInfoMenu2.Click += new EventHandler(Messages_UserMenuClick);

                                MenuItem messageInfoMenu3 = new MenuItem();
                                messageInfoMenu3.Name = _Word;
                                messageInfoMenu3.Text = "Whowas";
                                messageInfoMenu3.Tag = "whowas";
                                messageInfoMenu3.Click += new EventHandler(Messages_UserMenuClick);

                                MenuItem messageMenu2 = new MenuItem();
                                messageMenu2.Name = _Word;
                                messageMenu2.Text = "Info";
                                messageMenu2.MenuItems.AddRange(new MenuItem[] { messageInfoMenu1, messageInfoMenu2, messageInfoMenu3 });

                                MenuItem messageOperatorMenu1 = new MenuItem();
                                messageOperatorMenu1.Name = _Word;
                                messageOperatorMenu1.Text = "Kill";
                                messageOperatorMenu1.Tag = "kill";
                                messageOperatorMenu1.Click += new EventHandler(Messages_UserMenuClick);

                                MenuItem messageOperatorMenu2 = new MenuItem();
                                messageOperatorMenu2.Name = _Word;
                                messageOperatorMenu2.Text = "-";

                                MenuItem messageOperatorMenu3 = new MenuItem();
                                messageOperatorMenu3.Name = _Word;
                                messageOperatorMenu3.Text = "Kick";
                                messageOperatorMenu3.Tag = "kick";
                                messageOperatorMenu3.Click += new EventHandler(Messages_UserMenuClick);

                                MenuItem messageOperatorMenu4 = new MenuItem();
                                messageOperatorMenu4.Name = _Word;
                                messageOperatorMenu4.Text = "Ban";
                                messageOperatorMenu4.Tag = "ban";
                                messageOperatorMenu4.Click += new EventHandler(Messages_UserMenuClick);

                                MenuItem messageOperatorMenu5 = new MenuItem();
                                messageOperatorMenu5.Name = _Word;
                                messageOperatorMenu5.Text = "Kick/Ban";
                                messageOperatorMenu5.Tag = "kickban";
                                messageOperatorMenu5.Click += new EventHandler(Messages_UserMenuClick);

                                MenuItem messageOperatorMenu6 = new MenuItem();
                                messageOperatorMenu6.Name = _Word;
                                messageOperatorMenu6.Text = "-";

                                MenuItem messageOperatorMenu7 = new MenuItem();
                                messageOperatorMenu7.Name = _Word;
                                messageOperatorMenu7.Text = "Give Op";
                                messageOperatorMenu7.Tag = "op";
                                messageOperatorMenu7.Click += new EventHandler(Messages_UserMenuClick);

                                MenuItem messageOperatorMenu8 = new MenuItem();
                                messageOperatorMenu8.Name = _Word;
                                messageOperatorMenu8.Text = "Take Op";
                                messageOperatorMenu8.Tag = "deop";
                                messageOperatorMenu8.Click += new EventHandler(Messages_UserMenuClick);

                                MenuItem messageOperatorMenu9 = new MenuItem();
                                messageOperatorMenu9.Name = _Word;
                                messageOperatorMenu9.Text = "-";

                                MenuItem messageOperatorMenu10 = new MenuItem();
                                messageOperatorMenu10.Name = _Word;
                                messageOperatorMenu10.Text = "Give Voice";
                                messageOperatorMenu10.Tag = "voice";
                                messageOperatorMenu10.Click += new EventHandler(Messages_UserMenuClick);

                                MenuItem messageOperatorMenu11 = new MenuItem();
                                messageOperatorMenu11.Name = _Word;
                                messageOperatorMenu11.Text = "Take Voice";
                                messageOperatorMenu11.Tag = "devoice";
                                messageOperatorMenu11.Click += new EventHandler(Messages_UserMenuClick);

                                MenuItem messageMenu3 = new MenuItem();
                                messageMenu3.Name = _Word;
                                messageMenu3.Text = "Operate";
                                messageMenu3.MenuItems.AddRange(new MenuItem[] { messageOperatorMenu1, messageOperatorMenu2, messageOperatorMenu3, messageOperatorMenu4, messageOperatorMenu5, messageOperatorMenu6, messageOperatorMenu7, messageOperatorMenu8, messageOperatorMenu9, messageOperatorMenu10, messageOperatorMenu11 });

                                MenuItem messageCTCPMenu1 = new MenuItem();
                                messageCTCPMenu1.Name = _Word;
                                messageCTCPMenu1.Text = "Version";
                                messageCTCPMenu1.Tag = "version";
                                messageCTCPMenu1.Click += new EventHandler(Messages_UserMenuClick);

                                MenuItem messageCTCPMenu2 = new MenuItem();
                                messageCTCPMenu2.Name = _Word;
                                messageCTCPMenu2.Text = "Ping";
                                messageCTCPMenu2.Tag = "ping";
                                messageCTCPMenu2.Click += new EventHandler(Messages_UserMenuClick);

                                MenuItem messageCTCPMenu3 = new MenuItem();
                                messageCTCPMenu3.Name = _Word;
                                messageCTCPMenu3.Text = "Time";
                                messageCTCPMenu3.Tag = "time";
                                messageCTCPMenu3.Click += new EventHandler(Messages_UserMenuClick);

                                MenuItem messageMenu4 = new MenuItem();
                                messageMenu4.Name = _Word;
                                messageMenu4.Text = "CTCP";
                                messageMenu4.MenuItems.AddRange(new MenuItem[] { messageCTCPMenu1, messageCTCPMenu2, messageCTCPMenu3 });

                                MenuItem messageMenu5 = new MenuItem();
                                messageMenu5.Name = _Word;
                                messageMenu5.Text = "DCC";

                                MenuItem messageMenu6 = new MenuItem();
                                messageMenu6.Name = _Word;
                                messageMenu6.Text = "SLAP!";
                                messageMenu6.Tag = "slap";
                                messageMenu6.Click += new EventHandler(Messages_UserMenuClick);

                                // Fills the menu created at the top instead of a new one.
                                messageMenu.MenuItems.AddRange(new MenuItem[] { messageMenu1, messageMenu2, messageMenu3, messageMenu4, messageMenu5, messageMenu6 });
                            }
                        }
                        else if (_Name.StartsWith("!") == true)
                        {
                            // Query window menu: Param[0] is '!nick', so Substring(1) strips the
                            // '!' before WHOIS, WHO and WHOWAS. Example: key '!bob¦srv' sends
                            // 'WHOIS bob' to 'srv'.
                            MenuItem messageMenuInfo1 = new MenuItem();
                            messageMenuInfo1.Name = "MessageMenuInfo1";
                            messageMenuInfo1.Text = "Whois";
                            messageMenuInfo1.Click += (sender, e) =>
                            {
                                mainForm.serverControl.SendRaw("WHOIS " + Param[0].Substring(1), Param[1]);
                            };
                            MenuItem messageMenuInfo2 = new MenuItem();
                            messageMenuInfo2.Name = "MessageMenuInfo2";
                            messageMenuInfo2.Text = "Who";
                            messageMenuInfo2.Click += (sender, e) =>
                            {
                                mainForm.serverControl.SendRaw("WHO " + Param[0].Substring(1), Param[1]);
                            };
                            MenuItem messageMenuInfo3 = new MenuItem();
                            messageMenuInfo3.Name = "MessageMenuInfo3";
                            messageMenuInfo3.Text = "Whowas";
                            messageMenuInfo3.Click += (sender, e) =>
                            {
                                mainForm.serverControl.SendRaw("WHOWAS " + Param[0].Substring(1), Param[1]);
                            };

                            MenuItem messageMenuItem1 = new MenuItem();
                            messageMenuItem1.Name = "MessageMenuItem1";
                            messageMenuItem1.Text = "Info";
                            messageMenuItem1.MenuItems.AddRange(new MenuItem[] { messageMenuInfo1, messageMenuInfo2, messageMenuInfo3 });

                            MenuItem messageMenuItem2 = new MenuItem();
                            messageMenuItem2.Name = "MessageMenuItem2";
                            messageMenuItem2.Text = "-";

                            MenuItem messageMenuClear = new MenuItem();
                            // The Clear and Close items are named with the full rebuilt key so
                            // that their handlers can find the window.
                            messageMenuClear.Name = Param[0] + "¦" + Param[1];
                            messageMenuClear.Text = "Clear";
                            messageMenuClear.Click += (sender, e) =>
                            {
                                mainForm.ParseOutput("/clear", Param[0] + "¦" + Param[1]);
                            };
                            MenuItem messageMenuItem4 = new MenuItem();
                            messageMenuItem4.Name = "MessageMenuItem4";
                            messageMenuItem4.Text = "-";
                            MenuItem messageMenuClose = new MenuItem();
                            messageMenuClose.Name = Param[0] + "¦" + Param[1];
                            messageMenuClose.Text = "Close";
                            messageMenuClose.Click += new EventHandler(MessagesMenu_CloseWindow);
                            messageMenuClose.Shortcut = Shortcut.AltF4;

                            messageMenu = new ContextMenu();
                            messageMenu.MenuItems.AddRange(new MenuItem[] { messageMenuItem1, messageMenuItem2, messageMenuClear, messageMenuItem4, messageMenuClose });
                        }
                        else
                        {
                            // Server window menu: the key is the server name itself. It is stored
                            // in the items' Names so MenuServer_Time and MenuServer_Disconnect
                            // know which connection to use.
                            MenuItem messageMenuInfo5 = new MenuItem();
                            messageMenuInfo5.Name = _Name;
                            messageMenuInfo5.Text = "Time";
                            messageMenuInfo5.Click += new EventHandler(MenuServer_Time);
                            MenuItem messageMenuItem2 = new MenuItem();
                            messageMenuItem2.Name = "MessageMenuItem2";
                            messageMenuItem2.Text = "-";
                            MenuItem messageMenuInfo6 = new MenuItem();
                            messageMenuInfo6.Name = _Name;
                            messageMenuInfo6.Text = "Disconnect";
                            messageMenuInfo6.Click += new EventHandler(MenuServer_Disconnect);

                            MenuItem messageMenuItem4 = new MenuItem();
                            messageMenuItem4.Name = "MessageMenuItem4";
                            messageMenuItem4.Text = "-";
                            MenuItem messageMenuClear = new MenuItem();
                            messageMenuClear.Name = _Name;
                            messageMenuClear.Text = "Clear";
                            messageMenuClear.Click += (sender, e) =>
                            {
                                mainForm.ParseOutput("/clear", _Name);
                            };
                            MenuItem messageMenuItem6 = new MenuItem();
                            messageMenuItem6.Name = "MessageMenuItem6";
                            messageMenuItem6.Text = "-";
                            MenuItem messageMenuClose = new MenuItem();
                            messageMenuClose.Name = _Name;
                            messageMenuClose.Text = "Close";
                            messageMenuClose.Click += MessagesMenu_CloseWindow;
                            messageMenuClose.Shortcut = Shortcut.AltF4;

                            messageMenu = new ContextMenu();
                            messageMenu.MenuItems.AddRange(new MenuItem[] { messageMenuInfo5, messageMenuItem2, messageMenuInfo6, messageMenuItem4, messageMenuClear, messageMenuItem6, messageMenuClose });
                        }
                    }
                    // Replaces whatever menu the message box had, including one built for a
                    // previous word under the pointer.
                    messageBox.ContextMenu = messageMenu;
                }
            }
        }
        /// <summary>
        /// Reads isActive by list index; returns false for -1 or a null entry.
        /// </summary>
        public bool IsActive(int pointer)
        {
            bool returnBool = false;
            if (pointer > -1)
            {
                FormWindow window = (FormWindow)Windows[pointer];
                if (window != null)
                {
                    returnBool = window.isActive;
                }
            }
            return returnBool;
        }
        /// <summary>
        /// Reads isActive by key; returns false when no window matches.
        /// </summary>
        public bool IsActive(string _Name)
        {
            bool returnBool = false;
            int pointer = GetArrayObjectFromString(_Name);
            if (pointer > -1)
            {
                FormWindow window = (FormWindow)Windows[pointer];
                if (window != null)
                {
                    returnBool = window.isActive;
                }
            }
            return returnBool;
        }
        #region Events
        #region Text Window Events
        /// <summary>
        /// Draws every tab page's text in that page's ForeColor and font inside its tab rectangle.
        /// Each DrawItem call redraws all tabs, not only the one in the event.
        /// </summary>
        private void TabControl_DrawItem(object _Sender, DrawItemEventArgs _e)
        {
            for (int i = 0; i < tabControl.TabCount; i++)
            {
                _e.Graphics.DrawString(tabControl.TabPages[i].Text,
                    tabControl.TabPages[i].Font,
                    new SolidBrush(tabControl.TabPages[i].ForeColor),
                    tabControl.GetTabRect(i),
                    StringFormat.GenericDefault);
            }
        }
        /// <summary>
        /// Marks the tab character (code 9) as handled so it never reaches the text. Input_Changed
        /// on KeyDown still sees the Tab key.
        /// </summary>
        private void TextBox_Pressed(object Sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == (Char)9)
            {
                e.Handled = true;
            }

        }
        /// <summary>
        /// Raised by a ChannelControl. The window key is rebuilt from the control as 'Name¦Server'.
        /// </summary>
        private void TopicChanged(object Sender, EventArgs e)
        {
            ChannelControl channel = (ChannelControl)Sender;
            if (channel != null)
            {
                if (!mainForm.ShowTopic)
                {
                    // With ShowTopic off, the topic goes into the title as 'NiceName - Topic', the
                    // form that ConvertTopic later splits. The dock label is left unchanged.
                    SetWindowText(channel.Name + "¦" + channel.Server, channel.NiceName + " - " + channel.Topic, false);
                }
                else
                {
                    // With ShowTopic on, the topic box is set and its Modified flag cleared
                    // afterwards.
                    TextBox topicBox = GetTopicTextBox(channel.Name + "¦" + channel.Server);
                    if (topicBox != null)
                    {
                        topicBox.Text = channel.Topic;
                        topicBox.Modified = false;
                    }
                    topicBox = null;
                }
            }
        }
        /// <summary>
        /// Disposed handler for every FormWindow, so it runs for user closes, RemoveWindow, the
        /// close menus and Alt+click alike.
        /// </summary>
        private void CloseWindow(object Sender, EventArgs e)
        {
            FormWindow window = (FormWindow)Sender;
            if (window != null)
            {
                string _Name = window.Name;
                string[] winElements = _Name.Split('¦');
                string server = null;
                // A channel or query key has two parts, and the second is the server. A server
                // window's key is the server.
                if (winElements.Length == 2)
                {
                    server = winElements[1];
                }
                else
                {
                    server = _Name;
                }

                if (_Name != null)
                {
                    if (_Name.StartsWith("#")) //Channels
                    {
                        // A channel sends PART only while its isActive flag is set; an inactive
                        // channel is only unregistered.
                        if (IsActive(_Name) == true)
                        {
                            //Send a part command
                            mainForm.serverControl.SendRaw("PART " + winElements[0] + " :" + "Closing window", winElements[1]);
                        }
                        RemoveDock(_Name);
                        return;
                    }
                    else if (_Name.StartsWith("!")) //Query windows
                    {
                        // Query windows only need unregistering; nothing is sent to the server.
                        RemoveDock(_Name);
                        return;
                    }
                    else //Servers
                    {
                        // Closing a server window first gathers the keys of its channel and query
                        // windows into one '£'-separated string and acts on them afterwards. Each
                        // RemoveWindow disposes a window, and its own CloseWindow removes it from
                        // Windows, which would shift indexes under a loop over the list.
                        int arrayCount = mainForm.windowControl.GetWindowCount();
                        string elements = null;
                        string[] winElements2;

                        //Get windows to close
                        for (int i = 0; i < arrayCount; i++)
                        {
                            if (mainForm.windowControl.GetWindowFromInt(i) != null)
                            {
                                winElements2 = mainForm.windowControl.GetWindowFromInt(i).Split('¦');
                                if (winElements2.Length > 1 && winElements2[1].ToLower() == server.ToLower())
                                {
                                    // Example: '#a¦srv' and '!bob¦srv' give '#a¦srv£!bob¦srv£'.
                                    // The trailing '£' is cut off before splitting.
                                    elements = elements + winElements2[0] + "¦" + winElements2[1] + "£";
                                }
                            }
                        }
                        arrayCount = 0;

                        //Check elements
                        if (elements != null)
                        {
                            if (elements.EndsWith("£"))
                            {
                                elements = elements.Substring(0, elements.Length - 1);
                            }
                            winElements2 = elements.Split('£');
                            for (int i = 0; i < winElements2.Length; i++)
                            {
                                if (winElements2[i].Trim() != null && winElements2[i].Trim() != "")
                                {
                                    // Only active windows are handled here, and each disposal
                                    // re-enters CloseWindow for that window. ToggleActive first
                                    // clears isActive, so a channel's own CloseWindow then sends
                                    // no PART.
                                    if (IsActive(winElements2[i]) == true)
                                    {
                                        ToggleActive(winElements2[i]);
                                        RemoveWindow(winElements2[i]);
                                    }
                                }
                            }
                        }
                        // Disconnects only while serverControl reports a connection, then
                        // unregisters the server window itself.
                        if (mainForm.serverControl.IsConnected(server))
                        {
                            mainForm.serverControl.Disconnect(server);
                        }
                        RemoveDock(_Name);

                        // Closing the last remaining window also disposes the main form, which
                        // ends the client, unless the main form is already being disposed.
                        if (GetWindowCount() <= 0 && !mainForm.Disposing)
                        {
                            mainForm.Dispose();
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Activated handler. It clears flashing, records the window as active and sends its
        /// message box Win32 message 277 with argument 7, the same call Form_Resize makes. It then
        /// highlights the window's dock entry.
        /// </summary>
        public void ChangeFocus(object Sender, EventArgs e)
        {
            string _Name = null;
            FormWindow window = (FormWindow)Sender;
            if (window != null)
            {
                window.isFlashing = false;
                _Name = window.Name;
                ActiveWindow = window.Name;
                RichTextBox messageBox = GetRichTextBox(_Name);
                if (messageBox != null)
                {
                    Win32.SendMessage(messageBox.Handle, 277, 7, 0);
                }
                mainForm.dockBar.ChangeFocus(window.Name);
            }
            // Falls back to the selected window only when no FormWindow was passed.
            if (_Name == null)
            {
                _Name = GetSelectedWindow();
            }

            if (_Name != null)
            {
                // Resets the dock button colour to Colors[23] if it differs, then puts the caret
                // in the input box.
                if (GetWindowForeColor(_Name) != (Color)mainForm.Colors[23])
                {
                    SetWindowForeColor((Color)mainForm.Colors[23], _Name);
                }

                TextBox inputBox = GetInputTextBox(_Name);
                if (inputBox != null)
                {
                    inputBox.Focus();
                }
            }
        }
        /// <summary>
        /// Left-click handler for labels whose Name is a window key. Right and middle clicks are
        /// ignored.
        /// </summary>
        public void ChangeWindow(object Sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                Label label = (Label)Sender;
                if (label != null)
                {
                    // Alt+click disposes a channel or query window, which closes it through
                    // CloseWindow. Server windows ignore Alt+click.
                    if ((Control.ModifierKeys & Keys.Alt) != 0)
                    {
                        int pointer = GetArrayObjectFromString(label.Name);
                        if (pointer > -1)
                        {
                            FormWindow window = (FormWindow)Windows[pointer];
                            if (window != null && (window.Name.StartsWith("#") || window.Name.StartsWith("!")))
                            {
                                window.Dispose();
                            }
                        }
                    }
                    else
                    {
                        // A click on the already selected window restores it if minimized, then
                        // toggles its visibility. A click on any other label selects that window.
                        // Either way, the label colour is reset to Colors[23] afterwards.
                        if (label.Name == GetSelectedWindow())
                        {
                            int pointer = GetArrayObjectFromString(label.Name);
                            if (pointer > -1)
                            {
                                FormWindow window = (FormWindow)Windows[pointer];
                                if (window != null)
                                {
                                    window.isFlashing = false;
                                    if (window.WindowState == FormWindowState.Minimized)
                                    {
                                        window.WindowState = FormWindowState.Normal;
                                    }
                                    if (!window.Visible)
                                    {
                                        window.Visible = true;
                                    }
                                    else
                                    {
                                        window.Visible = false;
                                    }
                                }
                            }
                        }
                        else
                        {
                            SetSelectedWindow(label.Name);
                        }
                        if (GetWindowForeColor(label.Name) != (Color)mainForm.Colors[23])
                        {
                            SetWindowForeColor((Color)mainForm.Colors[23], label.Name);
                        }
                    }
                }
                else
                {
                    System.Windows.Forms.MessageBox.Show("BUG2");
                }
            }
        }
        /// <summary>
        /// Opens a clicked link only if TryGetLinkUri accepts it. It uses the normalized
        /// AbsoluteUri, not the raw text.
        /// </summary>
        private void OpenLink(object Sender, LinkClickedEventArgs e)
        {
            Uri linkUri;
            if (!TryGetLinkUri(e.LinkText, out linkUri))
            {
                return;
            }
            string link = linkUri.AbsoluteUri;
            // With OpenLinksDefault set, or when the configured browser file does not exist, the
            // URI is started directly and opens in the system's default handler.
            if (mainForm.OpenLinksDefault)
            {
                Process.Start(link);
            }
            else
            {
                if (File.Exists(mainForm.LinksBrowser))
                {
                    // The browser gets the link as one quoted argument. Any double quote is
                    // encoded as %22, so it cannot end the argument early.
                    Process.Start(mainForm.LinksBrowser, "\"" + link.Replace("\"", "%22") + "\"");
                }
                else
                {
                    Process.Start(link);
                }
            }
        }
        /// <summary>
        /// Returns false at once for null or empty text.
        /// </summary>
        private static bool TryGetLinkUri(string linkText, out Uri uri)
        {
            uri = null;
            if (string.IsNullOrEmpty(linkText))
            {
                return false;
            }
            if (!Uri.TryCreate(linkText, UriKind.Absolute, out uri) || uri.IsFile || uri.IsUnc)
            {
                if (!Uri.TryCreate(Uri.UriSchemeHttp + Uri.SchemeDelimiter + linkText, UriKind.Absolute, out uri))
                {
                    return false;
                }
            }
            // Only http, https, ftp, mailto and news pass; any other scheme returns false.
            return uri.Scheme == Uri.UriSchemeHttp
                || uri.Scheme == Uri.UriSchemeHttps
                || uri.Scheme == Uri.UriSchemeFtp
                || uri.Scheme == Uri.UriSchemeMailto
                || uri.Scheme == Uri.UriSchemeNews;
        }
        #endregion
        #region Menu Events
        /// <summary>
        /// Menu items carry the window key in Name. Restoring also makes an MDI child visible,
        /// because Menu_MinimizeWindow and Form_Resize hide minimized MDI children.
        /// </summary>
        public void Menu_RestoreWindow(object Sender, EventArgs e)
        {
            MenuItem menuItem = (MenuItem)Sender;
            if (menuItem != null)
            {
                int pointer = GetArrayObjectFromString(menuItem.Name);
                if (pointer > -1)
                {
                    FormWindow window = (FormWindow)Windows[pointer];
                    if (window != null)
                    {
                        window.WindowState = FormWindowState.Normal;
                        if (window.IsMdiChild)
                        {
                            if (!window.Visible)
                            {
                                window.Visible = true;
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// MDI children are hidden instead of minimized; detached windows minimize normally.
        /// </summary>
        public void Menu_MinimizeWindow(object Sender, EventArgs e)
        {
            MenuItem menuItem = (MenuItem)Sender;
            if (menuItem != null)
            {
                int pointer = GetArrayObjectFromString(menuItem.Name);
                if (pointer > -1)
                {
                    FormWindow window = (FormWindow)Windows[pointer];
                    if (window != null)
                    {
                        if (window.IsMdiChild)
                        {
                            window.Visible = false;
                        }
                        else
                        {
                            window.WindowState = FormWindowState.Minimized;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Maximizes the named window whether it is attached or detached.
        /// </summary>
        public void Menu_MaximizeWindow(object Sender, EventArgs e)
        {
            MenuItem menuItem = (MenuItem)Sender;
            if (menuItem != null)
            {
                int pointer = GetArrayObjectFromString(menuItem.Name);
                if (pointer > -1)
                {
                    FormWindow window = (FormWindow)Windows[pointer];
                    if (window != null)
                    {
                        window.WindowState = FormWindowState.Maximized;
                    }
                }
            }
        }
        /// <summary>
        /// Activates the window after the named one, with no wrap-around at the end of the list.
        /// ActiveWindow is set before Activate, whose Activated event runs ChangeFocus as well.
        /// </summary>
        public void Menu_NextWindow(object Sender, EventArgs e)
        {
            MenuItem menuItem = (MenuItem)Sender;
            if (menuItem != null)
            {
                int pointer = GetArrayObjectFromString(menuItem.Name);
                if (pointer > -1 && pointer + 1 >= 0 && pointer + 1 <= Windows.Count - 1)
                {
                    FormWindow window = (FormWindow)Windows[pointer + 1];
                    if (window != null)
                    {
                        ActiveWindow = window.Name;
                        window.Activate();
                    }
                }
            }
        }
        /// <summary>
        /// Activates the window before the named one; nothing happens at index 0.
        /// </summary>
        public void Menu_PreviousWindow(object Sender, EventArgs e)
        {
            MenuItem menuItem = (MenuItem)Sender;
            if (menuItem != null)
            {
                int pointer = GetArrayObjectFromString(menuItem.Name);
                if (pointer > -1 && pointer - 1 >= 0 && pointer - 1 <= Windows.Count - 1)
                {
                    FormWindow window = (FormWindow)Windows[pointer - 1];
                    if (window != null)
                    {
                        ActiveWindow = window.Name;
                        window.Activate();
                    }
                }
            }
        }
        /// <summary>
        /// Closes the named window by disposing it, which runs CloseWindow.
        /// </summary>
        public void Menu_CloseWindow(object Sender, EventArgs e)
        {
            MenuItem menuItem = (MenuItem)Sender;
            if (menuItem != null)
            {
                int pointer = GetArrayObjectFromString(menuItem.Name);
                if (pointer > -1)
                {
                    FormWindow window = (FormWindow)Windows[pointer];
                    if (window != null)
                    {
                        window.Dispose();
                    }
                }
            }
        }
        /// <summary>
        /// Toggles the named window's MDI attachment through AttachDetachWindow.
        /// </summary>
        public void Menu_DockWindow(object Sender, EventArgs e)
        {
            MenuItem menuItem = (MenuItem)Sender;
            if (menuItem != null)
            {
                int pointer = GetArrayObjectFromString(menuItem.Name);
                if (pointer > -1)
                {
                    FormWindow window = (FormWindow)Windows[pointer];
                    if (window != null)
                    {
                        AttachDetachWindow(window.Name);
                    }
                }
            }
        }
        /// <summary>
        /// Opens or focuses a query window for the nick selected in the active channel's nick list.
        /// Nothing happens without a selected item.
        /// </summary>
        private void UserMenu_OpenUserTab(object Sender, EventArgs e)
        {
            string _Name = GetSelectedWindow();
            if (_Name != null)
            {
                ListBox listBox = GetListBox(_Name);
                if (listBox != null && listBox.SelectedItem != null)
                {
                    string user = listBox.SelectedItem.ToString();
                    // One leading mode prefix ('@', '%' or '+') is stripped, so '@Bob' opens
                    // '!bob¦server'.
                    if (user.StartsWith("@") || user.StartsWith("%") || user.StartsWith("+"))
                    {
                        user = user.Substring(1);
                    }
                    // winElement[1] is the server part of the active window's key; this handler is
                    // wired only to channel nick lists, whose keys have it.
                    string[] winElement = _Name.Split('¦');

                    if (user != null)
                    {
                        if (!CheckWindow("!" + user.ToLower() + "¦" + winElement[1]))
                        {
                            // AddWindow gets the nick with its case, but the key it builds is
                            // lowercased, which matches the lowercased keys used here. A new
                            // window is seeded with ident@host from the channel's Users table: in
                            // the title when ShowTopic is off, in an empty topic box when it is
                            // on.
                            AddWindow("!" + user, winElement[1], true, "", 0);
                            ChannelControl channel = mainForm.Channel(_Name);
                            if (channel != null && channel.Users.ContainsKey(user.ToLower()))
                            {
                                ChannelControl.User userInfo = (ChannelControl.User)channel.Users[user.ToLower()];
                                if (userInfo != null)
                                {
                                    if (!mainForm.ShowTopic)
                                    {
                                        SetWindowText("!" + user.ToLower() + "¦" + winElement[1], user + " - " + userInfo.Ident + "@" + userInfo.Host, false);
                                    }
                                    else
                                    {
                                        TextBox topicBox = GetTopicTextBox("!" + user.ToLower() + "¦" + winElement[1]);
                                        if (topicBox != null && topicBox.Text == "")
                                        {
                                            topicBox.Text = userInfo.Ident + "@" + userInfo.Host;
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            //Update the textbox
                            ChannelControl channel = mainForm.Channel(_Name);
                            // For an existing query window, the topic box is refreshed only if its
                            // ident@host text differs, and the window is then selected.
                            if (channel != null && channel.Users.ContainsKey(user.ToLower()))
                            {
                                ChannelControl.User userInfo = (ChannelControl.User)channel.Users[user.ToLower()];
                                if (userInfo != null)
                                {
                                    TextBox topicBox = GetTopicTextBox("!" + user.ToLower() + "¦" + winElement[1]);
                                    if (topicBox != null)
                                    {
                                        if (topicBox.Text != userInfo.Ident + "@" + userInfo.Host)
                                        {
                                            topicBox.Text = userInfo.Ident + "@" + userInfo.Host;
                                        }
                                    }
                                }
                            }
                            SetSelectedWindow("!" + user.ToLower() + "¦" + winElement[1]);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Follows the same flow as UserMenu_OpenUserTab. The nick comes from the message-menu
        /// item's Name, set by RefreshChannelMenu type 2, and there is no prefix to strip.
        /// </summary>
        private void Messages_OpenUserTab(object Sender, EventArgs e)
        {
            MenuItem menuItem = (MenuItem)Sender;
            string _Name = GetSelectedWindow();

            if (_Name != null && menuItem != null)
            {
                string[] winElement = _Name.Split('¦');
                string user = menuItem.Name;

                if (user != null)
                {
                    if (!CheckWindow("!" + user.ToLower() + "¦" + winElement[1]))
                    {
                        AddWindow("!" + user, winElement[1], true, "", 0);
                        ChannelControl channel = mainForm.Channel(_Name);
                        if (channel != null && channel.Users.ContainsKey(user.ToLower()))
                        {
                            ChannelControl.User userInfo = (ChannelControl.User)channel.Users[user.ToLower()];
                            if (userInfo != null)
                            {
                                if (!mainForm.ShowTopic)
                                {
                                    SetWindowText("!" + user.ToLower() + "¦" + winElement[1], user + " - " + userInfo.Ident + "@" + userInfo.Host, false);
                                }
                                else
                                {
                                    TextBox topicBox = GetTopicTextBox("!" + user.ToLower() + "¦" + winElement[1]);
                                    if (topicBox != null && topicBox.Text == "")
                                    {
                                        topicBox.Text = userInfo.Ident + "@" + userInfo.Host;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        //Update the textbox
                        ChannelControl channel = mainForm.Channel(_Name);
                        if (channel != null && channel.Users.ContainsKey(user.ToLower()))
                        {
                            ChannelControl.User userInfo = (ChannelControl.User)channel.Users[user.ToLower()];
                            if (userInfo != null)
                            {
                                TextBox topicBox = GetTopicTextBox("!" + user.ToLower() + "¦" + winElement[1]);
                                if (topicBox != null)
                                {
                                    if (topicBox.Text != userInfo.Ident + "@" + userInfo.Host)
                                    {
                                        topicBox.Text = userInfo.Ident + "@" + userInfo.Host;
                                    }
                                }
                            }
                        }
                        SetSelectedWindow("!" + user.ToLower() + "¦" + winElement[1]);
                    }
                }
            }
        }
        /// <summary>
        /// Runs '/' + Tag + ' ' + nick in the selected window through ParseOutput; the nick is the
        /// item's Name.
        /// </summary>
        private void Messages_UserMenuClick(object Sender, EventArgs e)
        {
            string _Name = GetSelectedWindow();
            MenuItem menuItem = (MenuItem)Sender;
            if (_Name != null && menuItem != null)
            {
                mainForm.ParseOutput("/" + menuItem.Tag + " " + menuItem.Name, _Name);
            }
        }
        /// <summary>
        /// Turns a nick-list menu item into a slash command run in the selected window. Example:
        /// Tag 'ban' on '+Ann' runs '/ban Ann'. Nothing happens without a selected list item.
        /// </summary>
        private void UserMenu_Click(object Sender, EventArgs e)
        {
            MenuItem userMenu = (MenuItem)Sender;
            string _Name = GetSelectedWindow();

            if (_Name != null && userMenu != null)
            {
                ListBox listBox = GetListBox(_Name);
                if (listBox != null && listBox.SelectedItem != null)
                {
                    {
                        string user = listBox.SelectedItem.ToString();
                        if (user.StartsWith("@") || user.StartsWith("%") || user.StartsWith("+"))
                        {
                            user = user.Substring(1);
                        }
                        mainForm.ParseOutput("/" + userMenu.Tag + " " + user, _Name);
                    }
                }
            }
        }
        /// <summary>
        /// The Close item's Name is the window key. Disposing the window triggers CloseWindow.
        /// </summary>
        private void MessagesMenu_CloseWindow(object Sender, EventArgs e)
        {
            MenuItem menu = (MenuItem)Sender;
            if (menu != null)
            {
                int pointer = GetArrayObjectFromString(menu.Name.ToLower());
                if (pointer > -1)
                {
                    FormWindow window = (FormWindow)Windows[pointer];
                    if (window != null)
                    {
                        window.Dispose();
                    }
                }
            }
        }
        /// <summary>
        /// Toggles a channel mode from the message menu. Example: with Name '#chat¦srv', Tag 'm'
        /// and Checked true, it sends 'MODE #chat -m' to 'srv'; unchecked sends '+m'. The check
        /// mark is not changed here; the next menu rebuild reads it from the ChannelControl.
        /// </summary>
        private void ChannelMenu_Click(object Sender, EventArgs e)
        {
            MenuItem messageMenu = (MenuItem)Sender;
            if (messageMenu != null)
            {
                string[] Param = messageMenu.Name.Split('¦');
                if (Param.Length == 2)
                {
                    //Send something like this /mode #mIRC +m
                    mainForm.serverControl.SendRaw("MODE " + Param[0] + " " + (messageMenu.Checked ? "-" + messageMenu.Tag : "+" + messageMenu.Tag), Param[1]);
                }
            }
        }
        /// <summary>
        /// Sends a raw TIME to the server named by the item.
        /// </summary>
        private void MenuServer_Time(object Sender, EventArgs e)
        {
            MenuItem messageMenu = (MenuItem)Sender;
            if (messageMenu != null)
            {
                mainForm.serverControl.SendRaw("TIME", messageMenu.Name);
            }
        }
        /// <summary>
        /// Disconnects the server named by the item. The window stays open.
        /// </summary>
        private void MenuServer_Disconnect(object Sender, EventArgs e)
        {
            MenuItem messageMenu = (MenuItem)Sender;
            if (messageMenu != null)
            {
                mainForm.serverControl.Disconnect(messageMenu.Name);
            }
        }
        #endregion
        #region control events
        /// <summary>
        /// A minimized MDI child is hidden. Menu_RestoreWindow, SetSelectedWindow and ChangeWindow
        /// make it visible again. Each resize of an MDI child also sends the message-box call used
        /// in ChangeFocus.
        /// </summary>
        private void Form_Resize(object Sender, EventArgs e)
        {
            FormWindow form = (FormWindow)Sender;
            if (form != null && form.IsMdiChild)
            {
                if (form.WindowState == FormWindowState.Minimized)
                {
                    form.Visible = false;
                }
                RichTextBox messageBox = GetRichTextBox(form.Name);
                if (messageBox != null)
                {
                    Win32.SendMessage(messageBox.Handle, 277, 7, 0);
                }
            }
        }
        /// <summary>
        /// Any wheel turn over the message box moves focus back to the input line of the same form.
        /// </summary>
        private void Messages_MouseWheel(object Sender, MouseEventArgs e)
        {
            RichTextBox messageBox = (RichTextBox)Sender;
            if (messageBox != null)
            {
                if (e.Delta != 0)
                {
                    TextBox inputBox = GetInputTextBox(messageBox.FindForm().Name);
                    if (inputBox != null)
                    {
                        inputBox.Focus();
                    }
                }
            }
        }
        /// <summary>
        /// Sends the message box Win32 message 277 with 0 for an upward turn and 1 for a downward
        /// turn. Each event sends one message, whatever the size of Delta.
        /// </summary>
        private void Input_MouseWheel(object Sender, MouseEventArgs e)
        {
            TextBox inputBox = (TextBox)Sender;
            if (inputBox != null)
            {
                RichTextBox messageBox = GetRichTextBox(inputBox.FindForm().Name);
                if (messageBox != null)
                {
                    if (e.Delta > 0)
                    {
                        Win32.SendMessage(messageBox.Handle, 277, 0, 0);
                    }
                    else if (e.Delta < 0)
                    {
                        Win32.SendMessage(messageBox.Handle, 277, 1, 0);
                    }
                }
            }
        }
        /// <summary>
        /// Returns focus to the input line after a click, but only when no text is selected, so
        /// text can still be selected for copying.
        /// </summary>
        private void Messages_MouseClick(object Sender, MouseEventArgs e)
        {
            RichTextBox messageBox = (RichTextBox)Sender;
            // Under Mono the mouse-up of the click that opened the menu can come after its Close
            // item has disposed the window.
            if (messageBox != null && messageBox.FindForm() != null && messageBox.SelectedText == "")
            {
                TextBox inputBox = GetInputTextBox(messageBox.FindForm().Name);
                if (inputBox != null)
                {
                    inputBox.Focus();
                }
            }
        }
        /// <summary>
        /// Any key released in the message box sends focus back to the input line.
        /// </summary>
        private void Messages_KeyUp(object Sender, EventArgs e)
        {
            RichTextBox messageBox = (RichTextBox)Sender;
            if (messageBox != null && messageBox.FindForm() != null)
            {
                TextBox inputBox = GetInputTextBox(messageBox.FindForm().Name);
                if (inputBox != null)
                {
                    inputBox.Focus();
                }
            }
        }
        /// <summary>
        /// Finds the space-delimited word around the caret. If it starts with '#' and contains no
        /// line break, it joins that channel on this window's server, with any ':' removed.
        /// </summary>
        private void Messages_Click(object Sender, EventArgs e)
        {
            RichTextBox messageBox = (RichTextBox)Sender;
            if (messageBox != null)
            {
                string _Name = messageBox.FindForm().Name;
                if (_Name != null)
                {
                    string[] winElement = _Name.Split('¦');

                    // A caret at position 0 is skipped.
                    int index = messageBox.SelectionStart;
                    // The extra space gives a word at the very end of the text a following space
                    // to stop at.
                    string txt = messageBox.Text + " ";
                    if (index > 0)
                    {
                        int lastSpace = txt.LastIndexOf(' ', index - 1);
                        int nextSpace = txt.IndexOf(' ', index);
                        if (nextSpace > lastSpace)
                        {
                            string foundString = txt.Substring(lastSpace, (nextSpace - lastSpace)).Trim();
                            if (foundString.StartsWith("#") && foundString.IndexOf("\n") == -1)
                            {
                                // A server window's key is the server name, so the whole key is
                                // used when it has no '¦'.
                                mainForm.serverControl.SendRaw(
                                    "JOIN " + foundString.Replace(":", ""), winElement.Length == 2 ? winElement[1] : winElement[0]);
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Classifies the word under the pointer and swaps the message-box menu to match: type 1
        /// for a '#' word, type 2 for a nick found in this channel's Users, otherwise type 0. The
        /// cursor becomes a hand for types 1 and 2.
        /// </summary>
        private void Messages_MouseMove(object Sender, MouseEventArgs e)
        {
            RichTextBox messageBox = (RichTextBox)Sender;
            if (messageBox != null)
            {
                Point pt = new Point(e.X, e.Y);
                int point = messageBox.GetCharIndexFromPosition(pt);
                if (point > 0 && point <= messageBox.Text.Length)
                {
                    string txt = messageBox.Text + " ";
                    int lastSpace = txt.LastIndexOf(' ', point - 1);
                    int nextSpace = txt.IndexOf(' ', point);
                    // Example: in 'hi <Bob> ok' with the pointer on 'B', lastSpace is 2 and
                    // nextSpace is 8, giving '<Bob>'. lastSpace must be above 0, so a word with no
                    // space before it is not classified.
                    if (lastSpace > 0 && lastSpace < txt.Length && nextSpace > 0 && nextSpace < txt.Length && nextSpace > lastSpace)
                    {
                        string foundString = txt.Substring(lastSpace, (nextSpace - lastSpace)).Trim();

                        if (foundString.StartsWith("#") && foundString.IndexOf("\n") == -1)
                        {
                            if (messageBox.Cursor != Cursors.Hand)
                            {
                                messageBox.Cursor = Cursors.Hand;
                            }
                            // The message box's Tag caches the current kind plus word, e.g.
                            // '1#chat', '2Bob' or '0'. The menu is rebuilt only when that value
                            // changes, not on every mouse move.
                            if ((string)messageBox.Tag != "1" + foundString)
                            {
                                messageBox.Tag = "1" + foundString;
                                RefreshChannelMenu(messageBox.FindForm().Name, 1, foundString);
                            }
                        }
                        else
                        {
                            // Angle brackets are removed before the Users lookup, so '<Bob>' is
                            // checked as 'bob'.
                            foundString = foundString.Replace("<", "").Replace(">", "");
                            ChannelControl channel = mainForm.Channel(messageBox.FindForm().Name);
                            if (channel != null && channel.Users.ContainsKey(foundString.ToLower()))
                            {
                                if (messageBox.Cursor != Cursors.Hand)
                                {
                                    messageBox.Cursor = Cursors.Hand;
                                }
                                if ((string)messageBox.Tag != "2" + foundString)
                                {
                                    messageBox.Tag = "2" + foundString;
                                    RefreshChannelMenu(messageBox.FindForm().Name, 2, foundString);
                                }
                            }
                            else
                            {
                                if (messageBox.Cursor != Cursors.Arrow)
                                {
                                    messageBox.Cursor = Cursors.Arrow;
                                }
                                if ((string)messageBox.Tag != "0")
                                {
                                    messageBox.Tag = "0";
                                    RefreshChannelMenu(messageBox.FindForm().Name, 0, "");
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Each time an input box gains focus, the main form's HistPointer is set to -1 and
        /// FirstMsg is cleared.
        /// </summary>
        private void TextBox_GotFocus(object Sender, EventArgs e)
        {
            TextBox inputBox = (TextBox)Sender;
            if (inputBox != null)
            {
                mainForm.HistPointer = -1;
                mainForm.FirstMsg = "";
            }
        }
        #endregion
        #endregion
    }
}
