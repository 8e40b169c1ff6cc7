/*
 * Loads a test catalogue from a SQL Server database into observable collections, writes edits back
 * through stored procedures, and builds command lists from the loaded data. The constructor reads
 * languages first and only loads units, tests, per-test names and methods, auditor and editor
 * lists, and fixed texts when that first read succeeds. Loading also fills static state shared
 * with other types: the current language on PF12Plus_Test, the unit list on PF12Plus_Methode, and
 * the static Message. Save methods open a fresh connection per call and use IsValid as an "in sync
 * with the database" flag. GetUpdateData turns the loaded collections into an ordered command
 * list; CreateNewRelease stores that list as the next numbered version, and the GetActualRelease
 * methods read the highest version back.
 */
using Pf12pDataObjects;
using System;
using System.Collections.ObjectModel;
using System.Data.SqlClient;
using System.Data;
using System.Linq;
using System.Text;
using System.IO;
using System.Windows.Forms;
using PFTestComandProzessor;

namespace DataTier
{
    /// <summary>
    /// Holds one in-memory copy of the catalogue per instance, filled once by the constructor;
    /// every database method opens and closes its own connection from m_strConnection, so no
    /// connection outlives a call.
    /// </summary>
    public class CDataTier
    {
        /// <summary>
        /// Static, so every CDataTier instance shares this one Message; Set_MessageEntry and
        /// GetUpdateData overwrite its fields, and assigning the Message property replaces it for
        /// all instances.
        /// </summary>
        private static Message m_Message = new Message();

        /// <summary>
        /// The connection string is kept as given and passed to a new SqlConnection in each method;
        /// it is never validated here.
        /// </summary>
        private string m_strConnection = string.Empty;
        /// <summary>
        /// These collections are created empty in the constructor and filled by initBasisData and
        /// initData; m_Fixed has no public property and is read only by GetUpdateData and
        /// SavePF12LanuageTableAsCSV.
        /// </summary>
        private ObservableCollection<PF12Plus_Methode> m_Methoden;
        private ObservableCollection<PF12Plus_Unit> m_Units;
        private ObservableCollection<PF12Plus_Language> m_Languages;
        private ObservableCollection<PF12Plus_Test> m_Teste;
        private ObservableCollection<PF12Plus_FixedText> m_Fixed;
        private ObservableCollection<String> m_AuditUsers;
        private ObservableCollection<String> m_EditUsers;

        /// <summary>
        /// Gets or replaces the shared static message used for the log entry and for the list of
        /// sent test indices.
        /// </summary>
        public Message Message
        {
            get { return m_Message; }
            set { m_Message = value; }
        }

        /// <summary>
        /// The setters are private, so callers cannot swap the collections, but they can still add
        /// to or remove from them, and UI bindings see those changes through the collection events.
        /// </summary>
        public ObservableCollection<PF12Plus_Methode> Methoden {
            get { return m_Methoden; }
            private set { m_Methoden = value; } }
        public ObservableCollection<Pf12pDataObjects.PF12Plus_Unit> Einheiten {
            get { return m_Units; }
            private set { m_Units = value; } }
        public ObservableCollection<Pf12pDataObjects.PF12Plus_Language> Languages {
            get { return m_Languages; }
            private set { m_Languages = value; } }
        public ObservableCollection<Pf12pDataObjects.PF12Plus_Test> Teste {
            get { return m_Teste; }
            private set { m_Teste = value; } }
        /// <summary>
        /// Auditor and editor names are stored lower-cased, so a caller checking membership must
        /// lower-case the user name first.
        /// </summary>
        public ObservableCollection<string> AuditUsers {
            get { return m_AuditUsers; }
            private set { m_AuditUsers = value; }
        }
        
        public ObservableCollection<string> EditUsers {
            get { return m_EditUsers; }
            private set { m_EditUsers = value; }
        }

        /// <summary>
        /// Creates all collections before any database access so the properties are never null,
        /// even when loading fails and they stay empty.
        /// </summary>
        public CDataTier(string strConnection)
        {
            m_strConnection = strConnection;
            m_Methoden = new ObservableCollection<PF12Plus_Methode>();
            m_Units = new ObservableCollection<PF12Plus_Unit>();
            m_Languages = new ObservableCollection<PF12Plus_Language>();
            m_Teste = new ObservableCollection<PF12Plus_Test>();
            m_AuditUsers = new ObservableCollection<string>();
            // Goes through the private setter, with the same effect as assigning m_EditUsers
            // directly.
            EditUsers = new ObservableCollection<string>();
            m_Fixed = new ObservableCollection<PF12Plus_FixedText>();
            // initData runs only when the language table could be read; languages must be loaded
            // first because test names and fixed texts are matched against m_Languages.
            if (initBasisData())
            {
                initData();
                
            }
        }

        /// <summary>
        /// Reads all languages ordered by locale number into m_Languages and returns true; on a
        /// SqlException it shows a warning and returns false, which makes the constructor skip
        /// initData. Other exception types are not caught here and propagate out of the
        /// constructor.
        /// </summary>
        private bool initBasisData()
        {
            // Sprachen laden
            using (SqlConnection conn = new SqlConnection(m_strConnection))
            {
                Int32 i = 0;
                SqlCommand cmd = conn.CreateCommand();
                // The ORDER BY decides which language becomes the default below: the one with the
                // lowest localeNo.
                cmd.CommandText = "Select * from [db_owner].[PF12Plus_Languages] order by localeNo";
                try
                {
                    conn.Open();
                    SqlDataReader reader = cmd.ExecuteReader();
                    while (reader.Read())
                    {
                        PF12Plus_Language lang = new PF12Plus_Language();
                        lang.Indx = reader.GetInt32(reader.GetOrdinal("indx"));
                        lang.LocaleNo = reader.GetInt32(reader.GetOrdinal("localeNo"));
                        lang.LocaleText = reader["Bezeichnung"].ToString();
                        m_Languages.Add(lang);
                        // Only the first row, the lowest localeNo, becomes the static current
                        // language of PF12Plus_Test; with an empty table AktLanguage is not set at
                        // all.
                        if (i == 0)
                            PF12Plus_Test.AktLanguage = lang;
                        i++;
                    }
                    conn.Close();
                    return true;
                }
                catch (SqlException)
                {
                    // The caption is built at run time from the class name and the current method
                    // name, so it reads "CDataTier::initBasisData".
                    System.Windows.Forms.MessageBox.Show("Es kann keine Verbindung zu Datenbank 'MN_I_PF_Testmanagement' hergestellt werden."
                        + Environment.NewLine
                        +"Bitte überprüfen Sie die Netzwerkverbindung oder stellen Sie die Protokollierung ab!",
                        this.GetType().Name + "::" + System.Reflection.MethodBase.GetCurrentMethod().Name,
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
            }
        }

        /// <summary>
        /// Fills the shared Message with the current Windows user, machine name, the given
        /// application name and text, then inserts it with the PF12_Messages_Add procedure inside a
        /// transaction.
        /// </summary>
        public bool Set_MessageEntry(string applicationName, string messageText)
        {

            // These fields stay set on the shared Message even when the insert fails.
            m_Message.User_Name = Environment.UserName;
            m_Message.Host_Name = Environment.MachineName;
            m_Message.Application_Name = applicationName;
            m_Message.Message_Text = messageText;

            using (SqlConnection conn = new SqlConnection(m_strConnection))
            {
                try
                {
                    conn.Open();
                        // The command must be enlisted in this transaction via cmd.Transaction;
                        // SqlClient refuses to run a command on a connection with a pending local
                        // transaction otherwise.
                        using (SqlTransaction trans = conn.BeginTransaction())
                        {
                            try
                            {
                                using (SqlCommand cmd = new SqlCommand("[db_owner].[PF12_Messages_Add]", conn))
                                {
                                    cmd.Transaction = trans;
                                cmd.CommandType = CommandType.StoredProcedure;
                                // The three name parameters are capped at 255 characters; @Message
                                // is given no size, so its length is taken from the value.
                                cmd.Parameters.Add("@UserName", SqlDbType.NVarChar, 255).Value = m_Message.User_Name;
                                cmd.Parameters.Add("@HostName", SqlDbType.NVarChar, 255).Value = m_Message.Host_Name;
                                cmd.Parameters.Add("@AppName", SqlDbType.NVarChar, 255).Value = m_Message.Application_Name;
                                cmd.Parameters.Add("@Message", SqlDbType.NVarChar).Value = m_Message.Message_Text;
                                cmd.ExecuteNonQuery();
                                }
                                trans.Commit();
                            }
                            catch (Exception ex)
                            {
                                string errMsg = ex.Message;
                                // An error in the procedure call is handled here: the transaction
                                // is rolled back and the method goes on to close the connection
                                // and return true.
                                trans.Rollback();
                            }
                    } // transaction
                    conn.Close();
                    // True therefore means the connection opened and the transaction block
                    // completed, either committed or rolled back.
                    return true;
                }
                catch (Exception e)
                {
                    string errMsg = e.Message;
                    // Reached when opening the connection, starting the transaction or rolling
                    // back throws; the exception text is dropped and only false is reported.
                    return false;
                }
            }
        }

        /// <summary>
        /// Loads, in this order, units, tests, then for each test its names and methods, then
        /// auditors, editors and fixed texts. Units must come before methods because each method
        /// looks up its unit in m_Units. Any exception during the whole load shows its text and
        /// asks the application to exit.
        /// </summary>
        public void initData()
        {

            // Units laden -------------------------------------------------------------------------------
            m_Methoden.Clear();
            // One try covers every load step, so a failure in, say, the method query leaves the
            // collections holding whatever was added before it.
            try
            {
                using (SqlConnection conn = new SqlConnection(m_strConnection))
                {
                    SqlCommand cmd = conn.CreateCommand();
                    cmd.CommandText =
                        "Select * from [db_owner].[PF12Plus_Units] order by UnitIndx";
                    conn.Open();
                    SqlDataReader reader = cmd.ExecuteReader();
                    while (reader.Read())
                    {
                        PF12Plus_Unit unit = new PF12Plus_Unit();
                        unit.indx = reader.GetInt32(reader.GetOrdinal("UnitIndx"));
                        unit.Unit = reader["Unit"].ToString();
                        m_Units.Add(unit);
                    }
                    conn.Close();
                }
                // Publishes the loaded unit list as static state on PF12Plus_Methode; it is the
                // same collection object, so later additions to m_Units are visible there too.
                PF12Plus_Methode.Units = m_Units;

                // Tests laden -------------------------------------------------------------------------------
                using (SqlConnection conn = new SqlConnection(m_strConnection))
                {
                    SqlCommand cmd = conn.CreateCommand();
                    // Ordered by TestNo, which is also the order in which GetUpdateData and
                    // GetMethodFile emit each test's commands.
                    cmd.CommandText = "Select * from [db_owner].[PF12Plus_TestData] order by TestNo";
                    conn.Open();
                    SqlDataReader reader = cmd.ExecuteReader();

                    while (reader.Read())
                    {
                        PF12Plus_Test test = new PF12Plus_Test();
                        test.Indx = reader.GetInt32(reader.GetOrdinal("Indx"));
                        test.Number = reader.GetInt32(reader.GetOrdinal("TestNo"));
                        test.Target = reader.GetInt32(reader.GetOrdinal("Target"));
                        test.TestType = reader.GetInt32(reader.GetOrdinal("Type"));
                        test.Parent = reader.GetInt32(reader.GetOrdinal("Parent"));

                        // ChangeDate is read only when ChangeUser is present; a NULL ChangeUser
                        // becomes "" and leaves ChangeDate at whatever the new test object starts
                        // with.
                        if (reader["ChangeUser"] != DBNull.Value)
                        {
                            test.ChangeUser = reader["ChangeUser"].ToString();
                            test.ChangeDate = reader.GetDateTime(reader.GetOrdinal("ChangeDate"));
                        }
                        else
                            test.ChangeUser = "";
                        // Same rule as for the change info: a NULL AuditUser becomes "", which
                        // GetAuditedTestCount treats as not audited.
                        if (reader["AuditUser"] != DBNull.Value)
                        {
                            test.AuditUser = reader["AuditUser"].ToString();
                            test.AuditDate = reader.GetDateTime(reader.GetOrdinal("AuditDate"));
                        }
                        else
                            test.AuditUser = "";
                        // Marks the freshly read row as in sync, so UpdatePF12PlusTest skips it
                        // until something sets IsValid back to false.
                        test.IsValid = true;

                        m_Teste.Add(test);
                    }
                    conn.Close();
                }

                // Runs two queries per test, one for names and one for methods, each on its own
                // connection; with 50 tests that is 100 extra round trips.
                foreach (var tst in m_Teste)
                {
                    // TestNamen laden -------------------------------------------------------------------------------
                    using (SqlConnection conn = new SqlConnection(m_strConnection))
                    {
                        SqlCommand cmd = conn.CreateCommand();
                        // The test number goes in as a typed @no parameter rather than being
                        // pasted into the SQL text.
                        cmd.CommandText =
                            "Select * from [db_owner].[PF12Plus_TestNames] where TestNo = @no order by localeNo";
                        cmd.Parameters.Add("@no", System.Data.SqlDbType.Int);
                        cmd.Parameters["@no"].Value = tst.Number;
                        conn.Open();
                        SqlDataReader reader = cmd.ExecuteReader();
                        while (reader.Read())
                        {
                            Int32 localeNo = reader.GetInt32(reader.GetOrdinal("localeNo"));
                             string TestName = reader["TestName"].ToString();
                             Int32 indx = reader.GetInt32(reader.GetOrdinal("indx"));
                            // Builds a probe carrying only the locale number; Contains and IndexOf
                            // then find the loaded language through the language type's Equals.
                            // Rows whose locale is not found are skipped.
                            PF12Plus_Language comp = new PF12Plus_Language();
                            comp.LocaleNo = localeNo;
                            if (m_Languages.Contains(comp))
                            {
                                Int32 index = m_Languages.IndexOf(comp);
                                // The name is built with the real loaded language object at that
                                // index, not with the probe.
                                PF12Plus_testName name = new PF12Plus_testName(indx, tst, TestName, m_Languages[index]);
                                // Marks the loaded name as matching its stored row, so
                                // AddUpdatePF12PlusTestName leaves it alone until it is edited.
                                name.IsValid = true;

                            }
                        }
                        conn.Close();
                    }

                    // Methoden laden -------------------------------------------------------------------------------
                    using (SqlConnection conn = new SqlConnection(m_strConnection))
                    {
                        SqlCommand cmd = conn.CreateCommand();
                        // Filters by the current test's number, so each method lands in both the
                        // flat m_Methoden list and that test's own Methods list.
                        cmd.CommandText =
                            "Select * from [db_owner].[PF12Plus_Methoden] where TestNummer = @no " +
                            " order by Testnummer, Methode";
                        cmd.Parameters.Add("@no", System.Data.SqlDbType.Int);
                        cmd.Parameters["@no"].Value = tst.Number;
                        conn.Open();
                        SqlDataReader reader = cmd.ExecuteReader();
                        while (reader.Read())
                        {
                            PF12Plus_Methode methode = new PF12Plus_Methode();
                            methode.Testnummer = reader.GetInt32(reader.GetOrdinal("Testnummer"));
                            methode.Methode = reader.GetInt32(reader.GetOrdinal("Methode"));
                            methode.Revision = reader.GetInt32(reader.GetOrdinal("Revision"));
                            // The float columns are read with GetDouble, so they must be SQL
                            // float; a NULL in any column read with a typed getter throws and ends
                            // the whole load through the outer catch.
                            methode.E0 = reader.GetDouble(reader.GetOrdinal("E0"));
                            methode.Filter = reader.GetInt32(reader.GetOrdinal("Filter"));
                            methode.indx = reader.GetInt32(reader.GetOrdinal("indx"));
                            methode.maxVal = reader.GetDouble(reader.GetOrdinal("maxVal"));
                            methode.minVal = reader.GetDouble(reader.GetOrdinal("minVal"));
                            methode.NeedZero = reader.GetBoolean(reader.GetOrdinal("NeedZero"));
                            methode.noOneTimeZero = reader.GetBoolean(reader.GetOrdinal("noOneTimeZero"));
                            methode.OffsetIndx = reader.GetInt32(reader.GetOrdinal("OffsetIndx"));
                            methode.Reaktionszeit = reader.GetInt32(reader.GetOrdinal("Reaktionszeit"));
                            
                            methode.Stellen = reader.GetInt32(reader.GetOrdinal("Stellen"));

                           
                            methode.UnitIndx = reader.GetInt32(reader.GetOrdinal("UnitIndx"));
                            methode.use20_80 = reader.GetBoolean(reader.GetOrdinal("use20_80"));
                            methode.X0 = reader.GetDouble(reader.GetOrdinal("X0"));
                            methode.X1 = reader.GetDouble(reader.GetOrdinal("X1"));
                            methode.X2 = reader.GetDouble(reader.GetOrdinal("X2"));
                            methode.X3 = reader.GetDouble(reader.GetOrdinal("X3"));
                            methode.X4 = reader.GetDouble(reader.GetOrdinal("X4"));
                            methode.Xln = reader.GetDouble(reader.GetOrdinal("XLn"));
                            methode.Zitierform = reader["Zitierform"].ToString();
                            methode.ZitierformLocale = reader.GetInt32(reader.GetOrdinal("ZitierformLocale"));
                            // The database column AllowKorrectionValue maps to KorekturFlagValue;
                            // the save procedures send it back under the column name.
                            methode.KorekturFlagValue = reader.GetInt32(reader.GetOrdinal("AllowKorrectionValue"));
                            methode.TestWl = reader.GetInt32(reader.GetOrdinal("TestWl"));

                            // A stored UnitIndx of -1 becomes 0 in memory before the lookup; e.g.
                            // -1 turns into 0 and then matches the unit with indx 0, if one was
                            // loaded. A later save writes 0, not -1.
                            if (methode.UnitIndx == -1)
                                methode.UnitIndx = 0;
                            // Unit lookup works like the language lookup: a probe with only indx
                            // set, matched through the unit type's Equals. When no unit matches,
                            // methode.Unit is left unset.
                            PF12Plus_Unit comp = new PF12Plus_Unit();
                            comp.indx = (Int32)methode.UnitIndx;
                            Int32 index = m_Units.IndexOf(comp);
                            if (index > -1)
                            {
                                methode.Unit = m_Units[index];
                            }

                            // The same object goes into both lists, so an edit through one list is
                            // seen through the other.
                            m_Methoden.Add(methode);
                            tst.Methods.Add(methode);
                        }
                        conn.Close();
                    }
                }
                    // Auditoren laden -------------------------------------------------------------------------------
                    using (SqlConnection conn = new SqlConnection(m_strConnection))
                    {
                        SqlCommand cmd = conn.CreateCommand();
                        // No ORDER BY, so auditor names arrive in whatever order the server
                        // returns them.
                        cmd.CommandText = "Select * from [db_owner].[PF12Plus_TestAuditors]";
                        cmd.Connection.Open();
                        SqlDataReader reader = cmd.ExecuteReader();
                        while (reader.Read())
                        {
                            // Names are lower-cased on load; duplicates differing only in case end
                            // up as repeated entries.
                            AuditUsers.Add(reader["Name"].ToString().ToLower());
                        }
                        cmd.Connection.Close();
                    }


                    // Editor laden -------------------------------------------------------------------------------
                    using (SqlConnection conn = new SqlConnection(m_strConnection))
                    {
                        SqlCommand cmd = conn.CreateCommand();
                        cmd.CommandText = "Select * from [db_owner].[PF12Plus_TestEditors]";
                        cmd.Connection.Open();
                        SqlDataReader reader = cmd.ExecuteReader();
                        while (reader.Read())
                        {
                            EditUsers.Add(reader["Name"].ToString().ToLower());
                        }
                        cmd.Connection.Close();
                    }

                    // Festtexte laden -------------------------------------------------------------------------------
                    using (SqlConnection conn = new SqlConnection(m_strConnection))
                    {
                        SqlCommand cmd = conn.CreateCommand();
                        // Ordered by locale then text number, so m_Fixed, and with it the
                        // fixed-text commands in GetUpdateData, run language by language.
                        cmd.CommandText = "Select * from [db_owner].[PF12Plus_FixedTexts] order by localeNo, TextNo";
                        conn.Open();
                        SqlDataReader reader = cmd.ExecuteReader();
                        while (reader.Read())
                        {
                            // Like the test names: texts in a locale that is not in the language
                            // table are skipped.
                            PF12Plus_Language comp = new PF12Plus_Language();
                            comp.LocaleNo = reader.GetInt32(reader.GetOrdinal("localeNo"));
                            if (m_Languages.Contains(comp))
                            {
                                PF12Plus_FixedText txt = new PF12Plus_FixedText();
                                txt.Indx = reader.GetInt32(reader.GetOrdinal("indx"));
                                txt.TextNo = reader.GetInt32(reader.GetOrdinal("TextNo"));
                                // Stores the loaded language object rather than the probe, so
                                // txt.Language.LocaleNo is what SavePF12LanuageTableAsCSV later
                                // uses as a row index.
                                txt.Language = m_Languages[m_Languages.IndexOf(comp)];
                                txt.Text = reader["Text"].ToString();
                                m_Fixed.Add(txt);
                            }
                        }
                        conn.Close();
                    }
            }
            catch (Exception e)
            {
                // Shows only the exception text, without a caption.
                MessageBox.Show(e.Message);
                // Application.Exit asks the message loops to close and then returns, so control
                // leaves initData normally and the constructor completes.
                System.Windows.Forms.Application.Exit();
            }
        }

        // speichern -----------------------------------------------------------------
        private void UpdatePF12PlusTest(PF12Plus_Test tst)
        {
            // Writes only tests flagged as changed; a test with IsValid true is skipped entirely,
            // names included.
            if (!tst.IsValid)
            {
                using (SqlConnection conn = new SqlConnection(m_strConnection))
                {
                    SqlCommand cmd = conn.CreateCommand();
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    // PF12TestUpdate receives the whole test row keyed by Indx, plus the change
                    // date and user already stored on the test object; this method does not stamp
                    // them itself.
                    cmd.CommandText = "[db_owner].[PF12TestUpdate]";
                    cmd.Parameters.Add("@indx", System.Data.SqlDbType.Int);
                    cmd.Parameters.Add("@TestNo", System.Data.SqlDbType.Int);
                    cmd.Parameters.Add("@Parent", System.Data.SqlDbType.Int);
                    cmd.Parameters.Add("@Type", System.Data.SqlDbType.Int);
                    cmd.Parameters.Add("@Target", System.Data.SqlDbType.Int);
                    // Infos über Bearbeitung
                    cmd.Parameters.Add("@ChangeDate", System.Data.SqlDbType.DateTime);
                    cmd.Parameters.Add("@ChangeUser", System.Data.SqlDbType.NVarChar);

                    cmd.Parameters["@indx"].Value = tst.Indx;
                    cmd.Parameters["@TestNo"].Value = tst.Number;
                    cmd.Parameters["@Parent"].Value = tst.Parent;
                    cmd.Parameters["@Type"].Value = tst.TestType;
                    cmd.Parameters["@Target"].Value = tst.Target;
                    cmd.Parameters["@ChangeDate"].Value = tst.ChangeDate;
                    cmd.Parameters["@ChangeUser"].Value = tst.ChangeUser;
                    try
                    {
                        cmd.Connection.Open();
                        cmd.ExecuteNonQuery();
                    }
                    catch (Exception e)
                    {
                        // After showing the error, Exit returns and execution continues below.
                        MessageBox.Show(e.Message);
                        System.Windows.Forms.Application.Exit();
                    }
                    finally
                    {
                        conn.Close();
                    }

                    // Set whether or not the call succeeded, because Exit in the catch returns; a
                    // failed update therefore also marks the test as in sync.
                    tst.IsValid = true;
                }

                // Names are written after the test row and each is saved only if it is itself
                // flagged as changed.
                foreach (PF12Plus_testName nme in tst.Names)
                {
                    AddUpdatePF12PlusTestName(nme);
                }
            }
        }

        /// <summary>
        /// Records an audit only for a test that is in sync with the database (IsValid true); a
        /// test with unsaved edits is skipped without any message.
        /// </summary>
        public void AuditPF12PlusTest(PF12Plus_Test tst, String AuditUser)
        {
            if (tst.IsValid)
            {
                // AuditDate is stamped before the call and stays on the object even if the
                // procedure fails.
                tst.AuditDate = DateTime.Now;
                using (SqlConnection conn = new SqlConnection(m_strConnection))
                {
                    SqlCommand cmd = conn.CreateCommand();
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    cmd.CommandText = "[db_owner].[PF12TestAudit]";
                    cmd.Parameters.Add("@TestNo", System.Data.SqlDbType.Int);
                    // Infos über Überprüfung
                    cmd.Parameters.Add("@AuditDate", System.Data.SqlDbType.DateTime);
                    cmd.Parameters.Add("@AuditUser", System.Data.SqlDbType.NVarChar);

                    cmd.Parameters["@TestNo"].Value = tst.Number;
                    cmd.Parameters["@AuditDate"].Value = tst.AuditDate;
                    cmd.Parameters["@AuditUser"].Value = AuditUser;
                    try
                    {
                        cmd.Connection.Open();
                        cmd.ExecuteNonQuery();
                        // AuditUser is set only after the procedure ran without throwing, so it is
                        // the marker GetAuditedTestCount counts.
                        tst.AuditUser = AuditUser;
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show(e.Message);
                        System.Windows.Forms.Application.Exit();
                    }
                    finally
                    {
                        conn.Close();
                    }

                    tst.IsValid = true;
                }
            }
        }

        /// <summary>
        /// Adds or updates one test name when it is flagged as changed: a negative Indx means the
        /// name has no row yet and takes the add procedure, otherwise the update procedure by Indx.
        /// Both paths send the name text.
        /// </summary>
        private void AddUpdatePF12PlusTestName(PF12Plus_testName nme)
        {
            if (!nme.IsValid)
            {
                using (SqlConnection conn = new SqlConnection(m_strConnection))
                {
                    SqlCommand cmd = conn.CreateCommand();
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    // The add path keys the new row by locale number and test number, so
                    // nme.Language and nme.Test must be set; only their LocaleNo and Number are
                    // read.
                    if (nme.Indx < 0)
                    {
                        cmd.CommandText = "[db_owner].[PF12TestNameAdd]";
                        cmd.Parameters.Add("@localeNo", System.Data.SqlDbType.Int);
                        cmd.Parameters.Add("@TestNo", System.Data.SqlDbType.Int);
                        cmd.Parameters["@localeNo"].Value = nme.Language.LocaleNo;
                        cmd.Parameters["@TestNo"].Value = nme.Test.Number;
                    }
                    else
                    {
                        // The update path needs only the row key and the new text.
                        cmd.CommandText = "PF12TestNameUpdate";
                        cmd.Parameters.Add("@indx", System.Data.SqlDbType.Int);
                        cmd.Parameters["@indx"].Value = nme.Indx;
                    }

                    cmd.Parameters.Add("@TestName", System.Data.SqlDbType.NVarChar);
                    cmd.Parameters["@TestName"].Value = nme.Name;
                    try
                    {
                        cmd.Connection.Open();
                        // ExecuteScalar returns the first column of the first row; for the add
                        // procedure that value becomes the new name's Indx.
                        object result = cmd.ExecuteScalar();
                        // The key is taken only on the add path, so an update never overwrites an
                        // existing Indx. A non-int result makes the cast throw and ends up in the
                        // catch below.
                        if ((result != DBNull.Value) && (nme.Indx < 0))
                            nme.Indx = (Int32)result;
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show(e.Message);
                        System.Windows.Forms.Application.Exit();
                    }
                    finally
                    {
                        conn.Close();
                    }

                    // Set after the attempt in every case, so the name counts as in sync from here
                    // on.
                    nme.IsValid = true;
                }
            }
        }

        /// <summary>
        /// Inserts a method through PF12MethodAdd with all of its fields, the given user and the
        /// current time, then stores the returned key in ME.indx. Only the database and ME.indx
        /// change; Methoden and the test's Methods list are left as they are.
        /// </summary>
        public void AddPf12PlusMethode(PF12Plus_Methode ME, String User)
        {
            using (SqlConnection conn = new SqlConnection(m_strConnection))
            {
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = System.Data.CommandType.StoredProcedure;

                cmd.CommandText = "[db_owner].[PF12MethodAdd]";
                cmd.Parameters.Add("@Testnummer", System.Data.SqlDbType.Int);
                cmd.Parameters.Add("@Methode", System.Data.SqlDbType.Int);
                cmd.Parameters.Add("@Revision", System.Data.SqlDbType.Int);
                cmd.Parameters.Add("@ZitierformLocale", System.Data.SqlDbType.Int);
                // Zitierform is sent as NChar with no explicit size, so its length is taken from
                // the value.
                cmd.Parameters.Add("@Zitierform", System.Data.SqlDbType.NChar);
                cmd.Parameters.Add("@NeedZero", System.Data.SqlDbType.Bit);
                cmd.Parameters.Add("@Reaktionszeit", System.Data.SqlDbType.Int);
                cmd.Parameters.Add("@OffsetIndx", System.Data.SqlDbType.Int);
                cmd.Parameters.Add("@noOneTimeZero", System.Data.SqlDbType.Bit);
                cmd.Parameters.Add("@Filter", System.Data.SqlDbType.Int);
                cmd.Parameters.Add("@minVal", System.Data.SqlDbType.Float);
                cmd.Parameters.Add("@maxVal", System.Data.SqlDbType.Float);
                cmd.Parameters.Add("@E0", System.Data.SqlDbType.Float);
                cmd.Parameters.Add("@X4", System.Data.SqlDbType.Float);
                cmd.Parameters.Add("@X3", System.Data.SqlDbType.Float);
                cmd.Parameters.Add("@X2", System.Data.SqlDbType.Float);
                cmd.Parameters.Add("@X1", System.Data.SqlDbType.Float);
                cmd.Parameters.Add("@X0", System.Data.SqlDbType.Float);
                cmd.Parameters.Add("@Xln", System.Data.SqlDbType.Float);
                cmd.Parameters.Add("@UnitIndx", System.Data.SqlDbType.Int);
                cmd.Parameters.Add("@use20_80", System.Data.SqlDbType.Bit);
                cmd.Parameters.Add("@Stellen", System.Data.SqlDbType.Int);
                cmd.Parameters.Add("@AllowKorrectionValue", System.Data.SqlDbType.Int);
                cmd.Parameters.Add("@TestWl", System.Data.SqlDbType.Int);
                cmd.Parameters.Add("@ChangeUser", System.Data.SqlDbType.NVarChar);
                cmd.Parameters.Add("@ChangeDate", System.Data.SqlDbType.DateTime);
                cmd.Parameters["@Testnummer"].Value = ME.Testnummer;
                cmd.Parameters["@Methode"].Value = ME.Methode;
                cmd.Parameters["@Revision"].Value = ME.Revision;
                cmd.Parameters["@ZitierformLocale"].Value = ME.ZitierformLocale;
                cmd.Parameters["@Zitierform"].Value = ME.Zitierform;
                cmd.Parameters["@NeedZero"].Value = ME.NeedZero;
                cmd.Parameters["@Reaktionszeit"].Value = ME.Reaktionszeit;
                cmd.Parameters["@OffsetIndx"].Value = ME.OffsetIndx;
                cmd.Parameters["@noOneTimeZero"].Value = ME.noOneTimeZero;
                cmd.Parameters["@Filter"].Value = ME.Filter;
                cmd.Parameters["@minVal"].Value = ME.minVal;
                cmd.Parameters["@maxVal"].Value = ME.maxVal;
                cmd.Parameters["@E0"].Value = ME.E0;
                cmd.Parameters["@X4"].Value = ME.X4;
                cmd.Parameters["@X3"].Value = ME.X3;
                cmd.Parameters["@X2"].Value = ME.X2;
                cmd.Parameters["@X1"].Value = ME.X1;
                cmd.Parameters["@X0"].Value = ME.X0;
                cmd.Parameters["@Xln"].Value = ME.Xln;
                cmd.Parameters["@UnitIndx"].Value = ME.UnitIndx;
                cmd.Parameters["@use20_80"].Value = ME.use20_80;
                cmd.Parameters["@Stellen"].Value = ME.Stellen;
                cmd.Parameters["@AllowKorrectionValue"].Value = ME.KorekturFlagValue;
                cmd.Parameters["@TestWl"].Value = ME.TestWl;
                cmd.Parameters["@ChangeUser"].Value = User;
                // The change date is always the moment of the call; it is not read from the method
                // object.
                cmd.Parameters["@ChangeDate"].Value = DateTime.Now;
                try
                {
                    cmd.Connection.Open();
                    object result = cmd.ExecuteScalar();
                    // A DBNull result leaves ME.indx untouched.
                    if (result != DBNull.Value)
                        ME.indx = (Int32)result;
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.Message);
                    System.Windows.Forms.Application.Exit();
                }
                finally
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Same parameter set as AddPf12PlusMethode but runs PF12MethodUpdate and reads no result;
        /// which row is updated is decided by the procedure from the values sent, since ME.indx is
        /// not passed.
        /// </summary>
        public void SavePf12PlusMethode(PF12Plus_Methode ME, String User)
        {
            using (SqlConnection conn = new SqlConnection(m_strConnection))
            {
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = System.Data.CommandType.StoredProcedure;

                cmd.CommandText = "[db_owner].[PF12MethodUpdate]";
                cmd.Parameters.Add("@Testnummer", System.Data.SqlDbType.Int);
                cmd.Parameters.Add("@Methode", System.Data.SqlDbType.Int);
                cmd.Parameters.Add("@Revision", System.Data.SqlDbType.Int);
                cmd.Parameters.Add("@ZitierformLocale", System.Data.SqlDbType.Int);
                cmd.Parameters.Add("@Zitierform", System.Data.SqlDbType.NChar);
                cmd.Parameters.Add("@NeedZero", System.Data.SqlDbType.Bit);
                cmd.Parameters.Add("@Reaktionszeit", System.Data.SqlDbType.Int);
                cmd.Parameters.Add("@OffsetIndx", System.Data.SqlDbType.Int);
                cmd.Parameters.Add("@noOneTimeZero", System.Data.SqlDbType.Bit);
                cmd.Parameters.Add("@Filter", System.Data.SqlDbType.Int);
                cmd.Parameters.Add("@minVal", System.Data.SqlDbType.Float);
                cmd.Parameters.Add("@maxVal", System.Data.SqlDbType.Float);
                cmd.Parameters.Add("@E0", System.Data.SqlDbType.Float);
                cmd.Parameters.Add("@X4", System.Data.SqlDbType.Float);
                cmd.Parameters.Add("@X3", System.Data.SqlDbType.Float);
                cmd.Parameters.Add("@X2", System.Data.SqlDbType.Float);
                cmd.Parameters.Add("@X1", System.Data.SqlDbType.Float);
                cmd.Parameters.Add("@X0", System.Data.SqlDbType.Float);
                cmd.Parameters.Add("@Xln", System.Data.SqlDbType.Float);
                cmd.Parameters.Add("@UnitIndx", System.Data.SqlDbType.Int);
                cmd.Parameters.Add("@use20_80", System.Data.SqlDbType.Bit);
                cmd.Parameters.Add("@Stellen", System.Data.SqlDbType.Int);
                cmd.Parameters.Add("@AllowKorrectionValue", System.Data.SqlDbType.Int);
                cmd.Parameters.Add("@TestWl", System.Data.SqlDbType.Int);
                cmd.Parameters.Add("@ChangeUser", System.Data.SqlDbType.NVarChar);
                cmd.Parameters.Add("@ChangeDate", System.Data.SqlDbType.DateTime);
                cmd.Parameters["@Testnummer"].Value = ME.Testnummer;
                cmd.Parameters["@Methode"].Value = ME.Methode;
                cmd.Parameters["@Revision"].Value = ME.Revision;
                cmd.Parameters["@ZitierformLocale"].Value = ME.ZitierformLocale;
                cmd.Parameters["@Zitierform"].Value = ME.Zitierform;
                cmd.Parameters["@NeedZero"].Value = ME.NeedZero;
                cmd.Parameters["@Reaktionszeit"].Value = ME.Reaktionszeit;
                cmd.Parameters["@OffsetIndx"].Value = ME.OffsetIndx;
                cmd.Parameters["@noOneTimeZero"].Value = ME.noOneTimeZero;
                cmd.Parameters["@Filter"].Value = ME.Filter;
                cmd.Parameters["@minVal"].Value = ME.minVal;
                cmd.Parameters["@maxVal"].Value = ME.maxVal;
                cmd.Parameters["@E0"].Value = ME.E0;
                cmd.Parameters["@X4"].Value = ME.X4;
                cmd.Parameters["@X3"].Value = ME.X3;
                cmd.Parameters["@X2"].Value = ME.X2;
                cmd.Parameters["@X1"].Value = ME.X1;
                cmd.Parameters["@X0"].Value = ME.X0;
                cmd.Parameters["@Xln"].Value = ME.Xln;
                cmd.Parameters["@UnitIndx"].Value = ME.UnitIndx;
                cmd.Parameters["@use20_80"].Value = ME.use20_80;
                cmd.Parameters["@Stellen"].Value = ME.Stellen;
                cmd.Parameters["@AllowKorrectionValue"].Value = ME.KorekturFlagValue;
                cmd.Parameters["@TestWl"].Value = ME.TestWl;
                cmd.Parameters["@ChangeUser"].Value = User;
                // As with adding, the stored change date is the call time.
                cmd.Parameters["@ChangeDate"].Value = DateTime.Now;
                try
                {
                    cmd.Connection.Open();
                    cmd.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.Message);
                    System.Windows.Forms.Application.Exit();
                }
                finally
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Joins the update commands of every loaded test in TestNo order, one command per line; a
        /// test whose GetUpdateCommands returns null adds nothing.
        /// </summary>
        public String GetMethodFile()
        {
            StringBuilder sb = new StringBuilder();
            foreach (var tst in m_Teste)
            {
                // A test without names has no commands.
                foreach(var cmd in tst.GetUpdateCommands() ?? Enumerable.Empty<string>())               
                    sb.AppendLine(cmd);                
            }
            return sb.ToString();
        }


        /// <summary>
        /// Builds a command package: a new GUID, the creation time, the creator and the version
        /// number, then the fixed opening commands, commands for units, fixed texts and selected
        /// tests, and a closing command. Tests are included only when their Target is at most
        /// selDevice_Major; with the default -1 only tests whose Target is -1 or lower are sent.
        /// </summary>
        public CPF12PlusUpdateData GetUpdateData(String UserName, Int32 no = 0, Int32 selDevice_Major=-1)
        {
            CPF12PlusUpdateData updateData = new CPF12PlusUpdateData();
            // Each call gets a fresh GUID, so two packages built from the same data still differ.
            updateData.DataGuid = Guid.NewGuid();
            updateData.CreationDate = DateTime.Now;
            updateData.Creator = UserName;
            updateData.Version = no;

            updateData.Commands.Add("BUM");
            updateData.Commands.Add("RESET");
            // The version number is sent as its decimal string; e.g. no = 4 gives "STV;4".
            updateData.Commands.Add("STV;" + no.ToString());

            foreach (var unt in m_Units)
            {
                // Units with indx 0 or below are not sent, which includes the unit that methods
                // stored with UnitIndx -1 are mapped to.
                if (unt.indx > 0)
                    updateData.Commands.Add(unt.GetPhotometerCommand());
            }

            foreach (var txt in m_Fixed)
            {
                updateData.Commands.Add(txt.GetPhotometerCommand());
            }


            // Tracks per test whether it produced at least one command, so only tests that
            // actually sent something are listed in the message.
            Boolean gesetzt = false;
            // Resets the shared Message text on every call; the indices of sent tests are appended
            // below, each followed by "; ".
            Message.Message_Text = "Gesendete Testdaten: Indx = ";
            foreach (var tst in m_Teste)
            {
                // Example: with selDevice_Major 2, tests with Target 0, 1 or 2 are included and a
                // test with Target 3 is not.
                if (tst.Target <= selDevice_Major)
                {
                    gesetzt = false;
                    foreach (var cmd in tst.GetUpdateCommands() ?? Enumerable.Empty<string>())
                    {
                        updateData.Commands.Add(cmd);
                        gesetzt = true;
                    }
                    // Example: if tests 3 and 7 produced commands the text becomes "Gesendete
                    // Testdaten: Indx = 3; 7; " and the step below trims it to "...Indx = 3; 7".
                    if(gesetzt)
                        Message.Message_Text += tst.Indx.ToString() + "; ";
                }
            }
            // letztes Trennzeichen entfernen
            if (Message.Message_Text.EndsWith("; "))
                Message.Message_Text = Message.Message_Text.Substring(0,Message.Message_Text.Length-"; ".Length);

            // The closing command is added last, after all test commands.
            updateData.Commands.Add("RUM");
            return updateData;
        }

        /// <summary>
        /// Public entry for saving one test; it goes through the IsValid check, so an unchanged
        /// test is not written.
        /// </summary>
        public void SaveTestdata(PF12Plus_Test TestData)
        {
            UpdatePF12PlusTest(TestData);
        }


        /// <summary>
        /// Reads a semicolon-separated file and adds each name as a new database row. Only lines
        /// with exactly four fields are used; field 0 is ignored, field 1 is the test number, field
        /// 2 the locale number and field 3 the name. Example: "a;12;3;Name" adds "Name" for test 12
        /// in locale 3.
        /// </summary>
        public void ImportTestNamesFromFile(String path)
        {
            // Uses the system's default ANSI code page, so the file must be written in the same
            // code page to keep accented characters.
            using (StreamReader sr = new StreamReader(path, Encoding.Default))
            {
                while (!sr.EndOfStream)
                {
                    // Lines with more or fewer than four fields, including empty lines and names
                    // containing ';', are skipped by the check below.
                    string[] items = sr.ReadLine().Split(new char[] { ';' });
                    if (items.Length == 4)
                    {
                        // Int32.Parse throws on a non-numeric field; nothing here catches it, so
                        // the import stops at that line, with earlier lines already saved.
                        Int32 TestNo = Int32.Parse(items[1]);
                        Int32 localeNo = Int32.Parse(items[2]);
                        string testName = items[3];
                        // Index -1 sends the name down the add path; the test and language are
                        // bare objects carrying only their numbers, which is all the add path
                        // reads. The in-memory collections are not updated.
                        PF12Plus_testName nme = new PF12Plus_testName(-1,new PF12Plus_Test() {Number=TestNo },testName, new PF12Plus_Language() {LocaleNo=localeNo });
                        AddUpdatePF12PlusTestName(nme);
                    }
                }
            }
        }
        /// <summary>
        /// Counts the tests loaded at construction; later database changes are not reflected.
        /// </summary>
        public Int32 GetTestCount()
        {
            return m_Teste.Count;
        }


        /// <summary>
        /// A test counts as audited when its AuditUser holds any non-blank text; loaded NULLs were
        /// turned into "", so they do not count.
        /// </summary>
        public Int32 GetAuditedTestCount()
        {
            return Teste.Where(k => (k.AuditUser != null) && (k.AuditUser.Trim() != "")).Count();
        }

        /// <summary>
        /// Asks the PF12Plus_VersionPossible procedure whether a new release may be created. A null
        /// result, which means no rows, gives false.
        /// </summary>
        public Boolean IsReleasePossible()
        {
            Boolean ret = false;
            using (SqlConnection conn = new SqlConnection(m_strConnection))
            {
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                cmd.CommandText = "[db_owner].[PF12Plus_VersionPossible]";
                cmd.Connection.Open();
                object result = cmd.ExecuteScalar();
                // The result is cast straight to Boolean, so the procedure must return a bit value
                // in its first column.
                if (result != null)
                {
                    ret =(Boolean) result;
                }
                cmd.Connection.Close();
            }

            return ret;
        }

        /// <summary>
        /// Returns the highest stored release number, or 0 when the table has no rows, because MAX
        /// over no rows yields NULL, which arrives as DBNull.
        /// </summary>
        public Int32 GetActualVersion()
        {
            using (SqlConnection conn = new SqlConnection(m_strConnection))
            {
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandText = "Select max([Version]) from [db_owner].[PF12Plus_ValidatedTestsets]";
                cmd.Connection.Open();
                object result =cmd.ExecuteScalar();
                cmd.Connection.Close();
                // Example: stored versions 1 to 4 give 4; an empty table gives 0, so the first
                // release created is number 1.
                if (result != DBNull.Value)
                {
                    return (Int32)result;
                }
                else
                    return 0;
            }
        }

        /// <summary>
        /// Creates the next release: takes the current highest version plus one, builds a command
        /// package for that number and stores it in both binary and XML form with the user as
        /// validator.
        /// </summary>
        public void CreateNewRelease(String UserName)
        {
            int actVer = GetActualVersion() + 1;
            // Passes -1 as the device limit, so the package holds only tests whose Target is -1 or
            // lower.
            CPF12PlusUpdateData ret = GetUpdateData(UserName, actVer,-1);
            using (SqlConnection conn = new SqlConnection(m_strConnection))
            {
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                // The version number is not sent as a parameter; it travels inside the serialized
                // package, where GetUpdateData put it.
                cmd.CommandText = "[db_owner].[PF12Plus_InsertVersion]";
                cmd.Parameters.Add("@BinData", SqlDbType.VarBinary);
                cmd.Parameters.Add("@XmlData", SqlDbType.NVarChar);
                cmd.Parameters.Add("@Validator", SqlDbType.NVarChar);
                // The same package object is serialized twice, so the binary and XML forms
                // describe identical data.
                cmd.Parameters["@BinData"].Value = CPF12PlusUpdateData.SaveBin(ret);
                cmd.Parameters["@XmlData"].Value = CPF12PlusUpdateData.SaveXml(ret);
                cmd.Parameters["@Validator"].Value = UserName;
                cmd.Connection.Open();
                cmd.ExecuteScalar();
                cmd.Connection.Close();
            }
        }

        /// <summary>
        /// Reads the binary form of the highest stored release and deserializes it; returns null
        /// when no row or no data exists for that number.
        /// </summary>
        public CPF12PlusUpdateData GetActualReleaseVersion()
        {
            CPF12PlusUpdateData ret = null;
            int actVer = GetActualVersion();
            using (SqlConnection conn = new SqlConnection(m_strConnection))
            {
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.Text;
                // The version is looked up with a parameter, not by building the SQL text.
                cmd.CommandText = "Select [BinData] from [db_owner].[PF12Plus_ValidatedTestsets] where [Version] = @No";
                cmd.Parameters.Add("@No", SqlDbType.Int);
                cmd.Parameters["@No"].Value = actVer;
                cmd.Connection.Open();
                Byte[] data = cmd.ExecuteScalar() as Byte[];
                cmd.Connection.Close();
                if (data != null)
                {
                    ret = CPF12PlusUpdateData.LoadBin(data);
                    // Version is overwritten with the number used for the lookup, so it matches
                    // the table even if the stored package holds a different value.
                    ret.Version = actVer;
                }
            }
            return ret;
        }

        /// <summary>
        /// XML counterpart of GetActualReleaseVersion: same lookup by highest version, same null
        /// return when nothing is found, but the package is rebuilt from the stored XML text.
        /// </summary>
        public CPF12PlusUpdateData GetActualReleaseVersionXML()
        {
            CPF12PlusUpdateData ret = null;
            int actVer = GetActualVersion();
            using (SqlConnection conn = new SqlConnection(m_strConnection))
            {
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.Text;
                cmd.CommandText = "Select [XmlData] from [db_owner].[PF12Plus_ValidatedTestsets] where [Version] = @No";
                cmd.Parameters.Add("@No", SqlDbType.Int);
                cmd.Parameters["@No"].Value = actVer;
                cmd.Connection.Open();
                // The "as string" cast turns a NULL column or a missing row into null, which leads
                // to the null return.
                string xmlStr = cmd.ExecuteScalar() as string;
                cmd.Connection.Close();
                if (xmlStr != null)
                {
                    ret = CPF12PlusUpdateData.LoadXmlFromString(xmlStr);
                    ret.Version = actVer;
                }
            }
            return ret;
        }

        /// <summary>
        /// Writes the fixed texts as a CSV grid: one header row of text numbers, then one row per
        /// locale number from 0 to the highest, each cell holding the text for that locale and
        /// number or empty. Example: highest locale 2 and highest text number 1 give the header
        /// ";0;1" and rows like "0;a;b;".
        /// </summary>
        public void SavePF12LanuageTableAsCSV(String path)
        {
            // With no languages or no fixed texts, Max throws InvalidOperationException, so both
            // lists must hold at least one entry.
            int maxLang = Languages.Select(k => k.LocaleNo).Max();
            int maxLine = m_Fixed.Select(k => k.TextNo).Max();
            // Locale and text numbers are used directly as array indices, so both must be
            // non-negative; gaps simply become empty cells.
            String[,] language = new String[maxLang + 1, maxLine + 1];
            StringBuilder sb = new StringBuilder();

            foreach (var itm in m_Fixed)
            {
                // A later text with the same locale and number overwrites an earlier one in the
                // grid.
                language[itm.Language.LocaleNo, itm.TextNo] = itm.Text;
            }

            // CSV Kopfzeile erzeugen
            for (int lineNo = 0; lineNo < maxLine + 1; lineNo++)
            {
                // Each header cell is preceded by ';', leaving the first column empty above the
                // locale numbers.
                sb.Append(";" + lineNo.ToString());
            }
            sb.AppendLine();
            // Sprache für Sprache durch gehen 
            for (int langNo = 0; langNo < maxLang + 1; langNo++)
            {
                // Every row starts with its locale number, including numbers that have no language
                // entry; such rows are all empty cells.
                sb.Append(langNo.ToString() + ";");
                
                for (int lineNo = 0; lineNo < maxLine + 1; lineNo++)
                {
                    if (language[langNo, lineNo] == null)
                        language[langNo, lineNo] = "";

                    // Line breaks are removed so that each locale stays on one CSV line.
                    language[langNo, lineNo] = language[langNo, lineNo].Replace("\r", "").Replace("\n", "");
                    sb.Append(language[langNo, lineNo] + ";");
                }
                sb.AppendLine();
            }

            // false overwrites any existing file; the text is written in the system's default code
            // page, matching what ImportTestNamesFromFile reads.
            using (var outfile = new StreamWriter(path, false,Encoding.Default))
            {
                outfile.Write(sb.ToString());
                outfile.Flush();
                outfile.Close();

            }

        }

    }
}
