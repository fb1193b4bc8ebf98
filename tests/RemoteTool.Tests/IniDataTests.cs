/*
 * Checks the key-value store used for config files: how LoadIniString splits and trims lines, that
 * a failed LoadIniData leaves no earlier pairs behind, and that SetString followed by SaveIniData
 * and LoadIniData keeps replaced values and values that contain '='.
 */
using System.IO;
using RemoteTool;
using Xunit;

namespace RemoteTool.Tests
{
    public class IniDataTests
    {
        [Fact]
        public void FirstEqualsSplitsAndPartsAreTrimmed()
        {
            IniData ini = new IniData();
            // Key "a" gets "b=c" because only the first '=' splits; the spaces and tab around key2
            // and v are trimmed.
            ini.LoadIniString("a = b=c\r\n  key2 =\tv \r\nno pair\n= no key\n");
            Assert.Equal("b=c", ini.GetString("a"));
            Assert.Equal("v", ini.GetString("key2"));
            Assert.Equal("", ini.GetString("no pair"));
            // The "= no key" line stores no empty key, so the default comes back.
            Assert.Equal("dflt", ini.GetString("", "dflt"));
        }

        [Fact]
        public void MissingFileGivesFalseAndEmptyMap()
        {
            IniData ini = new IniData();
            ini.SetString("a", "1");
            Assert.False(ini.LoadIniData(Path.Combine(Path.GetTempPath(), "no-such-dir", "x.data")));
            Assert.Equal("", ini.GetString("a"));
        }

        [Fact]
        public void SetStringAddsOrReplacesAndSaveLoadKeepsPairs()
        {
            IniData ini = new IniData();
            ini.SetString("a", "1");
            ini.SetString("b", "x = y");
            ini.SetString("a", "2");
            string strFile = Path.GetTempFileName();
            ini.SaveIniData(strFile);
            IniData loaded = new IniData();
            Assert.True(loaded.LoadIniData(strFile));
            Assert.Equal("2", loaded.GetString("a"));
            Assert.Equal("x = y", loaded.GetString("b"));
            File.Delete(strFile);
        }
    }
}
