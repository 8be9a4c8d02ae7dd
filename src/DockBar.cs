/*
 * Keeps the dock bar's buttons in step with the windows. Add builds a button and its window menu,
 * then inserts it after the last item that belongs to the same server. Remove, ChangeText, Rename
 * and ChangeFocus find that button again by the window name. The item name, the label name and the
 * menu item names all carry that window name, and the last "¦"-separated part of it is read as the
 * server. Rename therefore changes all three together, so that later lookups and the WindowControl
 * menu handlers still find the window.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ZensaLix
{
    /// <summary>
    /// A button per window in mainForm.toolStrip1: a Label in a ToolStripControlHost, both named
    /// by the window name. A server's buttons stand together. The Label stands in a Panel, whose
    /// ForeColor it takes: Mono draws no Label placed on a ToolStrip itself, and sizes it short.
    /// </summary>
    public class DockBar
    {
        private MainForm mainForm;

        public DockBar(MainForm _mainForm)
        {
            mainForm = _mainForm;
        }
        public void Add(string _Name, string _Server, string _Text)
        {
            Label label = new Label();
            label.Name = _Name;
            label.Text = _Text;
            label.AutoSize = true;
            label.Padding = new Padding(2, 2, 10, 2);
            label.MouseClick += mainForm.windowControl.ChangeWindow;

            MenuItem restore = new MenuItem("Restore", mainForm.windowControl.Menu_RestoreWindow);
            MenuItem minimize = new MenuItem("Minimize", mainForm.windowControl.Menu_MinimizeWindow);
            MenuItem maximize = new MenuItem("Maximize", mainForm.windowControl.Menu_MaximizeWindow);
            MenuItem next = new MenuItem("Next", mainForm.windowControl.Menu_NextWindow);
            MenuItem previous = new MenuItem("Previous", mainForm.windowControl.Menu_PreviousWindow);
            MenuItem close = new MenuItem("Close", mainForm.windowControl.Menu_CloseWindow);
            MenuItem dock = new MenuItem("Dock", mainForm.windowControl.Menu_DockWindow);
            label.ContextMenu = new ContextMenu(new MenuItem[] { restore, minimize, maximize, next, previous, close, dock });
            // The menu has to be attached before this call, because SetMenuNames walks the label's
            // ContextMenu items.
            SetMenuNames(label, _Name);

            Panel panel = new Panel();
            panel.AutoSize = true;
            panel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            panel.Controls.Add(label);
            ToolStripControlHost host = new ToolStripControlHost(panel);
            host.Name = _Name;
            // Colors is filled by MainForm.LoadConfig from the CONF_colors setting, so entry 23
            // comes from the settings file.
            host.ForeColor = (Color)mainForm.Colors[23];
            // After the last button of the same server
            int index = mainForm.toolStrip1.Items.Count;
            // Both sides are lowercased. For example, with items "irc.a", "#x¦irc.a" and "irc.b",
            // adding a window for irc.a gives index 2, which places it before irc.b. With no
            // match, index stays at Count and the button goes at the end.
            for (int i = 0; i < mainForm.toolStrip1.Items.Count; i++)
            {
                string[] elements = mainForm.toolStrip1.Items[i].Name.ToLower().Split('¦');
                if (elements[elements.Length - 1] == _Server.ToLower())
                {
                    index = i + 1;
                }
            }
            mainForm.toolStrip1.Items.Insert(index, host);
        }
        public void Remove(string _Name)
        {
            if (mainForm.toolStrip1.Items.ContainsKey(_Name))
            {
                ToolStripItem item = mainForm.toolStrip1.Items[_Name];
                mainForm.toolStrip1.Items.Remove(item);
                item.Dispose();
            }
        }
        public void ChangeText(string _Name, string _Text)
        {
            // The panel's first control is the label made in Add. Its AutoSize lets the button
            // grow or shrink with the new text.
            if (mainForm.toolStrip1.Items.ContainsKey(_Name))
            {
                ((ToolStripControlHost)mainForm.toolStrip1.Items[_Name]).Control.Controls[0].Text = _Text;
            }
        }
        public void Rename(string _Name, string _NewName)
        {
            if (mainForm.toolStrip1.Items.ContainsKey(_Name))
            {
                // The host name is used by Remove, ChangeText and the server grouping in Add. The
                // label name and the menu item names are used by the click and menu handlers. If
                // any one kept the old name, later actions would miss the window.
                ToolStripControlHost host = (ToolStripControlHost)mainForm.toolStrip1.Items[_Name];
                host.Name = _NewName;
                host.Control.Controls[0].Name = _NewName;
                SetMenuNames(host.Control.Controls[0], _NewName);
            }
        }
        /// <summary>
        /// The focused window's button gets a border.
        /// </summary>
        public void ChangeFocus(string _Name)
        {
            // Every hosted button is set, so the border leaves the previously focused one. The
            // names are compared without case.
            foreach (ToolStripItem item in mainForm.toolStrip1.Items)
            {
                ToolStripControlHost host = item as ToolStripControlHost;
                if (host != null)
                {
                    ((Label)host.Control.Controls[0]).BorderStyle = (item.Name.ToLower() == _Name.ToLower()) ? BorderStyle.FixedSingle : BorderStyle.None;
                }
            }
        }
        // The window menu's items carry the window name for WindowControl's Menu_ handlers.
        private void SetMenuNames(Control _Label, string _Name)
        {
            foreach (MenuItem item in _Label.ContextMenu.MenuItems)
            {
                item.Name = _Name;
            }
        }
    }
}
