-- A small sample database for the tests and the example: three languages, units, three tests
-- with names in two languages and their methods, fixed texts in two languages, one auditor and
-- one editor. Every test is audited after its last change.

INSERT INTO [db_owner].[PF12Plus_Languages] ([localeNo], [Bezeichnung])
VALUES (1, N'Deutsch'), (2, N'English'), (3, N'Français');

INSERT INTO [db_owner].[PF12Plus_Units] ([UnitIndx], [Unit])
VALUES (0, N''), (1, N'mg/l'), (2, N'°dH'), (3, N'mmol/l');

INSERT INTO [db_owner].[PF12Plus_TestData] ([TestNo], [Parent], [Type], [Target], [ChangeUser], [ChangeDate], [AuditUser], [AuditDate])
VALUES (12, 0, 1, -1, N'bernd', '2026-01-15T10:00:00.000', N'anna', '2026-01-16T09:00:00.000'),
       (20, 0, 1, -1, N'bernd', '2026-01-15T11:00:00.000', N'anna', '2026-01-16T09:05:00.000'),
       (31, 0, 1, 2, N'bernd', '2026-01-15T12:00:00.000', N'anna', '2026-01-16T09:10:00.000');

INSERT INTO [db_owner].[PF12Plus_TestNames] ([TestNo], [localeNo], [TestName])
VALUES (12, 1, N'Chlor'), (12, 2, N'Chlorine'),
       (20, 1, N'Gesamthärte'), (20, 2, N'Total hardness'),
       (31, 1, N'Nitrat'), (31, 2, N'Nitrate');

INSERT INTO [db_owner].[PF12Plus_Methoden] ([Testnummer], [Methode], [Revision], [ZitierformLocale],
    [Zitierform], [NeedZero], [Reaktionszeit], [OffsetIndx], [noOneTimeZero], [Filter], [minVal],
    [maxVal], [E0], [X4], [X3], [X2], [X1], [X0], [XLn], [UnitIndx], [use20_80], [Stellen],
    [AllowKorrectionValue], [TestWl], [ChangeUser], [ChangeDate])
VALUES (12, 1, 1, 0, N'Cl2', 1, 0, 0, 1, 8, 0.05, 6.0, 0, 0, 0, 0.12, 3.5, -0.02, 0, 1, 1, 2, 1, 530, N'bernd', '2026-01-15T10:00:00.000'),
       (12, 2, 1, 0, N'Cl2 total', 1, 120, 0, 1, 8, 0.05, 6.0, 0, 0, 0, 0.1, 3.4, 0, 0, 1, 1, 2, 3, 530, N'bernd', '2026-01-15T10:00:00.000'),
       (20, 1, 2, 0, N'CaCO3', 1, 0, 1, 0, 64, 0, 30.0, 0, 0, 0, 0, 28.5, 0.3, 0, 2, 0, 1, 0, 690, N'bernd', '2026-01-15T11:00:00.000'),
       (31, 1, 1, 0, N'NO3', 0, 300, 0, 1, 260, 1, 50.0, 0, 0, 0, 0, 41.2, 0, 0, -1, 1, 0, 0, 436, N'bernd', '2026-01-15T12:00:00.000');

INSERT INTO [db_owner].[PF12Plus_FixedTexts] ([TextNo], [localeNo], [Text])
VALUES (1, 1, N'Nullabgleich'), (2, 1, N'Messen'), (4, 1, N'Ergebnis'),
       (1, 2, N'Zero'), (2, 2, N'Measure'), (4, 2, N'Result');

INSERT INTO [db_owner].[PF12Plus_TestAuditors] ([Name]) VALUES (N'Anna');
INSERT INTO [db_owner].[PF12Plus_TestEditors] ([Name]) VALUES (N'Bernd');
