/*
 * Checks the tray menu and the Options window. Choosing a language from the submenu at index 3
 * saves it as DefaultLanguage and relabels both. Options shows the stopped service, the missing
 * results and the configured sync frequency. Other test files open Options through OpenOptions and
 * look up controls with Find.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Galsalia.Configuration;
using quameTor;
using Xunit;

namespace tests
{
	public class TrayTests
	{
		internal static ConfigFile AppConfig = new ConfigFile(ConfigFile.enumSections.appSettings, "dorvedorTime.exe.config", true);

		internal static Options OpenOptions()
		{
			// Deleting the results file first makes Options open with no results, which the window
			// then reports.
			File.Delete(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "dorvedorTime.xml"));
			Options objOptions = new Options();
			objOptions.Show();
			return objOptions;
		}

		internal static Control Find(Form frm, string Name)
		{
			// Searches nested controls too; it throws IndexOutOfRangeException when no control has
			// the name.
			return frm.Controls.Find(Name, true)[0];
		}

		[Fact]
		public void LanguagesMenuSavesTheLanguageAndRelabelsMenuAndOptions()
		{
			Start objStart = new Start();
			try
			{
				objStart.Show();
				objStart.ContextMenu.MenuItems[2].PerformClick();
				Form objOptions = Application.OpenForms["Options"];
				// Item 2 of the submenu is French, as the assertions below show.
				objStart.ContextMenu.MenuItems[3].MenuItems[2].PerformClick();

				Assert.Equal("fr-fr", AppConfig.ReadSetting("DefaultLanguage"));
				Assert.Equal("À propos", objStart.ContextMenu.MenuItems[0].Text);
				Assert.Equal("Quitter le programme", objStart.ContextMenu.MenuItems[7].Text);
				Assert.Equal("Synchroniser", Find(objOptions, "butSyncNow").Text);
				foreach(MenuItem mnuLanguage in objStart.ContextMenu.MenuItems[3].MenuItems)
				{
					Assert.Equal(mnuLanguage.Index == 2, mnuLanguage.Checked);
				}
				objOptions.Close();
			}
			finally
			{
				// Puts back en-us so that other tests start with English labels.
				AppConfig.WriteSetting("DefaultLanguage", "en-us");
				objStart.Close();
			}
		}

		[Fact]
		public void OptionsWindowShowsStatusMissingResultsAndFrequency()
		{
			AppConfig.WriteSetting("SyncHours", "12");
			Options objOptions = OpenOptions();
			try
			{
				Assert.Equal("dorvedorTime (Stopped)", objOptions.Text);
				Assert.Equal("(No synchronization results yet)", Find(objOptions, "txtNextUpdate").Text);
				Assert.Equal(12, ((NumericUpDown)Find(objOptions, "numericUpDown1")).Value);
			}
			finally
			{
				AppConfig.WriteSetting("SyncHours", "24");
				objOptions.Close();
			}
		}
	}
}
