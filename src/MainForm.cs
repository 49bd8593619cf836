using System;
using System.Drawing;
using System.Windows.Forms;

namespace Wedding_Guest_Tracker
{
    /// <summary>
    /// The main window: the guest list and the recycle bin of one Guest instance's tables.
    /// </summary>
    internal class MainForm : Form
    {
        private static readonly String[] details = { "Surname", "First Name 1", "First Name 2", "Address", "Phone", "Email", "RSVP", "Children", "Guests", "Gifts", "Other Information" };

        internal Guest database = new Guest();
        internal ListView guestList = new ListView(), recycleList = new ListView();

        public MainForm()
        {
            Text = "Guests";
            ClientSize = new Size(760, 600);
            guestList.SetBounds(10, 30, 740, 320);
            recycleList.SetBounds(10, 380, 740, 210);
            Controls.Add(new Label { Text = "Guest list", Location = new Point(10, 10), AutoSize = true });
            Controls.Add(new Label { Text = "Recycle bin", Location = new Point(10, 360), AutoSize = true });
            foreach (ListView list in new ListView[] { guestList, recycleList })
            {
                list.View = View.Details;
                list.FullRowSelect = true;
                list.HideSelection = false;
                foreach (String detail in details)
                {
                    list.Columns.Add(detail, 70);
                }
                Controls.Add(list);
            }
            FormClosing += (sender, e) =>
            {
                database.ExportNormalData();
                database.ExportRecycleData();
            };

            database.ImportNormalData();
            database.ImportRecycleData();
            Redraw();
        }

        private void Redraw()
        {
            guestList.Items.Clear();
            recycleList.Items.Clear();
            foreach (Guest guest in database.GuestDB.Values)
            {
                guestList.Items.Add(Row(guest));
            }
            foreach (Guest guest in database.RecycleDB.Values)
            {
                recycleList.Items.Add(Row(guest));
            }
        }

        private static ListViewItem Row(Guest g)
        {
            return new ListViewItem(new String[] { g.Surname, g.FirstName1, g.FirstName2, g.Address, g.Phone, g.Email, g.RSVP,
                g.NumChildren.ToString(), g.NumGuests.ToString(), g.Gifts, g.AuxillaryInformation });
        }
    }
}
