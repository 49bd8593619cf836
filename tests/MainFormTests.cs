using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;
using Xunit;

namespace Wedding_Guest_Tracker
{
    /// <summary>
    /// Each test runs in a fresh temporary folder as the current directory, where the data files live.
    /// </summary>
    public class MainFormTests : IDisposable
    {
        private readonly String oldDirectory = Directory.GetCurrentDirectory();
        private readonly String folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public MainFormTests()
        {
            Directory.CreateDirectory(folder);
            Directory.SetCurrentDirectory(folder);
        }

        public void Dispose()
        {
            Directory.SetCurrentDirectory(oldDirectory);
            Directory.Delete(folder, true);
        }

        private static Guest NewGuest(String surname)
        {
            return new Guest(surname, "Ann", "Bob", "1 Road", "555", "a@b.c", "Yes", 1, 2, "Vase", "Vegetarian");
        }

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
        private static List<String> MessagesWhileMaking(out MainForm form)
        {
            List<String> captions = new List<String>();
            Timer timer = new Timer { Interval = 200 };
            timer.Tick += (sender, e) =>
            {
                foreach (Form box in new List<Form>(Application.OpenForms.Cast<Form>()))
                {
                    captions.Add(box.Text);
                    box.Close();
                }
            };
            timer.Start();
            form = new MainForm();
            timer.Stop();
            return captions;
        }

        [Fact]
        public void LoadsBothFilesIntoTheListsAtStart()
        {
            SavedFiles(NewGuest("Smith"), NewGuest("Jones"));

            MainForm form = new MainForm();

            Assert.Equal("Smith", Assert.Single(form.guestList.Items.Cast<ListViewItem>()).Text);
            ListViewItem binned = Assert.Single(form.recycleList.Items.Cast<ListViewItem>());
            Assert.Equal(new[] { "Jones", "Ann", "Bob", "1 Road", "555", "a@b.c", "Yes", "1", "2", "Vase", "Vegetarian" },
                binned.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text));
        }

        [Fact]
        public void SavesBothTablesOnClose()
        {
            SavedFiles(null, null);
            MainForm form = new MainForm();
            form.database.addGuest(NewGuest("Smith"));
            form.database.RecycleDB.Add(DateTime.MinValue, NewGuest("Jones"));

            form.Show();
            form.Close();

            Guest db = new Guest();
            db.ImportNormalData();
            db.ImportRecycleData();
            Assert.Equal("Smith", Assert.Single(db.GuestDB.Values.Cast<Guest>()).Surname);
            Assert.Equal("Jones", Assert.Single(db.RecycleDB.Values.Cast<Guest>()).Surname);
        }

        [Fact]
        public void DamagedOrForeignDataFileShowsItsMessageAndLeavesTheListEmpty()
        {
            File.WriteAllBytes("Data.dat", new byte[] { 1, 2, 3, 4 });
            MainForm form;
            Assert.Equal(new[] { "Data.dat File Corrupted" }, MessagesWhileMaking(out form));
            Assert.Empty(form.guestList.Items);

            Hashtable foreign = new Hashtable { { DateTime.Now, new StringCollection() } };
            using (FileStream s = new FileStream("Data.dat", FileMode.Create))
            {
                new BinaryFormatter().Serialize(s, foreign);
            }
            Assert.Equal(new[] { "Data.dat File Corrupted" }, MessagesWhileMaking(out form));
            Assert.Empty(form.guestList.Items);
        }
    }
}
