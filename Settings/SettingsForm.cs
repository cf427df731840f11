/*
 * Shows six labelled text boxes, one per client and field, and on Save writes them as an XML
 * settings file in the executable's directory, then closes the form, which ends the program
 * started in Main.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;

namespace Settings
{
    // The settings program that FTR starts when Settings.xml is missing: it writes that file beside itself.
    public class SettingsForm : Form
    {
        /// <summary>
        /// Box i belongs to client i / 3 and field i % 3, so the six boxes must equal
        /// Clients.Length times Fields.Length.
        /// </summary>
        static readonly string[] Clients = { "uTorrent", "BitTorrent" };
        static readonly string[] Fields = { "username", "password", "address" };
        readonly TextBox[] boxes = new TextBox[6];

        public SettingsForm()
        {
            for (int i = 0; i < boxes.Length; i++)
            {
                // Each label sits 3 pixels lower than its box so the texts line up; i = 4 gives
                // "BitTorrent password" at Top 133.
                Controls.Add(new Label { Text = Clients[i / 3] + " " + Fields[i % 3], Left = 10, Top = 13 + 30 * i, Width = 120 });
                Controls.Add(boxes[i] = new TextBox { Left = 130, Top = 10 + 30 * i, Width = 140 });
            }
            // Top 190 is below the last row, whose box starts at 10 + 30 * 5 = 160.
            var save = new Button { Text = "Save", Left = 130, Top = 190 };
            save.Click += Save;
            Controls.Add(save);
        }

        void Save(object sender, EventArgs e)
        {
            var root = new XElement("settings");
            for (int c = 0; c < Clients.Length; c++)
            {
                // Elements are named "utorrent" and "bittorrent"; child i of client c reads box 3
                // * c + i, so BitTorrent's address comes from box 5.
                root.Add(new XElement(Clients[c].ToLower(), Fields.Select((field, i) => new XElement(field, boxes[3 * c + i].Text))));
            }
            // Uses the executable's directory, not the working directory, and overwrites any
            // existing file.
            root.Save(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Settings.xml"));
            // Closing the only form ends Application.Run, so one Save ends the program.
            Close();
        }

        [STAThread]
        static void Main()
        {
            Application.Run(new SettingsForm());
        }
    }
}
