using System;
using System.Windows.Forms;

namespace ZensaLix
{
    /// <summary>
    /// A server, channel or query window. Name is the lookup key WindowControl uses.
    /// </summary>
    public class FormWindow : Form
    {
        public bool isActive = true;
        public bool isConnected = false;
        public bool isFlashing = false;
        public bool Reconnect;
        public string NewName = "";
        public string Server;
        public int Port;

        public FormWindow(string _Name, MainForm _mainForm, string _Server, int _Port, bool _Reconnect)
        {
            Name = _Name;
            Server = _Server;
            Port = _Port;
            Reconnect = _Reconnect;
            ShowInTaskbar = false;
        }
        // Mono keeps its MDI handlers on a window taken out of the main window (Dock), and they
        // fail when it moves.
        protected override void OnLocationChanged(EventArgs e)
        {
            if (IsMdiChild)
            {
                base.OnLocationChanged(e);
            }
        }
    }
}
