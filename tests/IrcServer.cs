/*
 * Starts a MainForm against a loopback TCP listener and lets tests script its IRC conversation
 * line by line. The constructor writes config.ini, holding the listener's port, into a new
 * temporary directory. It makes that directory current, shows the form and waits for the form to
 * connect. Accept starts a background reader that queues each received line and then a null once
 * the stream ends. Expect and ExpectClosed drain that queue inside Pump, which keeps the form's
 * message loop running and fails after ten seconds. Parallel tests are turned off because every
 * fixture changes the process-wide working directory and cursor.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZensaLix.Tests
{
    /// <summary>
    /// Plays the IRC server on 127.0.0.1 for a MainForm started over a settings file in a new
    /// working directory.
    /// </summary>
    public class IrcServer : IDisposable
    {
        public const string Server = "127.0.0.1";
        /// <summary>
        /// Window key of #test: the window name, '¦', then the server host; query windows use the
        /// same form with '!' before the nick.
        /// </summary>
        public const string Channel = "#test¦127.0.0.1";
        public MainForm Form;
        public string Dir;
        private TcpListener listener;
        private TcpClient client;
        private StreamWriter writer;
        /// <summary>
        /// Lines in arrival order, ending with a null sentinel once the stream ends or a read
        /// fails; each Accept replaces it.
        /// </summary>
        private BlockingCollection<string> lines;

        public IrcServer(string _Config = "")
        {
            // Port 0 lets the OS pick a free port, which is read back from LocalEndpoint and
            // written into the config.
            listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Dir = Path.Combine(Path.GetTempPath(), "irctest-" + Guid.NewGuid());
            Directory.CreateDirectory(Dir);
            File.WriteAllText(Path.Combine(Dir, "config.ini"), "CONF_serverhost=" + Server + "\nCONF_serverport=" + ((IPEndPoint)listener.LocalEndpoint).Port
                + "\nCONF_nick=me\nCONF_nick2=me_\nCONF_autojoin=#test\nCONF_reconnectafter=1\nCONF_quitmsg=bye\n" + _Config);
            // The form is created only after config.ini exists in the directory that is now
            // current.
            Environment.CurrentDirectory = Dir;
            // The pointer stays off the windows: moves over their text change their menus.
            Cursor.Position = new System.Drawing.Point(0, 0);
            Form = new MainForm();
            Form.Show();
            Accept();
        }
        public WindowControl Windows { get { return Form.windowControl; } }
        public void Accept()
        {
            var accepted = listener.AcceptTcpClientAsync();
            // The accept is polled rather than waited on, so the form keeps processing messages on
            // this thread while it connects.
            Pump(() => accepted.IsCompleted);
            client = accepted.Result;
            // UTF8Encoding(false) sends no byte-order mark ahead of the first line.
            writer = new StreamWriter(client.GetStream(), new UTF8Encoding(false));
            writer.NewLine = "\r\n";
            // IRC lines end in CR LF, and AutoFlush puts each line on the wire at once, so a
            // following Pump sees the client react to it.
            writer.AutoFlush = true;
            StreamReader reader = new StreamReader(client.GetStream(), new UTF8Encoding(false));
            BlockingCollection<string> queue = new BlockingCollection<string>();
            // The thread captures its own queue, so an old reader's final null after a reconnect
            // lands in the discarded queue, not the new one.
            lines = queue;
            Thread thread = new Thread(() =>
            {
                try
                {
                    string line;
                    while ((line = reader.ReadLine()) != null) { queue.Add(line); }
                }
                catch (Exception) { }
                // A read error ends the loop like a normal end of stream; the null then tells
                // Expect and ExpectClosed that the connection is gone.
                queue.Add(null);
            });
            // As a background thread, a reader still blocked on its socket cannot keep the test
            // process alive.
            thread.IsBackground = true;
            thread.Start();
        }
        /// <summary>
        /// _Until is checked before each 5 ms step, so a condition that already holds returns
        /// without pumping.
        /// </summary>
        public static void Pump(Func<bool> _Until)
        {
            DateTime end = DateTime.Now.AddSeconds(10);
            while (!_Until())
            {
                Assert.True(DateTime.Now < end, "timed out");
                Application.DoEvents();
                Thread.Sleep(5);
            }
        }
        /// <summary>
        /// The next line the client sends that starts with _Start; lines before it are skipped.
        /// </summary>
        public string Expect(string _Start)
        {
            string found = null;
            Pump(() =>
            {
                string line;
                // Lines that don't match are taken and lost, and taking stops at the first match
                // so later lines stay queued for the next Expect.
                while (found == null && lines.TryTake(out line))
                {
                    // Reaching the sentinel fails the test at once rather than waiting for the
                    // timeout.
                    Assert.True(line != null, "connection closed before " + _Start);
                    if (line.StartsWith(_Start)) { found = line; }
                }
                return found != null;
            });
            return found;
        }
        // The client closed the connection.
        public void ExpectClosed()
        {
            bool closed = false;
            Pump(() =>
            {
                string line;
                // Drains every queued line, discarding real ones, until the sentinel has been
                // seen.
                while (lines.TryTake(out line)) { closed = closed || line == null; }
                return closed;
            });
        }
        public void Send(string _Line)
        {
            writer.WriteLine(_Line);
        }
        // Sends a line and waits until the client has handled it.
        public void Handle(string _Line, Func<bool> _Until)
        {
            Send(_Line);
            Pump(_Until);
        }
        public void Drop()
        {
            client.Close();
        }
        public void Register()
        {
            Expect("NICK me");
            Expect("USER ");
            Send(":srv 001 me :Welcome to the test net");
            Expect("JOIN #test");
        }
        // Registers, joins #test and fills its user list with @me, +ann and bob.
        public void JoinTest()
        {
            Register();
            Handle(":me!id@my.host JOIN #test", () => Windows.CheckWindow(Channel));
            // The form answers its own JOIN with MODE and WHO requests; consuming them here lets
            // later Expects start after them.
            Expect("MODE #test");
            Expect("WHO #test");
            // 353 is the names reply, in which '@' and '+' mark op and voice.
            Handle(":srv 353 me = #test :@me +ann bob", () => Form.Channel(Channel).Users.Count == 3);
            Handle(":srv 352 me #test bobid bob.host srv bob H :0 Bob", () => ((ChannelControl.User)Form.Channel(Channel).Users["bob"]).Host == "bob.host");
        }
        // Raises a control's event as a user's key or mouse would, through its On... or Process...
        // method.
        public static object Raise(Control _Control, string _Method, object _e)
        {
            Type type = _Control.GetType();
            // DeclaredOnly ignores inherited members, so the loop climbs from the runtime type to
            // the first class that declares the non-public method itself.
            while (type.GetMethod(_Method, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly) == null)
            {
                type = type.BaseType;
            }
            // The event argument is passed as the single parameter, so it must match that
            // parameter's type: Keys for ProcessDialogKey, KeyEventArgs for OnKeyDown.
            return type.GetMethod(_Method, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly).Invoke(_Control, new object[] { _e });
        }
        public FormWindow Window(string _Name)
        {
            return (FormWindow)Windows.Windows[Windows.GetArrayObjectFromString(_Name)];
        }
        public string Text(string _Window)
        {
            return Windows.GetRichTextBox(_Window).Text;
        }
        public string[] List(string _Window)
        {
            ListBox listBox = Windows.GetListBox(_Window);
            string[] items = new string[listBox.Items.Count];
            listBox.Items.CopyTo(items, 0);
            // Sorted ordinally so assertions don't depend on the list's display order.
            Array.Sort(items, StringComparer.Ordinal);
            return items;
        }
        public void Dispose()
        {
            // A test may already have disposed the form, for example by closing the server window.
            if (!Form.IsDisposed) { Form.Dispose(); }
            client.Close();
            listener.Stop();
            // Moves out of the directory before deleting it; a failed delete is ignored.
            Environment.CurrentDirectory = Path.GetTempPath();
            try { Directory.Delete(Dir, true); } catch (Exception) { }
        }
    }
}
