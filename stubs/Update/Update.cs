// Plain stand-in for Update.exe, the maker's updater that Live Update starts, placed beside
// quameTor.exe on non-Windows builds: it appends the time and its arguments to Update.log beside
// itself and exits.
using System;
using System.IO;

class Update
{
	static void Main(string[] args)
	{
		File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Update.log"),
			DateTime.Now.ToString("u") + "\t" + string.Join(" ", args) + Environment.NewLine);
	}
}
