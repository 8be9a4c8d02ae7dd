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
        private MainForm mainForm;

        public FormWindow(string _Name, MainForm _mainForm, string _Server, int _Port, bool _Reconnect)
        {
            mainForm = _mainForm;
            Name = _Name;
            Server = _Server;
            Port = _Port;
            Reconnect = _Reconnect;
            ShowInTaskbar = false;
        }
        // Enter clicks the AcceptButton, the main form's SendButton. Mono would first make that
        // button, which is not on this window, the active control, and fail.
        protected override bool ProcessDialogKey(Keys keyData)
        {
            if (keyData == Keys.Enter && AcceptButton != null)
            {
                AcceptButton.PerformClick();
                return true;
            }
            return base.ProcessDialogKey(keyData);
        }
        // Mono activates the next window after the active one closes without raising its
        // activation, so the focus is moved on here.
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (!mainForm.Disposing && !mainForm.IsDisposed && mainForm.ActiveMdiChild != null)
            {
                mainForm.windowControl.ChangeFocus(mainForm.ActiveMdiChild, EventArgs.Empty);
            }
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
