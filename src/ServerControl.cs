/*
 * Keeps one IRC connection per server window in a case-insensitive table and opens each one on a
 * background thread that connects, registers with NICK and USER, and reads lines. Each received
 * line is queued to the UI thread with BeginInvoke, where Handle splits it into prefix, command
 * and parameters and updates channels, windows and the nick list stored in mainForm.UserInfo.
 * Writes can come from both threads, so they go through Write, which locks the connection object
 * while the reader thread creates the writer. When reading stops, Lost runs on the UI thread,
 * deactivates that server's windows and, unless the user quit, may schedule a reconnect with a
 * Forms timer.
 */
using System;
using System.Collections;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace ZensaLix
{
    /// <summary>
    /// One IRC connection per server window, keyed by the window's name. Lines are read on a
    /// background thread and handled on the UI thread.
    /// </summary>
    public class ServerControl
    {
        /// <summary>
        /// State shared by the reader thread and the UI thread; locking on the instance guards
        /// Writer.
        /// </summary>
        private class Connection
        {
            public string Name;
            public string Host;
            public int Port;
            /// <summary>
            /// A new client comes with each Connection, so a reconnect never reuses the one Lost
            /// has closed.
            /// </summary>
            public TcpClient Client = new TcpClient();
            /// <summary>
            /// Null until the reader thread has connected; Write silently drops lines sent before
            /// then.
            /// </summary>
            public StreamWriter Writer;
            /// <summary>
            /// Set by Disconnect; it makes IsConnected false and stops Lost from scheduling a
            /// reconnect.
            /// </summary>
            public bool Quitting = false;
        }

        private MainForm mainForm;
        /// <summary>
        /// Keys are compared ignoring case, so "Net" and "net" name the same connection.
        /// </summary>
        private Hashtable Connections = new Hashtable(StringComparer.OrdinalIgnoreCase);

        public ServerControl(MainForm _mainForm)
        {
            mainForm = _mainForm;
        }
        /// <summary>
        /// Replaces any entry of the same name; the replaced connection's later Lost sees it is no
        /// longer registered and returns early.
        /// </summary>
        public void Connect(string _Name, string _Host, int _Port)
        {
            Connection conn = new Connection();
            conn.Name = _Name;
            conn.Host = _Host;
            conn.Port = _Port;
            Connections[_Name] = conn;
            // The slots are current nick, alternate nick, user name and real name; Read and Handle
            // index them as 0 to 3, and Handle rewrites slot 0 when the nick changes.
            mainForm.UserInfo[_Name] = new string[] { mainForm.Conf("CONF_nick"), mainForm.Conf("CONF_nick2"), mainForm.Conf("CONF_usernick"), mainForm.Conf("CONF_realname") };
            mainForm.Print(_Name, "sys", "", "Connecting to " + _Host + ":" + _Port);
            Thread reader = new Thread(() => Read(conn));
            // A background thread does not keep the process alive after the form closes.
            reader.IsBackground = true;
            reader.Start();
        }
        /// <summary>
        /// Blocking connect and read loop; any exception, such as a refused connect or a closed
        /// socket, ends the loop quietly and falls through to Lost.
        /// </summary>
        private void Read(Connection _Conn)
        {
            try
            {
                _Conn.Client.Connect(_Conn.Host, _Conn.Port);
                NetworkStream stream = _Conn.Client.GetStream();
                StreamReader reader = new StreamReader(stream, new UTF8Encoding(false));
                // Taken because Write may run on the UI thread while the writer is being set up.
                lock (_Conn)
                {
                    _Conn.Writer = new StreamWriter(stream, new UTF8Encoding(false));
                    // IRC lines end in CR LF, and AutoFlush sends each line at once.
                    _Conn.Writer.NewLine = "\r\n";
                    _Conn.Writer.AutoFlush = true;
                }
                string[] info = (string[])mainForm.UserInfo[_Conn.Name];
                Write(_Conn, "NICK " + info[0]);
                Write(_Conn, "USER " + info[2] + " 0 * :" + info[3]);
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    // The closure needs its own copy, because line is declared outside the loop
                    // and would otherwise hold a later value by the time the UI thread runs.
                    string received = line;
                    // BeginInvoke only queues the call, so reading goes on while Handle runs on
                    // the UI thread in arrival order.
                    mainForm.BeginInvoke(new MethodInvoker(() => Handle(_Conn.Name, received)));
                }
            }
            catch (Exception) { }
            // BeginInvoke can throw when the form no longer has a window handle, for example after
            // it has closed.
            try
            {
                mainForm.BeginInvoke(new MethodInvoker(() => Lost(_Conn)));
            }
            catch (Exception) { }
        }
        /// <summary>
        /// A failed write is ignored; the end of the connection is left to the reader loop and
        /// Lost.
        /// </summary>
        private void Write(Connection _Conn, string _Line)
        {
            lock (_Conn)
            {
                try
                {
                    if (_Conn.Writer != null)
                    {
                        _Conn.Writer.WriteLine(_Line);
                    }
                }
                catch (Exception) { }
            }
        }
        /// <summary>
        /// An unknown server name is ignored; the line is sent as given, so the caller supplies the
        /// whole command.
        /// </summary>
        public void SendRaw(string _Line, string _Server)
        {
            Connection conn = (Connection)Connections[_Server];
            if (conn != null)
            {
                Write(conn, _Line);
            }
        }
        public bool IsConnected(string _Server)
        {
            Connection conn = (Connection)Connections[_Server];
            // True only while the connection is registered, is not quitting, and the TcpClient
            // reports itself connected.
            return conn != null && !conn.Quitting && conn.Client.Connected;
        }
        /// <summary>
        /// Quits with the quit message; the server then closes the connection, with no reconnect.
        /// </summary>
        public void Disconnect(string _Server)
        {
            Connection conn = (Connection)Connections[_Server];
            if (conn != null)
            {
                // Set before QUIT goes out, so the Lost that follows the server's close does not
                // reconnect.
                conn.Quitting = true;
                Write(conn, "QUIT :" + mainForm.Conf("CONF_quitmsg"));
                // Shutting down only the send half lets the reader keep reading until the server
                // closes; if that throws, closing the client makes the reader's pending connect or
                // read fail, so Lost still runs.
                try { conn.Client.Client.Shutdown(SocketShutdown.Send); } catch (Exception) { conn.Client.Close(); }
            }
        }
        private void Lost(Connection _Conn)
        {
            // A connection that a newer Connect has replaced must not remove the newer entry or
            // change its windows.
            if (Connections[_Conn.Name] != _Conn)
            {
                return;
            }
            Connections.Remove(_Conn.Name);
            _Conn.Client.Close();
            WindowControl windowControl = mainForm.windowControl;
            // Iterates over a copy so that any change to the Channels table made while toggling
            // cannot break the enumeration.
            foreach (ChannelControl channel in new ArrayList(mainForm.Channels.Values))
            {
                if (channel.Server.ToLower() == _Conn.Name.ToLower() && windowControl.IsActive(channel.Name + "¦" + channel.Server))
                {
                    windowControl.ToggleActive(channel.Name + "¦" + channel.Server);
                }
            }
            if (windowControl.CheckConnected(_Conn.Name))
            {
                windowControl.ToggleConnected(_Conn.Name);
            }
            mainForm.Print(_Conn.Name, "sys", "", "Disconnected");
            // Reconnects only when the user did not quit, the server window still exists and its
            // reconnect option is on.
            if (!_Conn.Quitting && windowControl.CheckWindow(_Conn.Name) && windowControl.CheckReconnect(_Conn.Name))
            {
                int seconds = 10;
                // An empty, non-numeric or overflowing setting keeps 10 seconds; Math.Max raises 0
                // or a negative value to 1, so "0" gives 1000 ms and "30" gives 30000 ms.
                try { seconds = Convert.ToInt32(mainForm.Conf("CONF_reconnectafter")); } catch { }
                // A Forms timer ticks on the UI thread, so Connect touches the table on the same
                // thread as Handle and Lost.
                System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
                timer.Interval = Math.Max(seconds, 1) * 1000;
                timer.Tick += (sender, e) =>
                {
                    // Disposing on the first tick makes the timer fire only once.
                    timer.Dispose();
                    // Skipped if the window closed in the meantime or a connection under that name
                    // was already started.
                    if (windowControl.CheckWindow(_Conn.Name) && !Connections.ContainsKey(_Conn.Name))
                    {
                        Connect(_Conn.Name, _Conn.Host, _Conn.Port);
                    }
                };
                timer.Start();
            }
        }
        /// <summary>
        /// Handles one line from the server: ":prefix COMMAND params :trailing".
        /// </summary>
        private void Handle(string _Server, string _Line)
        {
            WindowControl windowControl = mainForm.windowControl;
            string prefix = "";
            string line = _Line;
            // For ":bob!b@h PRIVMSG #c :hi there" the prefix becomes "bob!b@h" and line "PRIVMSG
            // #c :hi there"; a prefix with no space after it is dropped.
            if (line.StartsWith(":"))
            {
                int space = line.IndexOf(' ');
                if (space < 0)
                {
                    return;
                }
                prefix = line.Substring(1, space - 1);
                line = line.Substring(space + 1);
            }
            ArrayList param = new ArrayList();
            // The first " :" starts the trailing parameter, which may contain spaces, so the
            // example gives p = {PRIVMSG, #c, "hi there"}.
            int colon = line.IndexOf(" :");
            string trailing = null;
            if (colon > -1)
            {
                trailing = line.Substring(colon + 2);
                line = line.Substring(0, colon);
            }
            // RemoveEmptyEntries keeps repeated spaces from producing empty parameters.
            param.AddRange(line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
            if (trailing != null)
            {
                // Added even when empty, so "TOPIC #c :" still yields a topic parameter of "".
                param.Add(trailing);
            }
            // p[0] is the command
            string[] p = (string[])param.ToArray(typeof(string));
            if (p.Length == 0)
            {
                return;
            }
            string command = p[0].ToUpper();
            // "bob!b@h" splits into three parts; a server prefix such as "srv" gives one, leaving
            // ident and host empty.
            string[] source = prefix.Split('!', '@');
            string nick = source[0];
            string ident = source.Length == 3 ? source[1] : "";
            string host = source.Length == 3 ? source[2] : "";
            string[] info = (string[])mainForm.UserInfo[_Server];
            bool own = nick.ToLower() == info[0].ToLower();
            // The window key for p[1]; numerics carry the channel further along, so their cases
            // rebuild name and channel.
            string name = p.Length > 1 ? p[1].ToLower() + "¦" + _Server : "";
            ChannelControl channel = mainForm.Channel(name);
            switch (command)
            {
                case "PING":
                    // Answers with the PING's last parameter.
                    SendRaw("PONG :" + p[p.Length - 1], _Server);
                    return;
                case "001":
                    // The first parameter of the welcome reply is the nick the server assigned.
                    info[0] = p[1];
                    if (!windowControl.CheckConnected(_Server))
                    {
                        windowControl.ToggleConnected(_Server);
                    }
                    if (mainForm.Conf("CONF_autojoin").Trim() != "")
                    {
                        SendRaw("JOIN " + mainForm.Conf("CONF_autojoin").Trim(), _Server);
                    }
                    // The channel windows still open from before a reconnect
                    foreach (ChannelControl open in mainForm.Channels.Values)
                    {
                        if (open.Server.ToLower() == _Server.ToLower())
                        {
                            SendRaw("JOIN " + open.Name, _Server);
                        }
                    }
                    break;
                case "433":
                    // Only before registration, and only once: after switching, slots 0 and 1 are
                    // equal, so a second nick-in-use reply sends nothing more.
                    if (!windowControl.CheckConnected(_Server) && info[0] != info[1])
                    {
                        info[0] = info[1];
                        SendRaw("NICK " + info[1], _Server);
                    }
                    break;
                case "JOIN":
                    // For our own JOIN the window is created or reactivated; when its SyncChannel
                    // flag is set, MODE and WHO are requested once and the flag is cleared.
                    if (own)
                    {
                        if (!windowControl.CheckWindow(name))
                        {
                            windowControl.AddWindow(p[1], _Server, true, "", 0);
                        }
                        else if (!windowControl.IsActive(name))
                        {
                            windowControl.ToggleActive(name);
                        }
                        // Looked up again because AddWindow may just have created the channel.
                        channel = mainForm.Channel(name);
                        if (channel != null && channel.SyncChannel)
                        {
                            SendRaw("MODE " + p[1], _Server);
                            SendRaw("WHO " + p[1], _Server);
                            channel.SyncChannel = false;
                        }
                    }
                    if (channel != null)
                    {
                        channel.AddUser(nick, "", ident, host);
                        mainForm.Print(name, "sys", nick, nick + " (" + ident + "@" + host + ") has joined " + p[1]);
                    }
                    return;
                case "353":
                    // The NAMES reply is {353, me, =, #chan, "nick list"}; prefix symbols map by
                    // position, so "@+ann" gives modes "ov" and nick "ann".
                    channel = mainForm.Channel(p[3].ToLower() + "¦" + _Server);
                    if (channel != null)
                    {
                        foreach (string user in p[4].Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                        {
                            string modes = "";
                            int i = 0;
                            for (; i < user.Length && "@%+".IndexOf(user[i]) > -1; i++)
                            {
                                modes += "ohv"["@%+".IndexOf(user[i])];
                            }
                            channel.AddUser(user.Substring(i), modes, "", "");
                        }
                    }
                    break;
                case "352":
                    // The WHO reply is {352, me, #chan, ident, host, server, nick, ...}, which
                    // fills in ident and host.
                    channel = mainForm.Channel(p[2].ToLower() + "¦" + _Server);
                    if (channel != null)
                    {
                        channel.AddUser(p[6], "", p[3], p[4]);
                    }
                    break;
                case "332":
                    // {332, me, #chan, topic}; with no open window the reply falls through to the
                    // server window.
                    name = p[2].ToLower() + "¦" + _Server;
                    channel = mainForm.Channel(name);
                    if (channel != null)
                    {
                        channel.Topic = p[3];
                        mainForm.Print(name, "sys", "", "Topic is: " + p[3]);
                        return;
                    }
                    break;
                case "TOPIC":
                    if (channel != null)
                    {
                        channel.Topic = p[2];
                        mainForm.Print(name, "sys", nick, nick + " changes topic to: " + p[2]);
                    }
                    return;
                case "324":
                    // {324, me, #chan, modes, args...}, so ":srv 324 me #test +mt" hands "+mt" to
                    // SetModes at index 3.
                    name = p[2].ToLower() + "¦" + _Server;
                    channel = mainForm.Channel(name);
                    if (channel != null)
                    {
                        SetModes(channel, p, 3);
                        mainForm.Print(name, "sys", "", "Mode is: " + string.Join(" ", p, 3, p.Length - 3));
                        return;
                    }
                    break;
                case "MODE":
                    // A MODE for a target with no channel window, such as our own nick, falls
                    // through to the server window.
                    if (channel != null)
                    {
                        SetModes(channel, p, 2);
                        mainForm.Print(name, "sys", nick, nick + " sets mode " + string.Join(" ", p, 2, p.Length - 2));
                        return;
                    }
                    break;
                case "PART":
                case "KICK":
                    // KICK is {KICK, #chan, victim, reason}; for PART the sender is the one
                    // leaving.
                    string gone = command == "KICK" ? p[2] : nick;
                    if (channel != null)
                    {
                        // When we leave, the window is kept but made inactive; anyone else is
                        // removed from the list.
                        if (gone.ToLower() == info[0].ToLower())
                        {
                            if (windowControl.IsActive(name))
                            {
                                windowControl.ToggleActive(name);
                            }
                        }
                        else
                        {
                            channel.RemoveUser(gone);
                        }
                        mainForm.Print(name, "sys", nick, command == "KICK" ? nick + " has kicked " + gone + " (" + (p.Length > 3 ? p[3] : "") + ")" : nick + " has left " + p[1]);
                    }
                    return;
                case "QUIT":
                    // QUIT names no channel, so every channel of this server is checked;
                    // RemoveUser's result limits the message to channels that had the nick.
                    foreach (ChannelControl open in mainForm.Channels.Values)
                    {
                        if (open.Server.ToLower() == _Server.ToLower() && open.RemoveUser(nick))
                        {
                            mainForm.Print(open.Name + "¦" + open.Server, "sys", nick, nick + " has quit (" + (p.Length > 1 ? p[1] : "") + ")");
                        }
                    }
                    return;
                case "NICK":
                    foreach (ChannelControl open in mainForm.Channels.Values)
                    {
                        if (open.Server.ToLower() == _Server.ToLower() && open.RenameUser(nick, p[1]))
                        {
                            mainForm.Print(open.Name + "¦" + open.Server, "sys", nick, nick + " is now known as " + p[1]);
                        }
                    }
                    // A query window is keyed by "!" plus the lowercased nick; it is renamed so it
                    // follows the new nick.
                    string query = "!" + nick.ToLower() + "¦" + _Server;
                    if (windowControl.CheckWindow(query))
                    {
                        windowControl.SetWindowName(query, "!" + p[1].ToLower() + "¦" + _Server);
                        windowControl.SetWindowText("!" + p[1].ToLower() + "¦" + _Server, p[1], true);
                    }
                    if (own)
                    {
                        // Keeps slot 0 current, so own checks and Message routing follow the new
                        // nick.
                        info[0] = p[1];
                        mainForm.Print(_Server, "sys", nick, "You are now known as " + p[1]);
                    }
                    return;
                case "PRIVMSG":
                case "NOTICE":
                    // Without both a target and text the line falls through to the server window.
                    if (p.Length > 2)
                    {
                        Message(_Server, nick, ident, host, p[1], p[2]);
                        return;
                    }
                    break;
            }
            // The rest goes to the server window; a numeric reply's first parameter is our nick.
            int first = Char.IsDigit(command[0]) ? 2 : 1;
            mainForm.Print(_Server, "sys", nick, string.Join(" ", p, Math.Min(first, p.Length), p.Length - Math.Min(first, p.Length)));
        }
        // A message to a channel, to us (a query window) or from the server.
        private void Message(string _Server, string _Nick, string _Ident, string _Host, string _Target, string _Text)
        {
            WindowControl windowControl = mainForm.windowControl;
            string kind = "user";
            string text = _Text;
            // CTCP text is framed by \x01; ACTION drops its seven-character "ACTION " and becomes
            // an emote, while "\x01VERSION\x01" from bob prints "bob VERSION" as ctcp.
            if (text.StartsWith("\x01"))
            {
                text = text.Trim('\x01');
                if (text.StartsWith("ACTION "))
                {
                    kind = "emote";
                    text = text.Substring(7);
                }
                else
                {
                    kind = "ctcp";
                    text = _Nick + " " + text;
                }
            }
            // Messages with any other target stay in the server window.
            string window = _Server;
            if (_Target.StartsWith("#") || _Target.StartsWith("&"))
            {
                window = _Target.ToLower() + "¦" + _Server;
            }
            else if (_Host != "" && _Target.ToLower() == mainForm.Nick(_Server).ToLower())
            {
                // A message sent to our nick by a sender with a host goes to "!nick¦server"; one
                // from a server prefix has no host and stays in the server window.
                window = "!" + _Nick.ToLower() + "¦" + _Server;
                if (!windowControl.CheckWindow(window))
                {
                    // The window opens only when CONF_openwinpriv reads "true" in any case;
                    // otherwise the message goes to the server window.
                    if (mainForm.Conf("CONF_openwinpriv").ToLower() == "true")
                    {
                        windowControl.AddWindow("!" + _Nick, _Server, false, "", 0);
                        if (!mainForm.ShowTopic)
                        {
                            windowControl.SetWindowText(window, _Nick + " - " + _Ident + "@" + _Host, false);
                        }
                        else
                        {
                            windowControl.GetTopicTextBox(window).Text = _Ident + "@" + _Host;
                        }
                    }
                    else
                    {
                        window = _Server;
                    }
                }
            }
            mainForm.Print(window, kind, _Nick, text);
        }
        // Sets the channel's mode flags and its users' prefixes from "+mt-o nick"-like parameters.
        private void SetModes(ChannelControl _Channel, string[] _Param, int _Index)
        {
            // Parameters after the mode string are consumed in order: "+bkol x!*@* key bob 5" lets
            // b take the mask, k the key, o ops bob and l takes 5.
            bool add = true;
            int arg = _Index + 1;
            foreach (char mode in _Param[_Index])
            {
                switch (mode)
                {
                    case '+': add = true; break;
                    case '-': add = false; break;
                    case 'm': _Channel.IsModerated = add; break;
                    case 'i': _Channel.IsInviteOnly = add; break;
                    case 'p': _Channel.IsPrivate = add; break;
                    case 's': _Channel.IsSecret = add; break;
                    case 't': _Channel.OnlyOpsSetTopic = add; break;
                    case 'o':
                    case 'h':
                    case 'v':
                        // A mode letter with no argument left is skipped rather than reading past
                        // the array.
                        if (arg < _Param.Length) { _Channel.SetUserMode(_Param[arg++], mode, add); }
                        break;
                    case 'b':
                    case 'e':
                    case 'I':
                    case 'k':
                        // These letters take an argument whether set or unset; letters not listed
                        // take none and are ignored.
                        arg++;
                        break;
                    case 'l':
                        // l takes its limit only when set, so "-l+v ann" gives ann voice.
                        if (add) { arg++; }
                        break;
                }
            }
            // Rebuilds the channel menu so its mode toggles show the new flags.
            mainForm.windowControl.RefreshChannelMenu(_Channel.Name + "¦" + _Channel.Server, 0, "");
        }
    }
}
