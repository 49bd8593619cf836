/*
 * These are xUnit tests that drive MainForm through its internal fields and buttons. Each test
 * gets a fresh temporary folder as its current directory, so the relative Data.dat and
 * RecycleBin.dat paths land there. The helpers write the start files through a separate Guest and
 * build the form. They then type into the fields, press buttons and compare the lists and tables.
 * MessagesWhileMaking closes every form that comes up during construction. Teardown closes the
 * form, restores the directory and deletes the folder.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Wedding_Guest_Tracker
{
    /// <summary>
    /// Each test runs in a fresh temporary folder as the current directory, where the data files live.
    /// </summary>
    public class MainFormTests : IDisposable
    {
        /// <summary>
        /// Restored in Dispose before the folder is deleted.
        /// </summary>
        private readonly String oldDirectory = Directory.GetCurrentDirectory();
        private readonly String folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private MainForm form;

        public MainFormTests()
        {
            Directory.CreateDirectory(folder);
            Directory.SetCurrentDirectory(folder);
        }

        public void Dispose()
        {
            // Runs first, because closing a shown form exports both files into the still-current
            // folder. The form is null when its constructor threw.
            form?.Close();
            Directory.SetCurrentDirectory(oldDirectory);
            Directory.Delete(folder, true);
        }

        private static Guest NewGuest(String surname)
        {
            return new Guest(surname, "Ann", "Bob", "1 Road", "555", "a@b.c", "Yes", 1, 2, "Vase", "Vegetarian");
        }

        /// <summary>
        /// A null skips that table. The recycled guest goes straight into RecycleDB under
        /// DateTime.MinValue, bypassing recycleGuest. Both files are written even when empty.
        /// </summary>
        private static void SavedFiles(Guest normal, Guest recycled)
        {
            Guest db = new Guest();
            if (normal != null)
            {
                db.addGuest(normal);
            }
            if (recycled != null)
            {
                db.RecycleDB.Add(DateTime.MinValue, recycled);
            }
            db.ExportNormalData();
            db.ExportRecycleData();
        }

        // Makes the window while a timer closes each message box that comes up, and returns their captions.
        private static List<String> MessagesWhileMaking(out MainForm made)
        {
            List<String> captions = new List<String>();
            // A Windows Forms timer ticks only while a message loop runs, such as while a box
            // waits. If no box appears, no captions are collected.
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 200 };
            timer.Tick += (sender, e) =>
            {
                foreach (Form box in Application.OpenForms.Cast<Form>().ToArray())
                {
                    captions.Add(box.Text);
                    box.Close();
                }
            };
            timer.Start();
            try
            {
                made = new MainForm();
            }
            finally
            {
                // Stopping in finally keeps the timer from outliving a constructor that throws, as
                // in the locked-file test.
                timer.Stop();
            }
            return captions;
        }

        [Fact]
        public void LoadsBothFilesIntoTheListsAtStart()
        {
            SavedFiles(NewGuest("Smith"), NewGuest("Jones"));

            form = new MainForm();

            Assert.Equal(new[] { "Smith" }, Names(form.guestList));
            Assert.Equal(new[] { "Jones" }, Names(form.recycleList));

            // Files that another program is reading, and lets others only read, still load.
            using (new FileStream("Data.dat", FileMode.Open, FileAccess.Read, FileShare.Read))
            using (new FileStream("RecycleBin.dat", FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                // The open streams allow other readers, so a form that only reads still loads. An
                // empty caption list means no error box came up.
                Assert.Empty(MessagesWhileMaking(out form));
            }
            Assert.Equal(new[] { "Smith" }, Names(form.guestList));
            Assert.Equal(new[] { "Jones" }, Names(form.recycleList));
        }

        [Fact]
        public void FileThatCannotBeOpenedStopsTheStartInsteadOfCountingAsMissing()
        {
            SavedFiles(NewGuest("Smith"), NewGuest("Jones"));

            foreach (String file in new[] { "Data.dat", "RecycleBin.dat" })
            {
                // FileShare.None blocks the form's open. The test expects an IOException rather
                // than an empty list, as if the file were missing.
                using (new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.None))
                {
                    Assert.ThrowsAny<IOException>(() => MessagesWhileMaking(out form));
                }
            }
        }

        [Fact]
        public void SavesBothTablesOnClose()
        {
            SavedFiles(null, null);
            form = new MainForm();
            // The tables are filled directly, with no Redraw. Show is needed because Close on a
            // form without a handle disposes it without raising FormClosing.
            form.database.addGuest(NewGuest("Smith"));
            form.database.RecycleDB.Add(DateTime.MinValue, NewGuest("Jones"));

            form.Show();
            form.Close();

            Guest db = new Guest();
            db.ImportNormalData();
            db.ImportRecycleData();
            Assert.Equal(new[] { "Smith" }, Names(db.GuestDB));
            Assert.Equal(new[] { "Jones" }, Names(db.RecycleDB));
        }

        [Fact]
        public void DamagedOrForeignDataFileShowsItsMessageAndLeavesTheListEmpty()
        {
            // Only Data.dat exists here, so the single expected caption also shows that a missing
            // RecycleBin.dat brings up no box.
            File.WriteAllBytes("Data.dat", new byte[] { 1, 2, 3, 4 });
            Assert.Equal(new[] { "Data.dat File Corrupted" }, MessagesWhileMaking(out form));
            Assert.Empty(form.guestList.Items);

            // This is a valid serialized stream of the wrong shape, which must give the same
            // message as raw bytes.
            Hashtable foreign = new Hashtable { { DateTime.Now, new StringCollection() } };
            using (FileStream s = new FileStream("Data.dat", FileMode.Create))
            {
                new BinaryFormatter().Serialize(s, foreign);
            }
            Assert.Equal(new[] { "Data.dat File Corrupted" }, MessagesWhileMaking(out form));
            Assert.Empty(form.guestList.Items);
        }

        private static String[] Names(ListView list)
        {
            // Names are sorted because table order is not insertion order.
            return list.Items.Cast<ListViewItem>().Select(row => row.Text).OrderBy(n => n).ToArray();
        }

        private static String[] Names(Hashtable table)
        {
            return table.Values.Cast<Guest>().Select(g => g.Surname).OrderBy(n => n).ToArray();
        }

        private static ListViewItem Row(ListView list, String surname)
        {
            // Single throws unless exactly one row has that surname.
            return list.Items.Cast<ListViewItem>().Single(row => row.Text == surname);
        }

        private void ShownForm()
        {
            // Empty saved files, so the form starts with no guests.
            SavedFiles(null, null);
            form = new MainForm();
            form.Show();
        }

        // Types a guest into the fields, the number of guests as text, as a user does, and presses Add.
        private void Add(String surname, String guests)
        {
            form.surname.Text = surname;
            form.firstName1.Text = "Ann";
            form.phone.Text = "555";
            form.rsvp.SelectedItem = "Yes";
            // Text is set rather than Value, so the NumberBox path is exercised.
            form.numGuests.Text = guests;
            form.addButton.PerformClick();
            Thread.Sleep(20);
        }

        [Fact]
        public void AddPutsTheTypedGuestInTheListAndTable()
        {
            ShownForm();

            Add("Smith", "4");
            Add("Jones", "5");

            Assert.Equal(new[] { "Jones", "Smith" }, Names(form.guestList));
            // Fields that were not typed stay empty, and numChildren keeps its default of 0, which
            // shows as "0".
            Assert.Equal(new[] { "Smith", "Ann", "", "", "555", "", "Yes", "0", "4", "", "" },
                Row(form.guestList, "Smith").SubItems.Cast<ListViewItem.ListViewSubItem>().Select(cell => cell.Text));
            // Sorting by surname gives Jones then Smith, so the counts are 5 and 4.
            Assert.Equal(new[] { 5, 4 }, form.database.GuestDB.Values.Cast<Guest>().OrderBy(g => g.Surname).Select(g => g.NumGuests));
        }

        [Fact]
        public void EditChangesTheSelectedGuest()
        {
            ShownForm();
            Add("Smith", "2");
            // The surname is cleared so the next check proves that selecting the row filled the
            // fields.
            form.surname.Text = "";

            Row(form.guestList, "Smith").Selected = true;
            Assert.Equal("Smith", form.surname.Text);
            form.phone.Text = "777";
            form.rsvp.SelectedItem = "No";
            form.editButton.PerformClick();

            // Single shows that the edit replaced the guest rather than adding one.
            Guest stored = Assert.Single(form.database.GuestDB.Values.Cast<Guest>());
            Assert.Equal(new[] { "Smith", "777", "No" }, new[] { stored.Surname, stored.Phone, stored.RSVP });
            // Cell 4 is Phone.
            Assert.Equal("777", Row(form.guestList, "Smith").SubItems[4].Text);
        }

        [Fact]
        public void RecycleMovesTheSelectedGuestToTheBin()
        {
            ShownForm();
            Add("Smith", "2");
            Add("Jones", "2");

            Row(form.guestList, "Jones").Selected = true;
            form.recycleButton.PerformClick();

            Assert.Equal(new[] { "Smith" }, Names(form.guestList));
            Assert.Equal(new[] { "Jones" }, Names(form.recycleList));
            Assert.Equal(new[] { "Smith" }, Names(form.database.GuestDB));
            Assert.Equal(new[] { "Jones" }, Names(form.database.RecycleDB));
        }

        [Fact]
        public void DeleteRemovesTheSelectedGuestFromTheBin()
        {
            ShownForm();
            Add("Smith", "2");
            Row(form.guestList, "Smith").Selected = true;
            form.recycleButton.PerformClick();

            Row(form.recycleList, "Smith").Selected = true;
            form.deleteButton.PerformClick();

            Assert.Empty(form.recycleList.Items);
            Assert.Empty(form.database.RecycleDB);
        }

        [Fact]
        public void ButtonsDoNothingWithNoRowSelected()
        {
            ShownForm();
            Add("Smith", "2");
            // The fields no longer match any row, and with nothing selected every button must
            // leave both tables unchanged.
            form.surname.Text = "Jones";

            form.editButton.PerformClick();
            form.recycleButton.PerformClick();
            form.deleteButton.PerformClick();

            Assert.Equal(new[] { "Smith" }, Names(form.guestList));
            Assert.Equal(new[] { "Smith" }, Names(form.database.GuestDB));
            Assert.Empty(form.database.RecycleDB);
        }
    }
}
