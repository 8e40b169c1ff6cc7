/*
 * Runs CDataTier against a database built fresh for each test from the schema and sample data,
 * which hold tests 12, 20 and 31, all audited. Tests change data through one tier and read it back
 * through a new tier from Reload, so they check what reached the database rather than objects in
 * memory. A second class covers a database that cannot be reached.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DataTier;
using Pf12pDataObjects;
using Xunit;

/// <summary>
/// xUnit creates and disposes an instance per test, so each test has its own database process and
/// file.
/// </summary>
public class DataTierTests : IDisposable
{
    readonly Database m_db = new Database();
    readonly CDataTier m_tier;

    public DataTierTests()
    {
        m_tier = Reload();
    }

    public void Dispose()
    {
        m_db.Dispose();
    }

    CDataTier Reload()
    {
        return new CDataTier(m_db.ConnectionString);
    }

    PF12Plus_Test Test(CDataTier tier, int number)
    {
        return tier.Teste.Single(t => t.Number == number);
    }

    /// <summary>
    /// Setting change user and date marks a test as changed. The tests expect SaveTestdata to write
    /// a test only when these are set.
    /// </summary>
    static void Change(PF12Plus_Test test, DateTime when)
    {
        test.ChangeUser = "bernd";
        test.ChangeDate = when;
    }

    [Fact]
    public void LoadsLanguagesUnitsTestsNamesMethodsAndUsers()
    {
        Assert.Equal(new[] { 1, 2, 3 }, m_tier.Languages.Select(l => l.LocaleNo));
        // Loading makes the first language the static actual language.
        Assert.Same(m_tier.Languages[0], PF12Plus_Test.AktLanguage);
        Assert.Equal(new[] { "", "mg/l", "°dH", "mmol/l" }, m_tier.Einheiten.Select(u => u.Unit));
        Assert.Equal(new[] { 12, 20, 31 }, m_tier.Teste.Select(t => t.Number));

        PF12Plus_Test chlorine = m_tier.Teste[0];
        Assert.Equal(new object[] { 1, -1, 1, 0, "bernd", new DateTime(2026, 1, 15, 10, 0, 0), "anna", new DateTime(2026, 1, 16, 9, 0, 0), "", true },
            new object[] { chlorine.Indx, chlorine.Target, chlorine.TestType, chlorine.Parent, chlorine.ChangeUser, chlorine.ChangeDate,
                chlorine.AuditUser, chlorine.AuditDate, chlorine.AuditState, chlorine.IsValid });
        Assert.Equal(new[] { "Chlor", "Chlorine" }, chlorine.Names.Select(n => n.Name));
        Assert.Same(m_tier.Languages[1], chlorine.Names[1].Language);
        Assert.Equal("012 : Chlor", chlorine.Name);

        Assert.Equal(4, m_tier.Methoden.Count);
        Assert.Equal(new[] { "012-1", "012-2" }, chlorine.Methods.Select(m => m.Testnummer.ToString("000") + "-" + m.Methode));
        Assert.Same(m_tier.Einheiten[1], chlorine.Methods[0].Unit);
        Assert.Equal(new object[] { 0.05, 6.0, true, 8, true, 2, 530, 1 }, new object[] { chlorine.Methods[0].minVal, chlorine.Methods[0].maxVal,
            chlorine.Methods[0].NeedZero, chlorine.Methods[0].Filter, chlorine.Methods[0].Filter_540, chlorine.Methods[0].Stellen,
            chlorine.Methods[0].TestWl, chlorine.Methods[0].KorekturFlagValue });
        PF12Plus_Methode nitrate = Test(m_tier, 31).Methods.Single();
        // UnitIndx 0 resolves to the empty first unit, not to null.
        Assert.Equal(0, nitrate.UnitIndx);
        Assert.Same(m_tier.Einheiten[0], nitrate.Unit);

        Assert.Equal(new[] { "anna" }, m_tier.AuditUsers);
        Assert.Equal(new[] { "bernd" }, m_tier.EditUsers);
    }

    [Fact]
    public void LogsAMessageWithUserAndMachine()
    {
        Assert.True(m_tier.Set_MessageEntry("Pf12p.Tests", "release sent"));
        // The tier supplies the current user and machine name itself.
        Assert.Equal(new object[] { Environment.UserName, Environment.MachineName, "Pf12p.Tests", "release sent" },
            m_db.Rows("Select UserName, HostName, AppName, Message from [db_owner].[PF12_Messages]").Single());
    }

    [Fact]
    public void SavesAChangedTestWithItsChangedAndNewNames()
    {
        PF12Plus_Test hardness = Test(m_tier, 20);
        hardness.Target = 3;
        Change(hardness, new DateTime(2026, 2, 1, 8, 30, 0));
        hardness.Names[1].Name = "Hardness";
        // Index -1 marks a name not yet stored. Saving inserts it, gives it a database index
        // (checked to be above 6) and makes it valid.
        var french = new PF12Plus_testName(-1, hardness, "Dureté totale", m_tier.Languages[2]);
        m_tier.SaveTestdata(hardness);
        Assert.True(hardness.IsValid && french.IsValid);
        Assert.True(french.Indx > 6);

        PF12Plus_Test saved = Test(Reload(), 20);
        Assert.Equal(new object[] { 3, "bernd", new DateTime(2026, 2, 1, 8, 30, 0) }, new object[] { saved.Target, saved.ChangeUser, saved.ChangeDate });
        Assert.Equal(new[] { "Gesamthärte", "Hardness", "Dureté totale" }, saved.Names.Select(n => n.Name));
        Assert.Equal(french.Indx, saved.Names[2].Indx);
    }

    [Fact]
    public void OnlyChangedTestsAreWritten()
    {
        PF12Plus_Test chlorine = Test(m_tier, 12);
        // Only a name is renamed while change user and date stay as loaded, so the save leaves the
        // database unchanged.
        chlorine.Names[0].Name = "Chlor frei";
        m_tier.SaveTestdata(chlorine);
        Assert.Equal("Chlor", Test(Reload(), 12).Names[0].Name);

        var added = new PF12Plus_Test { Number = 40, Parent = 0, TestType = 1, Target = -1 };
        Change(added, new DateTime(2026, 2, 2));
        new PF12Plus_testName(-1, added, "Phosphat", m_tier.Languages[0]);
        m_tier.SaveTestdata(added);
        CDataTier reloaded = Reload();
        Assert.Equal("040 : Phosphat", Test(reloaded, 40).Name);
        // The new test raises the count to 4, but since it was never audited, the audited count
        // stays at 3.
        Assert.Equal(4, reloaded.GetTestCount());
        Assert.Equal(3, reloaded.GetAuditedTestCount());
    }

    [Fact]
    public void AuditsOnlyAnUnchangedTest()
    {
        m_tier.AuditPF12PlusTest(Test(m_tier, 12), "carl");
        PF12Plus_Test hardness = Test(m_tier, 20);
        // This parent change is never saved. The test expects an audit of a test with unsaved
        // changes to leave the earlier auditor in place.
        hardness.Parent = 12;
        m_tier.AuditPF12PlusTest(hardness, "carl");

        CDataTier reloaded = Reload();
        Assert.Equal("carl", Test(reloaded, 12).AuditUser);
        // The stored audit time may differ slightly from the object's, hence the 4 ms tolerance.
        Assert.Equal(Test(m_tier, 12).AuditDate, Test(reloaded, 12).AuditDate, TimeSpan.FromMilliseconds(4));
        Assert.Equal("anna", Test(reloaded, 20).AuditUser);
    }

    [Fact]
    public void AddsAndUpdatesAMethod()
    {
        var method = new PF12Plus_Methode { Testnummer = 31, Methode = 2, Revision = 1, Zitierform = "NO3-N", minVal = 0.2, maxVal = 11.3,
            X1 = 9.4, Filter = 4, UnitIndx = 1, Stellen = 1, TestWl = 436 };
        m_tier.AddPf12PlusMethode(method, "bernd");
        Assert.True(method.indx > 4);

        method.maxVal = 12.5;
        method.KorekturFlagValue = 3;
        m_tier.SavePf12PlusMethode(method, "bernd");
        PF12Plus_Methode saved = Test(Reload(), 31).Methods[1];
        Assert.Equal(method.indx, saved.indx);
        Assert.Equal(method.GetUpdateCommand(), saved.GetUpdateCommand());
    }

    [Fact]
    public void BuildsTheCommandSetForADevice()
    {
        var data = m_tier.GetUpdateData("anna", 7, 1);
        // A set is BUM, RESET and the version, then a WUN per unit except the empty one, then the
        // fixed texts language by language, then each selected test's commands, then RUM.
        var expected = new[] { "BUM", "RESET", "STV;7", "WUN;1;mg/l", "WUN;2;°dH", "WUN;3;mmol/l",
            "SFTX;1;1;Nullabgleich", "SFTX;2;1;Messen", "SFTX;4;1;Ergebnis", "SFTX;1;2;Zero", "SFTX;2;2;Measure", "SFTX;4;2;Result" }
            .Concat(Test(m_tier, 12).GetUpdateCommands()).Concat(Test(m_tier, 20).GetUpdateCommands()).Concat(new[] { "RUM" });
        Assert.Equal(expected, data.Commands);
        Assert.Equal(new object[] { 7, "anna" }, new object[] { data.Version, data.Creator });
        Assert.Equal("Gesendete Testdaten: Indx = 1; 2", m_tier.Message.Message_Text);
        // The third argument selects tests: with 1 the set holds tests 12 and 20, and with 2 it
        // holds test 31's commands.
        Assert.Contains("SATU;31", m_tier.GetUpdateData("anna", 7, 2).Commands);

        Assert.Equal(string.Concat(m_tier.Teste.SelectMany(t => t.GetUpdateCommands()).Select(c => c + Environment.NewLine)), m_tier.GetMethodFile());

        var unnamed = new PF12Plus_Test { Number = 40, Target = -1 };
        Change(unnamed, new DateTime(2026, 3, 2));
        // A saved test without names gives no commands, so neither the set nor the method file
        // changes.
        m_tier.SaveTestdata(unnamed);
        CDataTier reloaded = Reload();
        Assert.Equal(expected, reloaded.GetUpdateData("anna", 7, 1).Commands);
        Assert.Equal(m_tier.GetMethodFile(), reloaded.GetMethodFile());
    }

    [Fact]
    public void ImportsTestNamesFromAFileSkippingOtherFieldCounts()
    {
        string path = Path.GetTempFileName();
        // Only four-field lines are used, with the test number, locale number and name in fields
        // two to four. The five-field and three-field lines are skipped.
        File.WriteAllLines(path, new[] { "x;12;3;Chlore", "x;20;3;Durete;totale", "20;3;Durete", "x;31;3;Nitrate" });
        m_tier.ImportTestNamesFromFile(path);
        File.Delete(path);

        CDataTier reloaded = Reload();
        Assert.Equal("Chlore", Test(reloaded, 12).Names.Last().Name);
        Assert.Equal(2, Test(reloaded, 20).Names.Count);
        Assert.Equal(3, Test(reloaded, 31).Names.Last().Language.LocaleNo);
    }

    [Fact]
    public void CountsTestsAndAuditedTests()
    {
        Assert.Equal(3, m_tier.GetTestCount());
        Assert.Equal(3, m_tier.GetAuditedTestCount());
    }

    [Fact]
    public void CreatesNumberedReleasesAndReadsThemBack()
    {
        Assert.True(m_tier.IsReleasePossible());
        Assert.Equal(0, m_tier.GetActualVersion());
        m_tier.CreateNewRelease("anna");
        m_tier.CreateNewRelease("anna");
        Assert.Equal(2, m_tier.GetActualVersion());

        var binary = m_tier.GetActualReleaseVersion();
        var xml = m_tier.GetActualReleaseVersionXML();
        // A release holds the commands GetUpdateData gives for its version with -1 as the
        // selector.
        Assert.Equal(m_tier.GetUpdateData("anna", 2, -1).Commands, binary.Commands);
        Assert.Equal(new object[] { 2, "anna", binary.DataGuid, binary.Commands }, new object[] { xml.Version, xml.Creator, xml.DataGuid, xml.Commands });
        Assert.Equal(new object[] { 1, "anna" }, m_db.Rows("Select [Version], [Validator] from [db_owner].[PF12Plus_ValidatedTestsets]").First());
    }

    [Fact]
    public void AReleaseNeedsEveryTestAuditedAfterItsLastChange()
    {
        PF12Plus_Test hardness = Test(m_tier, 20);
        // A saved change after the last audit blocks a release until the test is audited again. An
        // added, unaudited test blocks it too.
        Change(hardness, new DateTime(2026, 3, 1));
        m_tier.SaveTestdata(hardness);
        Assert.False(m_tier.IsReleasePossible());
        m_tier.AuditPF12PlusTest(hardness, "anna");
        Assert.True(m_tier.IsReleasePossible());

        var added = new PF12Plus_Test { Number = 40, Target = -1 };
        Change(added, new DateTime(2026, 3, 2));
        m_tier.SaveTestdata(added);
        Assert.False(m_tier.IsReleasePossible());
    }

    [Fact]
    public void ExportsTheFixedTextsAsALanguageTable()
    {
        string path = Path.GetTempFileName();
        m_tier.SavePF12LanuageTableAsCSV(path);
        // The header numbers the texts 0 to 4. Each row starts with a locale number from 0 to 3
        // and carries one more separator than the header.
        Assert.Equal(new[] { ";0;1;2;3;4", "0;;;;;;", "1;;Nullabgleich;Messen;;Ergebnis;", "2;;Zero;Measure;;Result;", "3;;;;;;" },
            File.ReadAllLines(path));
        File.Delete(path);
    }
}

public class UnreachableDatabaseTests
{
    [Fact]
    public void GivesAWarningBoxAndEmptyCollections()
    {
        string caption = null;
        // The tier constructor shows a modal warning box and returns only once it closes. This
        // Windows Forms timer ticks inside the box's message loop, which lets the test read the
        // caption and close the box.
        using (var timer = new Timer { Interval = 100 })
        {
            // Runs in the warning box's modal loop, and closes the box.
            timer.Tick += (sender, e) =>
            {
                // ToList copies the forms first, because closing one changes OpenForms during the
                // loop.
                foreach (Form box in Application.OpenForms.Cast<Form>().ToList())
                {
                    caption = box.Text;
                    box.Close();
                }
            };
            timer.Start();
            // Nothing is expected to listen on port 1, and the three-second timeout keeps the
            // failure short.
            var tier = new CDataTier("Data Source=127.0.0.1,1;Initial Catalog=MN_I_PF_Testmanagement;User ID=pf;Password=pf;Connect Timeout=3");
            Assert.Equal("CDataTier::initBasisData", caption);
            Assert.Empty(tier.Languages);
            Assert.Empty(tier.Teste);
            Assert.Empty(tier.Einheiten);
        }
    }
}
