/*
 * Tests GlobalData: login posts credentials and stores the token, CheckResponse accepts only a
 * zero error code, and the config round-trips a remembered password without storing it in plain
 * text. SentHeart reports a missing or unexpected answer. GlobalData's static state and the config
 * file are shared, so tests set the values and config they rely on.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;
using RemoteTool;
using Xunit;

namespace RemoteTool.Tests
{
    public class GlobalDataTests
    {
        [Fact]
        public void GetKeyPostsLoginAndKeepsToken()
        {
            using (FakeCloud cloud = new FakeCloud("{\"error\":\"0\",\"token\":\"tok-7\"}"))
            {
                GlobalData.m_strUrl1 = cloud.m_strUrl + "api/baselogin/login";
                GlobalData.m_strUser = "demo";
                GlobalData.m_strPassword = "pw";
                Assert.True(GlobalData.GetKey());
                Assert.Equal("tok-7", GlobalData.m_strKey);
                // The third field of the first recorded request is the JSON body.
                JToken jLogin = JToken.Parse(cloud.m_listRequest[0][2]);
                Assert.Equal("demo", (string)jLogin["username"]);
                Assert.Equal("pw", (string)jLogin["password"]);
                Assert.Equal("0", (string)jLogin["logintype"]);
            }
        }

        [Fact]
        public void CheckResponseGivesNullUnlessErrorIsZero()
        {
            // Null when error is nonzero, when only errorCode is present and nonzero, or for an
            // empty response; either field equal to "0" yields the parsed object.
            Assert.Null(GlobalData.CheckResponse("{\"error\":\"1\",\"errorInfo\":\"bad\"}", false, false));
            Assert.Null(GlobalData.CheckResponse("{\"errorCode\":\"5\"}", false, false));
            Assert.Null(GlobalData.CheckResponse("", false, false));
            Assert.Equal("t", (string)GlobalData.CheckResponse("{\"error\":\"0\",\"token\":\"t\"}", false, false)["token"]);
            Assert.NotNull(GlobalData.CheckResponse("{\"errorCode\":\"0\"}", false, false));
        }

        [Fact]
        public void ConfigKeepsRememberedPasswordEncryptedAndLanguageFallsBack()
        {
            // The config asks for language 1033; Init is expected to switch it to 2052 and load
            // that string table.
            TestData.WriteConfig("language = 1033\nrecordpw = 1\n" + TestData.m_strMqttConfig);
            GlobalData.m_strLan = "";
            Assert.True(GlobalData.Init());
            Assert.Equal("2052", GlobalData.m_strLan);
            Assert.Equal("提示", GlobalData.m_langData.GetString("27"));
            GlobalData.m_strUser = "demo";
            GlobalData.m_strPassword = "secret";
            GlobalData.m_bRecordPassword = true;
            GlobalData.Release();
            IniData saved = new IniData();
            saved.LoadIniData(TestData.m_strConfigFile);
            Assert.Equal("demo", saved.GetString("username"));
            Assert.NotEqual("", saved.GetString("password"));
            Assert.DoesNotContain("secret", saved.GetString("password"));
            // Checks the stored value is not simply this key applied to the password.
            Assert.NotEqual("secret", DecryptWithKey(saved.GetString("password"), "CHANGEME"));

            GlobalData.m_strPassword = "";
            // A second Init decrypts the stored value back to the plaintext.
            Assert.True(GlobalData.Init());
            Assert.Equal("secret", GlobalData.m_strPassword);
            GlobalData.m_bRecordPassword = false;
            GlobalData.Release();
            saved.LoadIniData(TestData.m_strConfigFile);
            // With remembering off, Release blanks the password and writes recordpw 0.
            Assert.Equal("", saved.GetString("password"));
            Assert.Equal("0", saved.GetString("recordpw"));
        }

        private static string DecryptWithKey(string strVal, string strKey)
        {
            DES des = DES.Create();
            // DES uses the UTF-8 bytes of strKey as both key and IV, so strKey must give exactly
            // the eight bytes DES needs.
            des.Key = des.IV = Encoding.UTF8.GetBytes(strKey);
            byte[] bVal = Convert.FromBase64String(strVal);
            try
            {
                // The plaintext is read as UTF-16; a padding failure from a wrong key returns "",
                // which the assertion then compares.
                return Encoding.Unicode.GetString(des.CreateDecryptor().TransformFinalBlock(bVal, 0, bVal.Length));
            }
            catch (CryptographicException)
            {
                return "";
            }
        }

        [Fact]
        public void HeartbeatReportsNoAnswerAndBadAnswer()
        {
            string strImei = "T" + Guid.NewGuid().ToString("N");
            TestData.WriteConfig(TestData.m_strMqttConfig);
            Assert.True(GlobalData.Init());
            try
            {
                Assert.True(GlobalData.m_mqttTransmit.Connect(strImei + "/up", strImei + "/down"));
                // No device is listening, so after 300 ms SentHeart returns 1.
                Assert.Equal(1, GlobalData.SentHeart(300));
                MyMqttClient device = TestData.StartDevice(strImei, strMsg => "x");
                // A device that answers every message with "x" makes SentHeart return 2.
                Assert.Equal(2, GlobalData.SentHeart(3000));
                device.Close();
            }
            finally
            {
                GlobalData.Release();
            }
        }
    }
}
