/*
 * Builds a binary metadata database from achievement, localized string, image and rich presence
 * data, and writes it to disk. CreateDatabase fills a new Database with title, achievement and
 * rich presence tables, then WriteDatabase serializes it. Each table holds keyed records in
 * ascending key order. The first time a table is sized or written, Analyze picks an index layout
 * (none, array or hashtable) and field widths. The table of contents is itself a Table whose
 * records wrap whole tables, keyed by a lowercase hash of each table name, so writing it writes
 * every table's bytes in turn.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Text;
namespace xlast2c
{
    class PcMetadataWriter
    {
        private const uint PC_METADATA_VERSION = 1;

        // The following is a specific realization of the One-at-a-Time hash.
        private static uint atFinalizeHash(uint partialHashValue)
        {
            uint hash = partialHashValue;
            hash += (hash << 3);
            hash ^= (hash >> 11);
            hash += (hash << 15);
            return(hash);
        }

        /// <summary>
        /// Mixes the first size bytes of data into initValue one byte at a time, then finalizes.
        /// size must not exceed data.Length or the indexing throws. Every call in the code passes 0
        /// as the starting value.
        /// </summary>
        private static uint atDataHash(byte[] data, uint size, uint initValue)
        {
            uint hash = initValue;
            for(uint i = 0; i < size; i++)
            {
                hash += (uint)data[i];
                hash += (hash << 10);
                hash ^= (hash >> 6);
            }
            return(atFinalizeHash(hash));
        }

        private static uint atStringHash(string s, uint initValue)
        {
            // Lowercasing first makes the hash case-insensitive, so "TitleName" and "titlename"
            // give the same key. Encoding.ASCII turns characters outside ASCII into '?', so names
            // that differ only in such characters collide.
            byte[] sAsciiBytes = Encoding.ASCII.GetBytes(s.ToLower());
            return(atDataHash(sAsciiBytes, (uint)sAsciiBytes.Length, initValue));
        }

        Achievements m_Achievements;
        LocalizedStringCollection m_Strings;
        Images m_Images;
        PresenceCollection m_Presences;
        /// <summary>
        /// Only CreateDatabase assigns this, so WriteDatabase depends on CreateDatabase having run
        /// first.
        /// </summary>
        Database m_Database;
        string m_DirectoryPath;

        public PcMetadataWriter(Achievements ach, LocalizedStringCollection loc, Images im, PresenceCollection pres, string directoryPath)
        {
            m_Achievements = ach;
            m_Strings = loc;
            m_Images = im;
            m_Presences = pres;
            m_DirectoryPath = directoryPath;
        }

        /// <summary>
        /// Looks up the text of a string id in one locale and substitutes "(unknown)" when that
        /// locale's entry is null, so string records built through this path never hold null.
        /// </summary>
        string GetString(uint id, string langid)
        {
            string str = m_Strings[id][langid];
            if(str == null)
                str = "(unknown)";
            return(str);
        }
        /// <summary>
        /// Resolves a symbolic name such as X_STRINGID_TITLENAME to its id first; an unknown name
        /// yields "(unknown)" rather than failing.
        /// </summary>
        string GetString(string name, string langid)
        {
            uint id = 0;

            bool exists = m_Strings.GetNamedStringId(name, out id);
            if(exists)
                return(GetString(id, langid));
            else
                return("(unknown)");
        }

        /// <summary>
        /// Scans every localized string for a matching m_Name; when none matches, the friendly name
        /// itself is returned unchanged rather than a placeholder.
        /// </summary>
        string GetStringFromFriendly(string sid, string langid)
        {
            IDictionaryEnumerator locenum = m_Strings.GetValues();

            while(locenum.MoveNext())
            {
                uint key = (uint)locenum.Key;
                LocalizedString loc = (LocalizedString)locenum.Value;
                if(loc.m_Name == sid)
                    return(GetString(key, langid));
            }
            return(sid);
        }

        /// <summary>
        /// Adds one fixed-size record per achievement, keyed by its property id. If the ids form
        /// one unbroken run, Analyze finds a gapless run of two-byte records and stores the table
        /// with no index at all.
        /// </summary>
        private void CreateAchievementMetaDataTable(Database db)
        {
            Database.Table achMetaDataTable = new Database.Table("Achievement_Metadata");

            IEnumerator achenum = m_Achievements.GetEnumerator();
            achenum.Reset();
            while(achenum.MoveNext())
            {
                Achievements.Achievement ach = (Achievements.Achievement)achenum.Current;
                // Bit 0 holds the show-unachieved flag and the type sits in the bits above it.
                // Type 2 shown unachieved gives 0x04 | 0x01 = 0x05. The byte cast drops any bits
                // shifted past bit 7.
                byte flags = 0;
                if(ach.showUnachieved)
                    flags |= (1 << 0);
                flags |= (byte)(ach.type << 1);

                AchievementMetaData r = new AchievementMetaData((uint)ach.m_Prop.Id, (byte)(int)ach.cred, flags);
                achMetaDataTable.AddRecord(r);                
            }
            db.AddTable(achMetaDataTable);
        }

        public class AchievementMetaData : Database.Table.Record
        {
            byte m_Value;
            byte m_Flags;
            public AchievementMetaData(uint key, byte value, byte flags) : base(key)
            {
                m_Value = value;
                m_Flags = flags;
            }
            /// <summary>
            /// Always two bytes, value then flags, matching Write, so every metadata record has the
            /// same size.
            /// </summary>
            public override uint GetSize()
            {
                return (2);
            }
            public override void Write(BinaryWriter bw)
            {
                bw.Write(m_Value);
                bw.Write(m_Flags);
            }
        }

        /// <summary>
        /// Holds the raw bytes of an image file as read from disk. Its size is the file length, so
        /// image tables usually have records of different sizes and need an index.
        /// </summary>
        public class ImageRecord : Database.Table.Record
        {
            byte[] m_ImageData;
            public ImageRecord(uint key, byte[] imageData) : base(key)
            {
                m_ImageData = imageData;
            }
            public override uint GetSize()
            {
                return((uint)m_ImageData.Length);
            }
            public override void Write(System.IO.BinaryWriter bw)
            {
                bw.Write(m_ImageData);
            }
        }

        /// <summary>
        /// Builds a record for recordId from the image with imageId. It returns null when the id is
        /// unknown or no loadable file exists. A file under the "pc" subfolder of m_DirectoryPath
        /// takes priority over the same relative path directly under it.
        /// </summary>
        ImageRecord GetImageRecord(uint recordId, uint imageId)
        {
            ImageRecord r = null;
            Images.Image im = m_Images[imageId];
            string path = "";
            if(im != null)
            {
                System.Drawing.Image systemimage = null;
                try
                {
                    path = Path.Combine(m_DirectoryPath, "pc", im.Path);
                    // Loading through System.Drawing only proves the file can be read as an image.
                    // A missing or corrupt file throws, and the code moves on to the next
                    // location.
                    systemimage = System.Drawing.Image.FromFile(path);
                }
                catch
                {
                    Trace.WriteLine("No PC-specific version found in .\\pc\\" + im.Path);
                    try
                    {
                        path = Path.Combine(m_DirectoryPath, im.Path);
                        systemimage = System.Drawing.Image.FromFile(path);
                    }
                    catch
                    {
                        Trace.WriteLine("...image file not found: " + im.Path + "?");
                    }
                }
                if(systemimage != null)
                {
                    // The decoded image is released at once. path still holds whichever location
                    // loaded, and the record stores that file's original bytes, not a re-encoded
                    // image.
                    systemimage.Dispose();
                    FileInfo fi = new FileInfo(path);
                    if(fi.Exists)
                    {
                        byte[] image = File.ReadAllBytes(fi.FullName);
                        r = new ImageRecord(recordId, image);
                    }
                }
            }
            return(r);
        }

        /// <summary>
        /// Records are keyed by achievement id, like the metadata table. A missing image therefore
        /// leaves a key gap, which Analyze bridges with dummy array entries or a hashtable index.
        /// </summary>
        private void CreateAchievementImageTable(Database db)
        {
            Database.Table achImageTable = new Database.Table("Achievement_Images");

            IEnumerator achenum = m_Achievements.GetEnumerator();
            achenum.Reset();
            while(achenum.MoveNext())
            {
                Achievements.Achievement ach = (Achievements.Achievement)achenum.Current;

                ImageRecord r = GetImageRecord((uint)ach.m_Prop.Id, ach.imageId);
                if(r != null)
                    achImageTable.AddRecord(r);
            }
            db.AddTable(achImageTable);
        }

        /// <summary>
        /// Writes only the encoded bytes, with no length prefix or terminator; a reader gets each
        /// string's length from the index offsets. GetSize and Write both use UTF-8, so the sizes
        /// Analyze sums match the bytes written.
        /// </summary>
        public class UTF8StringRecord : Database.Table.Record
        {
            string m_String;
            public UTF8StringRecord(uint key, string str) : base(key)
            {
                m_String = str;
            }
            public override uint GetSize()
            {
                return((uint)Encoding.UTF8.GetByteCount(m_String));
            }
            public override void Write(System.IO.BinaryWriter bw)
            {
                byte[] str = Encoding.UTF8.GetBytes(m_String);
                bw.Write(str);
            }
        }

        private void CreateAchievementStringTable(Database db, string locale)
        {
            // The locale is part of the name, so each locale's table gets its own id in the table
            // of contents.
            Database.Table achStringTable = new Database.Table("Achievement_Strings_" + locale);

            IEnumerator achenum = m_Achievements.GetEnumerator();
            achenum.Reset();
            while(achenum.MoveNext())
            {
                Achievements.Achievement ach = (Achievements.Achievement)achenum.Current;

                uint id = (uint)ach.m_Prop.Id;
                string title = GetString(ach.titleStringId, locale);
                string description = GetString(ach.descriptionStringId, locale);
                string unachieved = GetString(ach.unachievedStringId, locale);

                // Each achievement takes three slots: 3*id-2, 3*id-1 and 3*id. Id 1 uses keys 1, 2
                // and 3, and id 2 uses 4, 5 and 6, so consecutive achievement ids give one
                // unbroken key run suited to an array index.
                achStringTable.AddRecord(new UTF8StringRecord((id * 3) - 2, title));
                achStringTable.AddRecord(new UTF8StringRecord((id * 3) - 1, description));
                achStringTable.AddRecord(new UTF8StringRecord(id * 3    , unachieved));
            }
            db.AddTable(achStringTable);
        }

        private void CreateAchievementsDatabase(Database db)
        {
            // With no achievements, none of the achievement tables are added to the database, not
            // even empty ones.
            if(m_Achievements.GetEnumerator() == null || m_Achievements.GetCount() == 0)
                return;

            // achievement meta data table
            CreateAchievementMetaDataTable(db);

            // image data table
            CreateAchievementImageTable(db);

            // achievement text tables
            IEnumerator locenum = m_Strings.GetLocales();
            while(locenum.MoveNext())
            {
                string locale = (string)locenum.Current;
                CreateAchievementStringTable(db, locale);
            }
        }
        /// <summary>
        /// Serializes the database built by CreateDatabase; m_Database is not rebuilt here. An
        /// existing read-only target is reported through Trace and left untouched. An existing
        /// writable file is overwritten, because File.Create truncates it.
        /// </summary>
        public void WriteDatabase(string fname)
        {
            FileInfo fi = new FileInfo(fname);
            if(fi.Exists)
            {
                if(fi.IsReadOnly)
                {
                    Trace.WriteLine(string.Format("\n{0} is read-only", fi.FullName));
                    return;
                }
            }
            FileStream fs = File.Create(fi.FullName);
            Trace.WriteLine(string.Format("Writing to {0}...", fi.FullName));
            EndianBinaryWriter bw = new EndianBinaryWriter(fs);
            m_Database.Write(bw);
            bw.Close();
        }

        private void CreateTitleStringTable(Database db, string locale)
        {
            Database.Table titleStringTable = new Database.Table("Title_Strings_" + locale);
            
            string title = GetString("X_STRINGID_TITLENAME", locale);
            // The title name is a single record keyed by the hash of "TitleName", so a reader
            // finds it by hashing the same literal. With only one record, Analyze stores the table
            // with no index.
            uint id = atStringHash("TitleName", 0);
            titleStringTable.AddRecord(new UTF8StringRecord(id, title));

            db.AddTable(titleStringTable);
        }

        /// <summary>
        /// Adds the image named imageName under a key hashed from recordName. An undefined image
        /// name, or an image whose file cannot be loaded, adds nothing.
        /// </summary>
        private void AddNamedImageToTable(Database.Table t, string imageName, string recordName)
        {
            Images.Image titleImage = m_Images[imageName];
            if(titleImage != null)
            {                
                uint id = atStringHash(recordName, 0);
                ImageRecord r = GetImageRecord(id, titleImage.id);
                if(r != null)
                    t.AddRecord(r);
            }
        }

        private void CreateTitleImageTable(Database db)
        {
            Database.Table titleImageTable = new Database.Table("Title_Images");

            // Four optional slots, each keyed by the hash of its record name, so the table can
            // hold anywhere from zero to four records.
            AddNamedImageToTable(titleImageTable, "X_IMAGEID_GAME", "TitleImage");
            AddNamedImageToTable(titleImageTable, "X_IMAGEID_GAME_MARKETPLACE", "TitleImage_Marketplace");
            AddNamedImageToTable(titleImageTable, "X_IMAGEID_GAME_BKGND", "TitleImage_Background");
            AddNamedImageToTable(titleImageTable, "X_IMAGEID_GAME_BOXART", "TitleImage_BoxArt");
            
            db.AddTable(titleImageTable);
        }

        /// <summary>
        /// Adds the title image table, even if it is empty, and one title string table per locale.
        /// </summary>
        public void CreateTitleMetadataTable(Database db)
        {
            CreateTitleImageTable(db);

            IEnumerator locenum = m_Strings.GetLocales();
            while(locenum.MoveNext())
                CreateTitleStringTable(db,(string)locenum.Current);
            
        }

        /// <summary>
        /// Builds the table that maps one context property's values to their display strings in a
        /// locale. Properties without values are skipped. So is a table an earlier presence already
        /// created for the same property and locale, so a context shared by several presences is
        /// written once.
        /// </summary>
        void CreateRichPresenceContextStringTable(Property prop, Database db, string locale)
        {
            if(prop.HasValues() == false)
                return;

            IDictionaryEnumerator cvalenum = prop.GetValues();
            if(cvalenum == null)
                return;

            string tablename = "Rich_Presence_Context_" + prop.Id + "_Strings_" + locale;

            if(db.DoesTableExist(tablename))
                return;

            Database.Table contexttable = new Database.Table(tablename);
            while(cvalenum.MoveNext())
            {
                Property.PropertyValue eval = (Property.PropertyValue)cvalenum.Value;
                
                uint val = eval.GetValue();
                uint sid = eval.GetStringId();
                string str = GetString(sid, locale);
                // Keys are the context values themselves, so the index layout follows how densely
                // those values are numbered; values 0 to 3 form a full run.
                contexttable.AddRecord(new UTF8StringRecord(val, str));
            }
            db.AddTable(contexttable);
        }

        public class RichPresenceTemplateRecord : UTF8StringRecord
        {
            public RichPresenceTemplateRecord(uint key, string str) : base(key, str)
            {
            }
        }

        /// <summary>
        /// Template strings are keyed by presence context value. Each field's context string tables
        /// are added before this template table. That does not change the output order, because the
        /// table of contents is sorted by table id.
        /// </summary>
        private void CreateRichPresenceTemplateTable(Database db, string locale)
        {
            IEnumerator penum = m_Presences.GetEnumerator();
            Database.Table presencetemplatetable = new Database.Table("Rich_Presence_Templates_" + locale);
            
            while(penum.MoveNext())
            {
                Presence p = (Presence)penum.Current;
                // add template string
                string pstr = p.GetTemplateString(locale);
                presencetemplatetable.AddRecord(new RichPresenceTemplateRecord(p.GetId(), pstr));

                // for each field, create context string tables
                int fieldcount = p.GetFieldCount();
                if(fieldcount > 0)
                {
                    for(int i = 0; i < fieldcount; i++)
                    {
                        Property field = p.GetField(i);
                        CreateRichPresenceContextStringTable(field, db, locale);
                    }
                }
            }
            db.AddTable(presencetemplatetable);
        }

        public class RichPresenceContextDefaultValueRecord: Database.Table.Record
        {
            uint m_Value;
            public RichPresenceContextDefaultValueRecord(uint key, uint value) : base(key)
            {
                m_Value = value;
            }
            public override uint GetSize()
            {
                return (4);
            }
            public override void Write(BinaryWriter bw)
            {
                bw.Write(m_Value);
            }
        }

        /// <summary>
        /// Records each distinct context-valued property across all presences once, keyed by
        /// property id. DoesRecordExist is checked first, so a field used by several presences gets
        /// one record.
        /// </summary>
        private void CreateRichPresenceContextDefaultValuesTable(Database db)
        {
            IEnumerator penum = m_Presences.GetEnumerator();
            Database.Table defaultValstable = new Database.Table("Rich_Presence_Context_Default_Values");

            while(penum.MoveNext())
            {
                Presence p = (Presence)penum.Current;

                // for each field,
                int fieldcount = p.GetFieldCount();
                if(fieldcount > 0)
                {
                    for(int i = 0; i < fieldcount; i++)
                    {
                        Property field = p.GetField(i);
                        // with a context type
                        if(field.HasValues())
                        {
                            IDictionaryEnumerator cvalenum = field.GetValues();
                            if(cvalenum != null)
                            {
                                if(defaultValstable.DoesRecordExist(field.Id) == false)
                                {
                                    // Every default written is 0; the context's values are not
                                    // consulted.
                                    uint val = 0;
                                    // record in table ina dictionary
                                    defaultValstable.AddRecord(new RichPresenceContextDefaultValueRecord(field.Id, val));
                                }
                            }
                        }
                    }
                }   
            }
            db.AddTable(defaultValstable);
        }        

        public class RichPresencePropertyRecord: Database.Table.Record
        {
            uint m_Value;
            public RichPresencePropertyRecord(uint key, uint value) : base(key)
            {
                m_Value = value;
            }
            public override uint GetSize()
            {
                return (4);
            }
            public override void Write(BinaryWriter bw)
            {
                bw.Write(m_Value);
            }
        }

        /// <summary>
        /// Mirrors the default-values table for plain properties. Each field without context values
        /// is recorded once per property id, with the property's Type as the value.
        /// </summary>
        private void CreateRichPresencePropertiesTable(Database db)
        {
            IEnumerator penum = m_Presences.GetEnumerator();
            Database.Table propertiestable = new Database.Table("Rich_Presence_Properties");

            while(penum.MoveNext())
            {
                Presence p = (Presence)penum.Current;

                // for each field,
                int fieldcount = p.GetFieldCount();
                if(fieldcount > 0)
                {
                    for(int i = 0; i < fieldcount; i++)
                    {
                        Property field = p.GetField(i);
                        // without a context type
                        if(!field.HasValues())
                        {
                            IDictionaryEnumerator cvalenum = field.GetValues();
                            if(cvalenum == null)
                            {
                                if(propertiestable.DoesRecordExist(field.Id) == false)
                                {
                                    uint val = field.Type;

                                    // record in table ina dictionary
                                    propertiestable.AddRecord(new RichPresencePropertyRecord(field.Id, val));
                                }
                            }
                        }
                    }
                }   
            }
            db.AddTable(propertiestable);
        }        

        /// <summary>
        /// Template and context string tables are built per locale. The locale-independent
        /// default-value and property tables follow, each added once.
        /// </summary>
        public void CreateRichPresenceDatabase(Database db)
        {
            IEnumerator locenum = m_Strings.GetLocales();
            while(locenum.MoveNext())
            {
                string locale = (string)locenum.Current;
                CreateRichPresenceTemplateTable(db, locale);
            }
            CreateRichPresenceContextDefaultValuesTable(db);
            CreateRichPresencePropertiesTable(db);
        }
        
        /// <summary>
        /// Each call starts a new Database, so tables from an earlier call are dropped. All tables
        /// must be added before WriteDatabase, since writing analyzes each table once and caches
        /// its sizes.
        /// </summary>
        public void CreateDatabase(string fname)
        {
            // create database and TOC
            m_Database = new Database();

            // create the other tables and add them
            CreateTitleMetadataTable(m_Database);
            CreateAchievementsDatabase(m_Database);
            CreateRichPresenceDatabase(m_Database);

            // write to file
            WriteDatabase(fname);
        }

        public class Database
        {
            /// <summary>
            /// The table of contents: each record wraps one Table, keyed by that table's id.
            /// </summary>
            Database.Table m_Tables;

            public Database()
            {
                m_Tables = new Table("Database_TOC");
            }
            public uint GetNumTables()
            {
                return m_Tables.GetNumRecords();
            }
            public bool DoesTableExist(string tableName)
            {
                // Hashes the same lowercase name the Table constructor hashes, so lookups find the
                // ids created there. atStringHash lowercases again, which leaves the key
                // unchanged.
                uint id = atStringHash(tableName.ToLower(), 0);
                return(m_Tables.DoesRecordExist(id));
            }
            /// <summary>
            /// A table whose name hashes to an existing id replaces the earlier entry rather than
            /// adding a second one.
            /// </summary>
            public void AddTable(Database.Table t)
            {
                m_Tables.AddRecord(new TableRecord(t.GetId(), t));
            }
            public Database.Table this[uint id]
            {
                get
                {
                    TableRecord r = (TableRecord)m_Tables[id];
                    return(r.GetTable());
                }
            }
            public IDictionaryEnumerator GetTables()
            {
                return(m_Tables.GetRecords());
            }
            /// <summary>
            /// Layout: a uint version, the four ASCII bytes META, a 19-character UTC timestamp with
            /// no terminator, then the table of contents, whose data section holds every table in
            /// key order.
            /// </summary>
            public void Write(BinaryWriter bw)
            {
                // version
                bw.Write(PC_METADATA_VERSION);
                // 4CC
                bw.Write(Encoding.ASCII.GetBytes("META"));
                string datestring = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss");
                bw.Write(Encoding.ASCII.GetBytes(datestring));
                m_Tables.Write(bw);
            }
            public class TableRecord : Database.Table.Record
            {
                Database.Table m_Table;
                public TableRecord(uint key, Database.Table table) : base(key)
                {
                    m_Table = table;
                }
                public Database.Table GetTable()
                {
                    return(m_Table);
                }
                /// <summary>
                /// The table of contents sees each table's full serialized size, metadata and index
                /// included, because Write emits the whole table.
                /// </summary>
                public override uint GetSize()
                {
                    return m_Table.GetSize();
                }
                public override void Write(BinaryWriter bw)
                {
                    m_Table.Write(bw);
                }
            }
            /// <summary>
            /// A keyed record collection that serializes as 36 bytes of metadata, then an optional
            /// index, then the concatenated record data. Analyze makes the layout decisions once,
            /// and GetSize and Write reuse them.
            /// </summary>
            public class Table
            {
                /// <summary>
                /// Subclasses must return from GetSize exactly the number of bytes Write emits.
                /// Index offsets and table sizes are computed from GetSize alone.
                /// </summary>
                public abstract class Record
                {
                    private uint m_Key;
                    public abstract uint GetSize();
                    public abstract void Write(BinaryWriter bw);
                    public Record(uint key)
                    {
                        m_Key = key;
                    }
                    public uint GetKey()
                    {
                        return(m_Key);
                    }
                }
                /// <summary>
                /// The numeric value is written as the first metadata byte, so it is part of the
                /// file format.
                /// </summary>
                enum IndexType
                {
                    NO_INDEX = 0x00,
                    ARRAY_INDEX = 0x01,
                    HASHTABLE_INDEX = 0x02,
                    BTREE_INDEX = 0x03,
                }
                bool m_Analyzed;
                IndexType m_IndexType;
                /// <summary>
                /// Layout fields filled by Analyze. Key and offset widths are in bytes, and
                /// m_NumRecords includes any dummy slots added for gaps in an array index.
                /// </summary>
                uint m_MinKey; uint m_MaxKey; uint m_KeySize;
                uint m_MinRecordSize; uint m_MaxRecordSize; uint m_OffsetSize; uint m_NumRecords;
                uint m_TotalMetaDataSize; uint m_TotalIndexSize; uint m_TotalDataSize; uint m_TotalSize;
                string m_Name;
                uint m_Id;
                /// <summary>
                /// Sorted by key, so every pass in Analyze, WriteIndex and WriteData sees keys in
                /// ascending order; the gap counting relies on that.
                /// </summary>
                SortedDictionary<uint, Record> m_Records;


                public Table(string tableName)
                {
                    m_Name = tableName;
                    m_Id = atStringHash(m_Name.ToLower(), 0);
                    m_Analyzed = false;
                    m_IndexType = IndexType.NO_INDEX;
                    m_MinKey = 0; m_MaxKey = 0; m_KeySize = 0;
                    m_MinRecordSize = 0; m_MaxRecordSize = 0; m_OffsetSize = 0; m_NumRecords = 0;
                    // 36 equals the bytes WriteMetaData emits: four single bytes plus eight uints.
                    m_TotalMetaDataSize = 36; m_TotalIndexSize = 0; m_TotalDataSize = 0; m_TotalSize = 0;
                    m_Records = new SortedDictionary<uint, Record>();
                }
                public uint GetId()
                {
                    return(m_Id);
                }
                public uint GetNumRecords()
                {
                    return((uint)m_Records.Count);
                }
                public bool DoesRecordExist(uint key)
                {
                    Record r;
                    return(m_Records.TryGetValue(key, out r));
                }
                public void AddRecord(Record r)
                {
                    // Assigns through the indexer, so a record with an existing key silently
                    // replaces the old one instead of throwing.
                    m_Records[r.GetKey()] = r;
                }
                public Record this[uint id]
                {
                    get
                    {
                        return((Record)m_Records[id]);
                    }
                }
                public IDictionaryEnumerator GetRecords()
                {
                    return((IDictionaryEnumerator)m_Records.GetEnumerator());
                }

                /// <summary>
                /// Sizes are cached after the first Analyze. Records added later are not counted
                /// until Analyze is called again.
                /// </summary>
                public uint GetSize()
                {
                    if(m_Analyzed == false)
                        Analyze();
                    return(m_TotalSize);
                }
                /// <summary>
                /// Chooses the index layout. Take keys 1, 2 and 5 with two-byte records. Key and
                /// offset widths are both 1, giving a 6-byte hashtable index and 2 dummy records.
                /// The 5-byte array index is within twice that size, so the table switches to an
                /// array index with 5 entries.
                /// </summary>
                public void Analyze()
                {
                    IDictionaryEnumerator renum = GetRecords();
                    renum.Reset();

                    bool isFullIndex = true;
                    m_MinRecordSize = 0;
                    m_MaxRecordSize = 0;
                    m_TotalIndexSize = 0;
                    m_TotalDataSize = 0;
                    m_MinKey = 0;
                    m_MaxKey = 0;

                    // The smallest key seeds the minimum key and the size range, so Math.Min below
                    // starts from a real size rather than 0. An empty table keeps every value at
                    // 0.
                    if(renum.MoveNext())
                    {
                        Record first = (Record)renum.Value;
                        m_MinKey = first.GetKey();
                        m_MinRecordSize = first.GetSize();
                        m_MaxRecordSize = m_MinRecordSize;
                    }

                    uint expect = m_MinKey;

                    renum.Reset();
                    while(renum.MoveNext())
                    {
                        Record r = (Record)renum.Value;
                        // A plain array index needs keys with no gaps from the minimum key. Since
                        // keys arrive sorted, any skipped value leaves the counter behind a later
                        // key.
                        if(expect != r.GetKey()) isFullIndex = false;
                        m_TotalDataSize += r.GetSize();
                        uint recSize = r.GetSize();
                        m_MinRecordSize = Math.Min(m_MinRecordSize, recSize);
                        m_MaxRecordSize = Math.Max(m_MaxRecordSize, recSize);
                        m_MaxKey = Math.Max(m_MaxKey, r.GetKey());
                        expect++;
                    }

                    bool allSameSize = (m_MinRecordSize == m_MaxRecordSize);

                    m_NumRecords = GetNumRecords();

                    m_IndexType = isFullIndex ? IndexType.ARRAY_INDEX : IndexType.HASHTABLE_INDEX;
                    m_KeySize = 0;
                    m_OffsetSize = 0;

                    // Offsets are cumulative data positions, so their width depends on the total
                    // data size; 300 bytes of strings need 2-byte offsets.
                    if(m_TotalDataSize <= 255)
                        m_OffsetSize = 1;
                    else if(m_TotalDataSize <= 65535)
                        m_OffsetSize = 2;
                    else
                        m_OffsetSize = 4;

                    // The width covers the key span relative to m_MinKey, because the hashtable
                    // index stores each key minus the minimum. Keys 100 to 400 span 301 values and
                    // need 2 bytes.
                    if(m_MaxKey - m_MinKey + 1 <= 255)
                        m_KeySize = 1;
                    else if(m_MaxKey - m_MinKey + 1 <= 65535)
                        m_KeySize = 2;
                    else
                        m_KeySize = 4;

                    if(m_IndexType == IndexType.ARRAY_INDEX)
                        m_KeySize = 0;

                    m_TotalIndexSize = (m_OffsetSize * m_NumRecords) + (m_KeySize * m_NumRecords);

                    // check for array index usage over hashtable index. If there are missing records between min and max keys
                    // and key-based sorting is faster than data offset searching (multiple entries at same key), then prefer array
                    ulong dummyrecords = (m_MaxKey - m_MinKey + 1 - m_NumRecords);
                    if(isFullIndex == false)
                    {
                        // This is the cost of an array index padded with one repeated offset per
                        // missing key. The array index is chosen when it is at most twice the
                        // hashtable index size, so a few far-apart hashed keys keep the hashtable.
                        ulong arrayIndexSize = m_OffsetSize * (m_NumRecords + dummyrecords);
                        if(arrayIndexSize <= m_TotalIndexSize * 2.0)
                        {
                            m_IndexType = IndexType.ARRAY_INDEX;
                            m_KeySize = 0;
                            m_NumRecords += (uint)dummyrecords;
                            m_TotalIndexSize = (uint)arrayIndexSize;
                            isFullIndex = true;
                        }
                    }

                    // An empty table ends with an array index of no entries. Its computed dummy
                    // count is 1, so the no-index case below is not taken.
                    if(isFullIndex)
                    {
                        // A gapless run of equal-size records needs no index: a record's position
                        // is its key minus the minimum key, times the record size. Keys 1 to 3 of
                        // two bytes each start at 0, 2 and 4.
                        if((allSameSize == true) && (dummyrecords == 0))
                        {
                            m_IndexType = IndexType.NO_INDEX;
                            m_KeySize = 0;
                            m_TotalIndexSize = 0;
                        }
                    }

                    m_TotalSize = m_TotalMetaDataSize + m_TotalIndexSize + m_TotalDataSize;

                    m_Analyzed = true;
                }
                /// <summary>
                /// Writes a fixed 36-byte header: index type, key width, offset width and a zero
                /// pad byte, then eight uints. The dummy count is the number of slots beyond the
                /// real records.
                /// </summary>
                public void WriteMetaData(BinaryWriter bw)
                {
                    // write metadata
                    bw.Write((Byte)(int)m_IndexType);
                    bw.Write((Byte)m_KeySize);
                    bw.Write((Byte)m_OffsetSize);
                    bw.Write((Byte)(0));
                    bw.Write(m_MinRecordSize);
                    bw.Write(m_MaxRecordSize);
                    bw.Write(m_MinKey);
                    bw.Write(m_MaxKey);
                    bw.Write(m_NumRecords);
                    bw.Write(m_NumRecords - GetNumRecords());
                    bw.Write(m_TotalIndexSize);
                    bw.Write(m_TotalDataSize);

                    Trace.WriteLine("Writing Table '" + m_Name + "'");
                    Trace.WriteLine(m_IndexType == IndexType.NO_INDEX ? "\tNo index" : m_IndexType == IndexType.ARRAY_INDEX ? "\tArray index" : "\tHash table index");
                    Trace.WriteLine("\tMinimum Key: " + m_MinKey);
                    Trace.WriteLine("\tMaximum Key: " + m_MaxKey);
                    Trace.WriteLine("\tKey Size: " + m_KeySize);
                    Trace.WriteLine(m_MinRecordSize == m_MaxRecordSize ? "\tFixed size records of length " + m_MinRecordSize + " bytes" : "\tVariable length records");
                    Trace.WriteLine("\tOffset size: " + m_OffsetSize);

                    Trace.WriteLine("\tMinimum Record Size: " + m_MinRecordSize);
                    Trace.WriteLine("\tMaximum Record Size: " + m_MaxRecordSize);

                    Trace.WriteLine("\tNumber of Records: " + m_NumRecords);
                    Trace.WriteLine("\tNumber of Dummy Records: " + (m_NumRecords - GetNumRecords()));
                    Trace.WriteLine("\tTotal Index Size: " + m_TotalIndexSize);
                    Trace.WriteLine("\tTotal Data Size: " + m_TotalDataSize);
                    Trace.WriteLine("\tTotal Size: " + m_TotalSize);
                }
                /// <summary>
                /// Emits the index Analyze chose, or nothing for NO_INDEX. Each entry holds an end
                /// offset, the running data total after its record, so record n spans from the
                /// previous entry (or 0) up to its own entry.
                /// </summary>
                public void WriteIndex(BinaryWriter bw)
                {
                    IDictionaryEnumerator renum = GetRecords();

                    // One entry per key slot, with missing keys repeating the previous offset.
                    // Keys 1, 2 and 5 with two-byte records write 2, 4, 4, 4, 6.
                    if(m_IndexType == IndexType.ARRAY_INDEX)
                    {
                        // write full array index
                        renum.Reset();
                        uint expect = m_MinKey;
                        uint wrote = m_MinKey;
                        uint offset = 0;
                        while(renum.MoveNext())
                        {
                            Record r = (Record)renum.Value;
                            // if the expected sequence key and the record key are different, we've missed an entry, and
                            // need to write a dummy (repeated) offset (of zero length) to signify a missing entry.
                            uint missed = r.GetKey() - expect;
                            expect = r.GetKey(); // look to actual key as the expected value next time around.

                            // if this is the minimum, we already expect it to be next, and shouldn't write a dummy index
                            if(expect == m_MinKey)
                                missed = 1;

                            while(missed > 0) // miss == 1 is just normal increment
                            {
                                // The record's size is added only on the last pass. The repeated
                                // entries for skipped keys therefore hold the offset before this
                                // record, which marks them as empty.
                                if(missed == 1)
                                    offset += r.GetSize();

                                if(m_OffsetSize == 1)
                                {
                                    bw.Write((Byte)offset);
                                }
                                else if(m_OffsetSize == 2)
                                {
                                    bw.Write((UInt16)offset);
                                }
                                else
                                {
                                    bw.Write((UInt32)offset);
                                }
                                wrote++;
                                missed = missed - 1;
                            }
                        }
                    }
                    else if(m_IndexType == IndexType.HASHTABLE_INDEX)
                    {
                        // write hashtable index
                        renum.Reset();
                        // For each record in key order, writes its key minus m_MinKey at m_KeySize
                        // width, then its end offset. Keys 100 and 400 with three-byte records
                        // write (0, 3) and (300, 6), using 2-byte keys and 1-byte offsets.
                        uint offset = 0;
                        while(renum.MoveNext())
                        {
                            Record r = (Record)renum.Value;
                            offset += r.GetSize();

                            uint key = r.GetKey() - m_MinKey;
                            if(m_KeySize == 1)
                            {
                                bw.Write((Byte)key);
                            }
                            else if(m_KeySize == 2)
                            {
                                bw.Write((UInt16)key);
                            }
                            else
                            {
                                bw.Write((UInt32)key);
                            }

                            if(m_OffsetSize == 1)
                            {
                                bw.Write((Byte)offset);
                            }
                            else if(m_OffsetSize == 2)
                            {
                                bw.Write((UInt16)offset);
                            }
                            else
                            {
                                bw.Write((UInt32)offset);
                            }
                        }
                    }
                }
                public void WriteData(BinaryWriter bw)
                {
                    uint dummyRecords = m_NumRecords - GetNumRecords();
                    bool allSameSize = (m_MinRecordSize == m_MaxRecordSize);
                    // if we're doing a hashtable or dummy records, use non-optimized save.
                    if(m_IndexType == IndexType.HASHTABLE_INDEX || m_IndexType == IndexType.ARRAY_INDEX ||
                        allSameSize == false || dummyRecords == 0)
                    {
                        // Records are written back to back in key order with no padding, so gaps
                        // in an array index appear only as repeated offsets in the index.
                        IDictionaryEnumerator renum = GetRecords();
                        renum.Reset();
                        while(renum.MoveNext())
                        {
                            Record r = (Record)renum.Value;
                            r.Write(bw);
                        }
                    }
                    else
                    {
                        uint expect = m_MinKey;
                        uint wrote = m_MinKey;
                        IDictionaryEnumerator renum = GetRecords();
                        renum.Reset();
                        while(renum.MoveNext())
                        {
                            Record r = (Record)renum.Value;
                            uint missed = r.GetKey() - expect;
                            expect = r.GetKey();
                            if(expect == m_MinKey)
                                missed = 1;
                            missed--;
                            while(missed > 0)
                            {
                                byte[] dummybytes = new byte[m_MinRecordSize];
                                bw.Write(dummybytes);
                                wrote++;
                                missed--;
                            }
                            r.Write(bw);
                            wrote++;
                        }
                    }
                }
                /// <summary>
                /// Analyzes on demand, so a table written without a prior GetSize still has its
                /// layout. Metadata, index and data must be written in this order.
                /// </summary>
                public void Write(BinaryWriter bw)
                {
                    if(m_Analyzed == false)
                        Analyze();

                    WriteMetaData(bw);
                    WriteIndex(bw);
                    WriteData(bw);
                }
            }
        }
    }
}
