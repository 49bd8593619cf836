/*
 * Builds the window for entering, listing and binning guests, all backed by one Guest object that
 * also holds the GuestDB and RecycleDB tables. The constructor lays out two lists that share
 * eleven columns, a column of labelled fields and four buttons, then imports both tables and draws
 * them. Row, FromRow and FromFields all rely on the order of details, so adding a field means
 * changing all three. Each button handler turns the selected row back into a Guest and looks up
 * the stored match. It runs its job on that guest, and Redraw rebuilds both lists from the tables.
 * Closing the window exports both tables.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Wedding_Guest_Tracker
{
    /// <summary>
    /// The main window: the guest list and the recycle bin of one Guest instance's tables, the fields of
    /// one guest and the buttons of the guest jobs.
    /// </summary>
    internal class MainForm : Form
    {
        /// <summary>
        /// Both the column headers and the field labels come from this array. Its order is the cell
        /// order in Row and FromRow, and indexes 7 and 8 hold the two counts that are parsed as
        /// Int32.
        /// </summary>
        private static readonly String[] details = { "Surname", "First Name 1", "First Name 2", "Address", "Phone", "Email", "RSVP", "Children", "Guests", "Gifts", "Other Information" };

        /// <summary>
        /// Beyond being a single guest, this instance owns the two tables that Redraw shows and
        /// that closing saves.
        /// </summary>
        internal Guest database = new Guest();
        internal ListView guestList = new ListView(), recycleList = new ListView();
        internal TextBox surname = new TextBox(), firstName1 = new TextBox(), firstName2 = new TextBox(), address = new TextBox(),
            phone = new TextBox(), email = new TextBox(), gifts = new TextBox(), otherInformation = new TextBox();
        internal ComboBox rsvp = new ComboBox();
        /// <summary>
        /// These are NumberBox instances, so typed text is taken up even when it matches text the
        /// control wrote itself.
        /// </summary>
        internal NumericUpDown numChildren = new NumberBox(), numGuests = new NumberBox();
        internal Button addButton = new Button { Text = "Add" }, editButton = new Button { Text = "Edit" },
            recycleButton = new Button { Text = "Recycle" }, deleteButton = new Button { Text = "Delete" };

        public MainForm()
        {
            Text = "Guests";
            ClientSize = new Size(1060, 600);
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
            // Must keep the same order as details, because field i is paired with label i by
            // index.
            Control[] fields = { surname, firstName1, firstName2, address, phone, email, rsvp, numChildren, numGuests, gifts, otherInformation };
            for (int i = 0; i < fields.Length; i++)
            {
                // Rows are 30 pixels apart, and labels sit 3 pixels lower so their text lines up
                // with the field. For example, field 10 is placed at y = 330.
                Controls.Add(new Label { Text = details[i], Location = new Point(760, 33 + i * 30), AutoSize = true });
                fields[i].SetBounds(880, 30 + i * 30, 170, 23);
                Controls.Add(fields[i]);
            }
            rsvp.DropDownStyle = ComboBoxStyle.DropDownList;
            rsvp.Items.AddRange(Enum.GetNames(typeof(Guest.enumRSVP)));
            rsvp.SelectedItem = Guest.enumRSVP.Unknown.ToString();
            // NumericUpDown starts with a Maximum of 100. Raising it lets ShowGuest set any stored
            // count without Value throwing, and keeps the (Int32) casts in FromFields in range.
            // Minimum stays at its default of 0.
            numChildren.Maximum = numGuests.Maximum = Int32.MaxValue;
            Button[] buttons = { addButton, editButton, recycleButton, deleteButton };
            for (int i = 0; i < buttons.Length; i++)
            {
                // The buttons start at x 760 and are 73 pixels apart, giving 760, 833, 906 and
                // 979.
                buttons[i].SetBounds(760 + i * 73, 370, 68, 26);
                Controls.Add(buttons[i]);
            }

            // Only the guest list fills the fields on selection. A change that leaves nothing
            // selected, such as clearing in Redraw, keeps the fields as they are.
            guestList.SelectedIndexChanged += (sender, e) =>
            {
                if (guestList.SelectedItems.Count > 0)
                {
                    ShowGuest(FromRow(guestList.SelectedItems[0]));
                }
            };
            addButton.Click += (sender, e) =>
            {
                database.addGuest(FromFields());
                Redraw();
            };
            // The selected row only finds the stored guest. The new values come from the fields,
            // so changes typed after selecting are what get saved.
            editButton.Click += (sender, e) => WithSelected(guestList, database.searchNormalGuests, guest => database.editGuest(guest, FromFields()));
            recycleButton.Click += (sender, e) => WithSelected(guestList, database.searchNormalGuests, database.recycleGuest);
            // Delete acts on the bin's selection, not the guest list's.
            deleteButton.Click += (sender, e) => WithSelected(recycleList, database.searchRecycledGuests, database.deleteGuest);
            // The tables are written only here, so nothing reaches disk between changes.
            FormClosing += (sender, e) =>
            {
                database.ExportNormalData();
                database.ExportRecycleData();
            };

            // The tests expect a file locked against reading to stop construction with an
            // IOException. They expect a damaged Data.dat to show a message and leave the list
            // empty.
            database.ImportNormalData();
            database.ImportRecycleData();
            Redraw();
        }

        // Finds the stored guest that matches the selected row and hands it to the job. Nothing happens
        // when no row is selected or no stored guest matches.
        private void WithSelected(ListView list, Func<Guest, Guest> search, Action<Guest> job)
        {
            // A row holds no key, so it is rebuilt into a Guest and matched against the table by
            // search. Only the first selected row is used.
            Guest guest = list.SelectedItems.Count == 0 ? null : search(FromRow(list.SelectedItems[0]));
            if (guest != null)
            {
                job(guest);
                Redraw();
            }
        }

        /// <summary>
        /// rsvp.Text is the selected enum name. The decimal counts are cast straight to Int32.
        /// </summary>
        private Guest FromFields()
        {
            return new Guest(surname.Text, firstName1.Text, firstName2.Text, address.Text, phone.Text, email.Text, rsvp.Text,
                (Int32)numChildren.Value, (Int32)numGuests.Value, gifts.Text, otherInformation.Text);
        }

        private void ShowGuest(Guest g)
        {
            surname.Text = g.Surname;
            firstName1.Text = g.FirstName1;
            firstName2.Text = g.FirstName2;
            address.Text = g.Address;
            phone.Text = g.Phone;
            email.Text = g.Email;
            rsvp.SelectedItem = g.RSVP;
            numChildren.Value = g.NumChildren;
            numGuests.Value = g.NumGuests;
            gifts.Text = g.Gifts;
            otherInformation.Text = g.AuxillaryInformation;
        }

        /// <summary>
        /// This assumes the columns are in details order. Cells 7 and 8 were written by Row with
        /// ToString, so "2" parses back to 2.
        /// </summary>
        private static Guest FromRow(ListViewItem row)
        {
            Func<Int32, String> cell = i => row.SubItems[i].Text;
            return new Guest(cell(0), cell(1), cell(2), cell(3), cell(4), cell(5), cell(6), Int32.Parse(cell(7)), Int32.Parse(cell(8)), cell(9), cell(10));
        }

        /// <summary>
        /// Both lists are rebuilt from scratch, so any selection is lost after each job. Rows
        /// appear in table enumeration order, not in the order they were added.
        /// </summary>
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
            // The first string becomes the item's Text, which is the surname. The tests find rows
            // by it.
            return new ListViewItem(new String[] { g.Surname, g.FirstName1, g.FirstName2, g.Address, g.Phone, g.Email, g.RSVP,
                g.NumChildren.ToString(), g.NumGuests.ToString(), g.Gifts, g.AuxillaryInformation });
        }

        /// <summary>
        /// Mono's NumericUpDown misses a user's change of its text when it has just rewritten the same
        /// text itself, and keeps its old Value. Here every change of the text counts as the user's.
        /// </summary>
        private sealed class NumberBox : NumericUpDown
        {
            protected override void OnTextChanged(EventArgs e)
            {
                // Set before the base call so the base class treats the new text as a user edit
                // and parses it into Value.
                UserEdit = true;
                base.OnTextChanged(e);
            }
        }
    }
}
