/*
 * A user control holding one label that fills it, with 10 pixels of padding and 9-point sans-serif
 * text. The text tells how to add stations, where the video source is set and what the Smart
 * Client side panel does. It starts at 500 by 300, and ManagementClientForm docks it to fill its
 * panel.
 */
using System.Drawing;
using System.Windows.Forms;

namespace IonSdsPlugin.Admin
{
    /// <summary>
    /// The page shown for the plug-in's top node in the Management Client.
    /// </summary>
    public class HelpPage : UserControl
    {
        public HelpPage()
        {
            var label = new Label()
            {
                Dock = DockStyle.Fill,
                Padding = new Padding(10),
                Font = new Font(FontFamily.GenericSansSerif, 9f),
                Text = "ALTETIX Secure Display Station plug-in\r\n\r\n" +
                       "Add each ALTETIX Secure Display Station (SDS) under this node, with its address and credentials, " +
                       "and use Test Connection to read its model, serial number, firmware and display outputs.\r\n\r\n" +
                       "Set the video source of the stations (Milestone Open Network Bridge or Imaging Server) under " +
                       "Tools > Options > ALTETIX.\r\n\r\n" +
                       "In the Smart Client, the ALTETIX side panel sends the selected view to a display output of a station."
            };
            Controls.Add(label);
            Size = new Size(500, 300);
        }
    }
}
