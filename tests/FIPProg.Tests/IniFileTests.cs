/*
 * Writes a three-section INI file to a temporary path. It checks that IniFile.Read takes a key
 * only from the section asked for, with serverport present in two sections. It also expects an
 * empty string for a key missing there, for a deleted file and for a null path.
 */
using System.IO;
using WELTETIX;
using Xunit;

namespace FIPProg.Tests
{
    public class IniFileTests
    {
        [Fact]
        public void ReadFindsKeyUnderItsSectionAndEmptyOtherwise()
        {
            string sPath = Path.GetTempFileName();
            File.WriteAllText(sPath,
                "[system]\nserverIP=127.0.0.1\nserverport=13687\n" +
                "[window]\ncolumns=10\n" +
                "[room]\nviewfloor=0\nserverport=1\n");
            try
            {
                IniFile ini = new IniFile(sPath);
                Assert.Equal("13687", ini.Read("serverport", setup.SYSTEM));
                Assert.Equal("1", ini.Read("serverport", setup.ROOM));
                Assert.Equal("10", ini.Read("columns", setup.WINDOW));
                Assert.Equal("", ini.Read("columns", setup.ROOM));
                Assert.Equal("", ini.Read("rows", setup.WINDOW));
            }
            finally
            {
                File.Delete(sPath);
            }

            Assert.Equal("", new IniFile(sPath).Read("serverport", setup.SYSTEM));
            Assert.Equal("", new IniFile(null).Read("serverport", setup.SYSTEM));
        }
    }
}
