/*
 * Checks that CPF12PlusUpdateData round-trips through XML and binary, to a file and in memory, and
 * that the binary load refuses an object of another type.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using PFTestComandProzessor;
using Xunit;

public class UpdateDataTests
{
    static CPF12PlusUpdateData Release()
    {
        return new CPF12PlusUpdateData
        {
            Version = 3, DataGuid = Guid.NewGuid(), Creator = "anna", CreationDate = new DateTime(2026, 1, 2, 3, 4, 5),
            Commands = new List<string> { "BUM", "STV;3", "SMNU;12;3;1;-1;Härte", "RUM" },
        };
    }

    /// <summary>
    /// Compares field by field, since the loaded object is a separate instance.
    /// </summary>
    static void AssertSameData(CPF12PlusUpdateData expected, CPF12PlusUpdateData actual)
    {
        Assert.Equal(expected.Version, actual.Version);
        Assert.Equal(expected.DataGuid, actual.DataGuid);
        Assert.Equal(expected.Creator, actual.Creator);
        Assert.Equal(expected.CreationDate, actual.CreationDate);
        Assert.Equal(expected.Commands, actual.Commands);
    }

    [Fact]
    public void CommandSetRoundTripsAsXmlAndBinary()
    {
        var data = Release();
        string path = Path.GetTempFileName();
        try
        {
            CPF12PlusUpdateData.SaveXml(data, path);
            AssertSameData(data, CPF12PlusUpdateData.LoadXML(path));
            CPF12PlusUpdateData.SaveBin(data, path);
            AssertSameData(data, CPF12PlusUpdateData.LoadBin(path));
        }
        finally
        {
            File.Delete(path);
        }
        // Without a path, SaveXml returns a string and SaveBin a byte array, which the loaders
        // read back.
        AssertSameData(data, CPF12PlusUpdateData.LoadXmlFromString(CPF12PlusUpdateData.SaveXml(data)));
        AssertSameData(data, CPF12PlusUpdateData.LoadBin(CPF12PlusUpdateData.SaveBin(data)));
    }

    /// <summary>
    /// A serializable class with a Commands list like the real data, so that only the type differs.
    /// </summary>
    [Serializable]
    public class Foreign
    {
        public List<string> Commands = new List<string> { "BUM" };
    }

    [Fact]
    public void BinaryLoadRefusesAForeignType()
    {
        using (var stream = new MemoryStream())
        {
            new BinaryFormatter().Serialize(stream, new Foreign());
            // LoadBin throws rather than returning an object of another type.
            Assert.Throws<SerializationException>(() => CPF12PlusUpdateData.LoadBin(stream.ToArray()));
        }
    }
}
