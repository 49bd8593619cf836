/*
 * Guest holds one guest's record, and an instance of it also serves as the store for two
 * Hashtables keyed by the DateTime at which each guest was added: GuestDB for current guests and
 * RecycleDB for recycled ones. addGuest fills GuestDB, recycleGuest moves an entry with its key
 * into RecycleDB, and deleteGuest drops it from RecycleDB. editGuest, recycleGuest and deleteGuest
 * match by reference, so callers first obtain the stored instance from a search method. The Import
 * methods replace each table from Data.dat or RecycleBin.dat, and the Export methods truncate and
 * rewrite those files, so an export run before its import replaces the saved data with whatever is
 * in memory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Collections;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization;

namespace Wedding_Guest_Tracker
{
    /// <summary>
    /// BinaryFormatter refuses types without this attribute, and every Guest stored in the tables
    /// is written out; because GuestDB and RecycleDB are ordinary public fields, each stored Guest
    /// also carries and serializes its own pair of tables.
    /// </summary>
    [Serializable()]
    class Guest
    {
        // ---------- Guest Database class ------

        public enum enumRSVP { Yes, No, Unknown };
        private String surname, firstName1, firstName2, address, phone, email, rsvp, gifts, auxillaryinformation;
        private Int32 numchildren, numguests;

        public String Surname
        {
            set { surname = value; }
            get { return surname; }
        }
        public string FirstName1
        {
            set { firstName1 = value; }
            get { return firstName1; }
        }
        public string FirstName2
        {
            set { firstName2 = value; }
            get { return firstName2; }
        }
        public string Address
        {
            set { address = value; }
            get { return address; }
        }
        public string Phone
        {
            set { phone = value; }
            get { return phone; }
        }
        public string Email
        {
            set { email = value; }
            get { return email; }
        }
        public string RSVP
        {
            set { rsvp = value; }
            get { return rsvp; }
        }
        public Int32 NumChildren
        {
            set { numchildren = value; }
            get { return numchildren; }
        }
        public Int32 NumGuests
        {
            set { numguests = value; }
            get { return numguests; }
        }
        public string Gifts
        {
            set { gifts = value; }
            get { return gifts; }
        }
        public string AuxillaryInformation
        {
            set { auxillaryinformation = value; }
            get { return auxillaryinformation; }
        }

        /// <summary>
        /// Keys come from DateTime.Now in addGuest; Hashtable.Add throws ArgumentException when a
        /// key already exists, so two adds that read the same clock value fail on the second one.
        /// </summary>
        public Hashtable GuestDB = new Hashtable();
        public Hashtable RecycleDB = new Hashtable();

        public Guest() { }

        public Guest ( String Surname, String FirstName1, String FirstName2, String Address, String Phone, String Email, String RSVP, Int32 NumChildren, Int32
            NumGuests, String Gifts, String AuxillaryInformation )
        {
            surname = Surname;
            firstName1 = FirstName1;
            firstName2 = FirstName2;
            address = Address;
            phone = Phone;
            email = Email;
            rsvp = RSVP;
            numchildren = NumChildren;
            numguests = NumGuests;
            gifts = Gifts;
            auxillaryinformation = AuxillaryInformation;
        }

        /// <summary>
        /// The key only records when the guest was added; lookups never use it and scan the values
        /// instead.
        /// </summary>
        public void addGuest( Guest newGuest)
        {
            GuestDB.Add( DateTime.Now, newGuest);
        }

        /// <summary>
        /// Compares with ==, which for this class is reference equality, then copies every field of
        /// newGuest onto the stored object in place, so its key and its position in GuestDB stay
        /// the same. If oldGuest is not stored in GuestDB, nothing changes.
        /// </summary>
        public void editGuest( Guest oldGuest, Guest newGuest)
        {
            foreach (DictionaryEntry g in GuestDB)
            {
                Guest guest = (Guest)(g.Value);

                if (guest == oldGuest)
                {
                    guest.Surname = newGuest.Surname;
                    guest.FirstName1 = newGuest.FirstName1;
                    guest.FirstName2 = newGuest.FirstName2;
                    guest.Address = newGuest.Address;
                    guest.Phone = newGuest.Phone;
                    guest.Email = newGuest.Email;
                    guest.RSVP = newGuest.RSVP;
                    guest.NumChildren = newGuest.NumChildren;
                    guest.NumGuests = newGuest.NumGuests;
                    guest.Gifts = newGuest.Gifts;
                    guest.AuxillaryInformation = newGuest.AuxillaryInformation;
                    return;
                }
            }

        }

        /// <summary>
        /// The same DateTime key is reused in RecycleDB, so a recycled guest keeps its original
        /// timestamp.
        /// </summary>
        public void recycleGuest( Guest recycleguest)
        {
            foreach (DictionaryEntry g in GuestDB)
            {
                Guest guest = (Guest)(g.Value);

                if (guest == recycleguest)
                {
                    // GuestDB is changed while it is being enumerated, so the return right after
                    // this is required: advancing the Hashtable enumerator after a Remove throws
                    // InvalidOperationException. g is a copied struct, so its Key and Value stay
                    // usable after the Remove.
                    GuestDB.Remove(g.Key);
                    RecycleDB.Add(g.Key, g.Value);
                    return;
                }

            }
        }

        /// <summary>
        /// Searches only RecycleDB, so a guest must be recycled before it can be deleted; the
        /// removal is permanent once the recycle bin is exported.
        /// </summary>
        public void deleteGuest( Guest deleteguest)
        {
            foreach (DictionaryEntry g in RecycleDB)
            {
                Guest guest = (Guest)(g.Value);

                if (guest == deleteguest)
                {
                    RecycleDB.Remove(g.Key);
                    return;
                }
            }
        }

        /// <summary>
        /// Finds a stored instance whose field values all equal those of selectedGuest; string ==
        /// compares contents, so a copy built from on-screen values will match. Hashtable order is
        /// unspecified, so when two entries are identical either one may be returned. Returns null
        /// when nothing matches, and throws NullReferenceException if selectedGuest is null.
        /// </summary>
        public Guest searchNormalGuests( Guest selectedGuest)
        {
            foreach (DictionaryEntry g in GuestDB)
            {
                Guest guest = (Guest)(g.Value);

                if (guest.Surname == selectedGuest.Surname && guest.FirstName1 == selectedGuest.FirstName1 && guest.FirstName2 == selectedGuest.FirstName2 &&
                    guest.Address == selectedGuest.Address && guest.Phone == selectedGuest.Phone && guest.Email == selectedGuest.Email && guest.RSVP == selectedGuest.RSVP &&
                    guest.NumChildren == selectedGuest.NumChildren && guest.NumGuests == selectedGuest.NumGuests && guest.Gifts == selectedGuest.Gifts && guest.AuxillaryInformation == selectedGuest.AuxillaryInformation)
                {
                    return guest;
                }

            }
            return null;
        }

        /// <summary>
        /// Same field-by-field match as searchNormalGuests, run over RecycleDB instead.
        /// </summary>
        public Guest searchRecycledGuests(Guest selectedGuest)
        {
            foreach (DictionaryEntry g in RecycleDB)
            {
                Guest guest = (Guest)(g.Value);

                if (guest.Surname == selectedGuest.Surname && guest.FirstName1 == selectedGuest.FirstName1 && guest.FirstName2 == selectedGuest.FirstName2 &&
                    guest.Address == selectedGuest.Address && guest.Phone == selectedGuest.Phone && guest.Email == selectedGuest.Email && guest.RSVP == selectedGuest.RSVP &&
                    guest.NumChildren == selectedGuest.NumChildren && guest.NumGuests == selectedGuest.NumGuests && guest.Gifts == selectedGuest.Gifts && guest.AuxillaryInformation == selectedGuest.AuxillaryInformation)
                {
                    return guest;
                }
            }
            return null;
        }

        //----------------------- SERIALIZATION --------------------------

        // Only types from the core library and this program may be read back from the data files.
        private sealed class GuestDataBinder : SerializationBinder
        {
            /// <summary>
            /// Takes the simple name from the full assembly name, e.g. "mscorlib" from "mscorlib,
            /// Version=…", and accepts only the core library, which holds Hashtable, DateTime and
            /// String, or this program's assembly, which holds Guest.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                string name = new System.Reflection.AssemblyName(assemblyName).Name;
                if (name != typeof(object).Assembly.GetName().Name && name != typeof(Guest).Assembly.GetName().Name)
                {
                    throw new SerializationException("Unexpected type in data file: " + typeName);
                }
                return Type.GetType(typeName + ", " + assemblyName);
            }
        }

        public void ImportNormalData()
        {
            FileStream s;

            try
            {
                // This is a relative path, so it resolves against the current working directory.
                // The file is only read here, so a read-only file opens. Only a missing file leaves
                // GuestDB as it was; any other failure to open it reaches the caller, so that the
                // next export cannot overwrite a file that is there.
                s = new FileStream("Data.dat", FileMode.Open, FileAccess.Read);
            }
            catch (FileNotFoundException)
            {
                MessageBox.Show("Could not find the data file" + Environment.NewLine + Environment.NewLine + "If this is the first time running this program, a new data file will be created."
                    + Environment.NewLine + Environment.NewLine + "If not, please relocate the Data.dat file to the same folder as the program is installed to.", "Could not find data file", 
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            BinaryFormatter bin = new BinaryFormatter();
            // Without the binder, the formatter would load any type named in the file.
            bin.Binder = new GuestDataBinder();

            try
            {
                // If deserialization fails, GuestDB keeps its earlier contents; the damaged file
                // is replaced only when ExportNormalData next runs.
                GuestDB = (Hashtable)bin.Deserialize(s);
            }
            catch ( Exception e)
            {
                MessageBox.Show("Data.dat file corrupted, program will generate a new data file." + Environment.NewLine + e.Message, "Data.dat File Corrupted", 
                    MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
            finally
            {
                // Runs on success and on failure, so the file is never left open.
                s.Close();
            }

        }

        public void ExportNormalData()
        {
            // FileMode.Create truncates any existing Data.dat before anything is written, so a
            // Serialize call that fails partway can leave the file partly written. A failure to
            // open the file here is not caught.
            FileStream s = new FileStream("Data.dat", FileMode.Create);

            BinaryFormatter bin = new BinaryFormatter();

            // Only SerializationException is caught; other IO errors reach the caller after
            // finally closes the stream.
            try
            {
                bin.Serialize(s, GuestDB);
            }
            catch (SerializationException e )
            {
                MessageBox.Show("Failed to serialize. Reason: " + e.Message, "Failed to deserialize", MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }

            finally
            {
                s.Close();
            }
        }


        public void ImportRecycleData()
        {
            FileStream s;

            try
            {
                // Like ImportNormalData, but a missing RecycleBin.dat returns silently, and any
                // other error opening it reaches the caller.
                s = new FileStream("RecycleBin.dat", FileMode.Open, FileAccess.Read);
            }
            catch (FileNotFoundException)
            {
                return;
            }
            BinaryFormatter bin = new BinaryFormatter();
            bin.Binder = new GuestDataBinder();

            try
            {
                // On failure RecycleDB keeps its earlier contents, and the message does not
                // include the exception details.
                RecycleDB = (Hashtable)bin.Deserialize(s);
            }
            catch (Exception )
            {
                MessageBox.Show("RecycleBin.dat file corrupted, program will generate a new data file.", "RecycleBin.dat File Corrupted", MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
            finally
            {
                s.Close();
            }

        }

        public void ExportRecycleData()
        {
            // Truncates RecycleBin.dat before writing, with the same error handling as
            // ExportNormalData.
            FileStream s = new FileStream("RecycleBin.dat", FileMode.Create);

            BinaryFormatter bin = new BinaryFormatter();

            try
            {
                bin.Serialize(s, RecycleDB);
            }
            catch (SerializationException e)
            {
                MessageBox.Show("Failed to serialize. Reason: " + e.Message, "Failed to deserialize", MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }

            finally
            {
                s.Close();
            }
        }

    }
}
