/*
 * Runs ConfigFile against files in the test folder. Each pair of section names that share a file
 * format reads what the other wrote. A missing key reads as empty, a missing file throws on read
 * and is created on write, and a reader made before a write still sees it. Each test uses a fresh
 * random file name, so files from earlier runs cannot interfere.
 */
using System;
using System.IO;
using Galsalia.Configuration;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace tests
{
	public class ConfigFileTests
	{
		private static string NewFile(string Extension)
		{
			// A GUID without dashes is 32 hex digits, so names never collide; the delete makes
			// sure the test starts with no such file.
			string strName = Guid.NewGuid().ToString("N") + Extension;
			File.Delete(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, strName));
			return strName;
		}

		[Fact]
		public void EachPairOfSectionNamesReachesTheSameFileAndKey()
		{
			string strXml = NewFile(".xml");
			new ConfigFile(ConfigFile.enumSections.XML, strXml, true).WriteSetting("LastSyncTime", "written by TimeSync");
			Assert.Equal("written by TimeSync", new ConfigFile(ConfigFile.enumSections.appdata, strXml, true).ReadSetting("LastSyncTime"));

			string strConfig = NewFile(".exe.config");
			new ConfigFile(ConfigFile.enumSections.appSettings, strConfig, true).WriteSetting("SyncHours", "12");
			Assert.Equal("12", new ConfigFile(ConfigFile.enumSections.Application, strConfig, true).ReadSetting("SyncHours"));
			new ConfigFile(ConfigFile.enumSections.Application, strConfig, true).WriteSetting("SyncHours", "6");
			Assert.Equal("6", new ConfigFile(ConfigFile.enumSections.mmfolder, strConfig, true).ReadSetting("SyncHours"));
			// Checks the raw text, which shows the value is kept in the value attribute of an add
			// element keyed SyncHours.
			Assert.Contains("<add key=\"SyncHours\" value=\"6\" />", File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, strConfig)));
		}

		[Fact]
		public void MissingKeyReadsEmptyAndMissingFileThrowsOnReadAndIsCreatedOnWrite()
		{
			string strXml = NewFile(".xml");
			ConfigFile cfg = new ConfigFile(ConfigFile.enumSections.XML, strXml, true);
			Assert.Throws<FileNotFoundException>(() => cfg.ReadSetting("NextSyncTime"));
			cfg.WriteSetting("NextSyncTime", "soon");
			Assert.True(File.Exists(cfg.GetConfigFilePath(strXml, true)));
			Assert.Equal("", cfg.ReadSetting("LastSyncTime"));
			// An existing file without the key reads as empty rather than throwing, so this
			// expects dorvedorTime.exe.config to be in the test folder.
			Assert.Equal("", new ConfigFile(ConfigFile.enumSections.appSettings, "dorvedorTime.exe.config", true).ReadSetting("NoSuchKey"));
		}

		[Fact]
		public void WriteByOneInstanceIsReadByAnotherMadeEarlier()
		{
			string strXml = NewFile(".xml");
			ConfigFile cfgReader = new ConfigFile(ConfigFile.enumSections.appdata, strXml, true);
			ConfigFile cfgWriter = new ConfigFile(ConfigFile.enumSections.XML, strXml, true);
			cfgWriter.WriteSetting("FrequencyTime", "24");
			// ReadSetting loads the file again on every call, so an instance made earlier sees
			// every later write.
			Assert.Equal("24", cfgReader.ReadSetting("FrequencyTime"));
			cfgWriter.WriteSetting("FrequencyTime", "48");
			Assert.Equal("48", cfgReader.ReadSetting("FrequencyTime"));
		}
	}
}
