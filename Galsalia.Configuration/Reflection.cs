using System;
using System.IO;
using System.Reflection;

namespace Galsalia.Configuration
{
	/// <summary>
	/// Informacion del ensamblado en ejecucion.
	/// </summary>
	public class Reflection
	{
		/// <summary>
		/// Carpeta del ensamblado de entrada (la de la aplicacion cuando no hay uno).
		/// </summary>
		public string GetEntryAssemblyPath()
		{
			Assembly asmEntry = Assembly.GetEntryAssembly();
			if(asmEntry == null)
			{
				return AppDomain.CurrentDomain.BaseDirectory;
			}
			return Path.GetDirectoryName(asmEntry.Location);
		}
	}
}
