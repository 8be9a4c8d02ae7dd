using System;
using System.Collections;
using System.Windows.Forms;

namespace ZensaLix
{
    /// <summary>
    /// State of one channel on one server: users, topic and modes. The users are mirrored into
    /// the channel window's list box as mode prefix and nick.
    /// </summary>
    public class ChannelControl
    {
        public class User
        {
            public string Nick;
            // Mode letters the user holds on the channel, for example "ov".
            public string Modes = "";
            public string Ident = "";
            public string Host = "";
        }

        private MainForm mainForm;
        private string topic = "";
        public string Name;
        public string Server;
        public string NiceName;
        // Lowercased nick -> User
        public Hashtable Users = new Hashtable();
        public bool SyncChannel = true;
        public bool IsModerated = false;
        public bool IsInviteOnly = false;
        public bool IsPrivate = false;
        public bool IsSecret = false;
        public bool OnlyOpsSetTopic = false;
        public event EventHandler TopicChanged;

        public ChannelControl(MainForm _mainForm, string _Name, string _Server, string _NiceName)
        {
            mainForm = _mainForm;
            Name = _Name;
            Server = _Server;
            NiceName = _NiceName;
        }
        public string Topic
        {
            get { return topic; }
            set
            {
                topic = value;
                if (TopicChanged != null)
                {
                    TopicChanged(this, EventArgs.Empty);
                }
            }
        }
        /// <summary>
        /// Adds the user, or updates the one already there. Empty values keep what is known.
        /// </summary>
        public void AddUser(string _Nick, string _Modes, string _Ident, string _Host)
        {
            User user = (User)Users[_Nick.ToLower()];
            if (user == null)
            {
                user = new User();
                Users.Add(_Nick.ToLower(), user);
            }
            user.Nick = _Nick;
            if (_Modes != "") { user.Modes = _Modes; }
            if (_Ident != "") { user.Ident = _Ident; }
            if (_Host != "") { user.Host = _Host; }
            RefreshList();
        }
        public bool RemoveUser(string _Nick)
        {
            if (!Users.ContainsKey(_Nick.ToLower()))
            {
                return false;
            }
            Users.Remove(_Nick.ToLower());
            RefreshList();
            return true;
        }
        public bool RenameUser(string _Nick, string _NewNick)
        {
            User user = (User)Users[_Nick.ToLower()];
            if (user == null)
            {
                return false;
            }
            Users.Remove(_Nick.ToLower());
            user.Nick = _NewNick;
            Users[_NewNick.ToLower()] = user;
            RefreshList();
            return true;
        }
        /// <summary>
        /// Gives or takes a user mode letter (o, h or v).
        /// </summary>
        public void SetUserMode(string _Nick, char _Mode, bool _Add)
        {
            User user = (User)Users[_Nick.ToLower()];
            if (user != null)
            {
                user.Modes = user.Modes.Replace(_Mode.ToString(), "");
                if (_Add)
                {
                    user.Modes += _Mode;
                }
                RefreshList();
            }
        }
        public void ClearUsers()
        {
            Users.Clear();
            RefreshList();
        }
        /// <summary>
        /// The highest mode a user holds gives the prefix: @ op, % halfop, + voice.
        /// </summary>
        private static string Prefix(User _User)
        {
            if (_User.Modes.IndexOf('o') > -1) { return "@"; }
            if (_User.Modes.IndexOf('h') > -1) { return "%"; }
            if (_User.Modes.IndexOf('v') > -1) { return "+"; }
            return "";
        }
        private void RefreshList()
        {
            ListBox listBox = mainForm.windowControl.GetListBox(Name + "¦" + Server);
            if (listBox != null)
            {
                listBox.BeginUpdate();
                listBox.Items.Clear();
                foreach (User user in Users.Values)
                {
                    listBox.Items.Add(Prefix(user) + user.Nick);
                }
                listBox.EndUpdate();
            }
        }
    }
}
