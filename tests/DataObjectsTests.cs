/*
 * Checks the data objects without a database. It covers the photometer commands a test and its
 * methods produce, how the filter and correction bits map to flags, display names in the shared
 * actual language, and what cloning copies. The helpers build a chlorine test whose values recur
 * in the expected strings.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using Pf12pDataObjects;
using Xunit;

public class DataObjectsTests
{
    /// <summary>
    /// Indx and LocaleNo both take localeNo, so two languages with the same number and different
    /// texts count as one, as the language set check in TestNamesShowInTheActualLanguage expects.
    /// </summary>
    static PF12Plus_Language Lang(int localeNo, string text)
    {
        return new PF12Plus_Language { Indx = localeNo, LocaleNo = localeNo, LocaleText = text };
    }

    static PF12Plus_Methode Chlorine()
    {
        return new PF12Plus_Methode
        {
            Testnummer = 12, Methode = 1, Revision = 2, Zitierform = " Cl2 ", Filter = 2,
            minVal = 0.05, maxVal = 6.5, Stellen = 2, Unit = new PF12Plus_Unit { indx = 4, Unit = "mg/l" },
        };
    }

    /// <summary>
    /// Each PF12Plus_testName constructor call adds the name to the given test. The first call
    /// gives the menu name and the second a further language name.
    /// </summary>
    static PF12Plus_Test ChlorineTest(PF12Plus_Language first, PF12Plus_Language second)
    {
        var test = new PF12Plus_Test { Indx = 5, Number = 12, Parent = 3, TestType = 1, Target = -1 };
        new PF12Plus_testName(7, test, "Chlor", first);
        new PF12Plus_testName(8, test, "Chlorine", second);
        return test;
    }

    [Fact]
    public void TestCommandsWrapMenuNamesAndMethodsInSttuAndSatu()
    {
        var test = ChlorineTest(Lang(1, "Deutsch"), Lang(2, "English"));
        new PF12Plus_testName(9, test, "Cloro", Lang(3, "Italiano"));
        test.Methods.Add(Chlorine());

        // The expected order is STTU, then SMNU with number, parent, type, target and first name,
        // then one LAMNU per further name with its locale number, then one WTDTA per method, then
        // SATU. In WTDTA, 121 is test 12 followed by method 1, and Zitierform appears trimmed.
        Assert.Equal(new[] { "STTU;12", "SMNU;12;3;1;-1;Chlor", "LAMNU;12;2;Chlorine", "LAMNU;12;3;Cloro",
            "WTDTA;121;2;0;Cl2;1;0;0;1;2;0.05;6.5;0;0;0;0;1;0;0;4;1;2;0;0", "SATU;12" }, test.GetUpdateCommands());
        // A test without any name gives null rather than an empty list.
        Assert.Null(new PF12Plus_Test { Number = 13 }.GetUpdateCommands());
        Assert.Equal("WUN;4;mg/l", new PF12Plus_Unit { indx = 4, Unit = " mg/l " }.GetPhotometerCommand());
        Assert.Equal("SFTX;5;2;Zero", new PF12Plus_FixedText { TextNo = 5, Language = Lang(2, "English"), Text = "Zero" }.GetPhotometerCommand());
    }

    [Fact]
    public void MethodCommandWritesPointDecimalsAndRestoresTheCulture()
    {
        CultureInfo before = Thread.CurrentThread.CurrentCulture;
        // German culture uses a comma as decimal separator. The points in the command show that
        // the method formats independently of the culture and leaves the culture unchanged
        // afterwards.
        Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            Assert.Contains(";0.05;6.5;", Chlorine().GetUpdateCommand());
            Assert.Equal("de-DE", Thread.CurrentThread.CurrentCulture.Name);
        }
        finally
        {
            Thread.CurrentThread.CurrentCulture = before;
        }
    }

    [Fact]
    public void FilterMaskAndFlagsFollowEachOther()
    {
        var m = new PF12Plus_Methode { Filter = 2 | 64 | 256 | 512 };
        Assert.Equal(new[] { false, true, false, false, false, false, true, true, true }, new[] { m.Filter_345, m.Filter_436,
            m.Filter_470, m.Filter_540, m.Filter_585, m.Filter_620, m.Filter_690, m.Filter_Invers, m.Filter_Spezial });

        m.Filter_436 = false;
        m.Filter_345 = true;
        m.Filter_470 = m.Filter_540 = m.Filter_585 = m.Filter_620 = true;
        // Bit values are 345 = 1, 436 = 2, 470 = 4, 540 = 8, 585 = 16, 620 = 32 and 690 = 64, with
        // Invers and Spezial taking 256 and 512. Clearing those two therefore leaves 125.
        Assert.Equal(1 + 4 + 8 + 16 + 32 + 64 + 256 + 512, m.Filter);
        m.Filter_Spezial = m.Filter_Invers = false;
        Assert.Equal(125, m.Filter);
        m.Filter = 0;
        Assert.False(m.Filter_345 || m.Filter_690);
    }

    [Fact]
    public void KorrectionFlagsAreTheTwoLowBitsOfKorekturFlagValue()
    {
        // Bit 0 is AllowKorrectionValue and bit 1 is KorrectionValueNull. Starting from 2, setting
        // the first gives 3, and clearing the second then gives 1.
        var m = new PF12Plus_Methode { KorekturFlagValue = 2 };
        Assert.False(m.AllowKorrectionValue);
        Assert.True(m.KorrectionValueNull);
        m.AllowKorrectionValue = true;
        Assert.Equal(3, m.KorekturFlagValue);
        m.KorrectionValueNull = false;
        Assert.Equal(1, m.KorekturFlagValue);
    }

    [Fact]
    public void MethodNameShowsStellenDecimalsAndCloneCopiesTheMethod()
    {
        CultureInfo before = Thread.CurrentThread.CurrentCulture;
        Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
        try
        {
            var m = Chlorine();
            m.indx = 17;
            m.KorekturFlagValue = 1;
            // Name is built from the three-digit test number, the method, min and max with Stellen
            // decimals, the unit, and the untrimmed Zitierform after a space. The leading space of
            // " Cl2 " therefore makes two spaces.
            Assert.Equal("012-1 : 0.05 - 6.50 mg/l  Cl2 ", m.Name);
            m.Stellen = 0;
            // With Stellen 0 the range is rounded to whole numbers: 0.05 becomes 0 and 6.5 becomes
            // 7.
            Assert.Equal("012-1 : 0 - 7 mg/l  Cl2 ", m.Name);
            Assert.Equal("031-2 : 0 - 11  NO3-N", new PF12Plus_Methode { Testnummer = 31, Methode = 2, Zitierform = "NO3-N", minVal = 0.2, maxVal = 11.3 }.Name);

            var clone = (PF12Plus_Methode)m.Clone();
            // Clone negates indx, so 17 becomes -17, but shares the same Unit object.
            Assert.Equal(-17, clone.indx);
            Assert.Same(m.Unit, clone.Unit);
            Assert.True(clone.Filter_436 && clone.AllowKorrectionValue);
            Assert.Equal(m.GetUpdateCommand(), clone.GetUpdateCommand());
        }
        finally
        {
            Thread.CurrentThread.CurrentCulture = before;
        }
    }

    [Fact]
    public void TestNamesShowInTheActualLanguage()
    {
        PF12Plus_Language de = Lang(1, "Deutsch"), en = Lang(2, "English");
        var test = ChlorineTest(de, en);
        // AktLanguage is static, so this setting changes names for every test object in the
        // process.
        PF12Plus_Test.AktLanguage = en;
        Assert.Equal("Chlorine", test.localeName);
        Assert.Equal("012 : Chlorine", test.Name);
        Assert.Equal("012 : Chlorine", test.ToString());
        Assert.Equal("TestNo: 13", new PF12Plus_Test { Number = 13 }.ToString());
        Assert.Single(new HashSet<PF12Plus_Language> { de, Lang(1, "German") });
    }

    [Fact]
    public void WithoutANameInTheActualLanguageTheFirstNameShowsAndSettingOneAddsIt()
    {
        var test = ChlorineTest(Lang(1, "Deutsch"), Lang(2, "English"));
        var italiano = Lang(3, "Italiano");
        PF12Plus_Test.AktLanguage = italiano;
        Assert.Equal("", test.localeName);
        Assert.Equal("012 : Chlor", test.Name);
        Assert.Equal(2, test.Names.Count);

        test.localeName = "Cloro";
        // The first set adds a name in the actual language and the second renames that same name.
        // The new name is unsaved: Indx -1 and not valid.
        test.localeName = "Cloro libero";
        Assert.Equal(new[] { "Chlor", "Chlorine", "Cloro libero" }, test.Names.Select(n => n.Name));
        Assert.Equal(-1, test.Names[2].Indx);
        Assert.False(test.Names[2].IsValid);
    }

    [Fact]
    public void TestCloneNegatesIndxAndKeepsNamesWithTheirValidity()
    {
        var test = ChlorineTest(Lang(1, "Deutsch"), Lang(2, "English"));
        test.Names[0].IsValid = true;
        test.Methods.Add(Chlorine());

        var clone = (PF12Plus_Test)test.Clone();
        // Cloning negates Indx and copies each name with its IsValid, but copies no methods, so
        // the clone's commands lack the WTDTA lines.
        Assert.Equal(-5, clone.Indx);
        Assert.Equal(new[] { true, false }, clone.Names.Select(n => n.IsValid));
        Assert.Empty(clone.Methods);
        Assert.False(clone.IsValid);
        Assert.Equal(test.GetUpdateCommands().Where(c => !c.StartsWith("WTDTA")), clone.GetUpdateCommands());
    }
}
