namespace Galsalia.Configuration
{
	/// <summary>
	/// Utilidades para dar formato a cadenas.
	/// </summary>
	public class FormatString
	{
		/// <summary>
		/// Reemplaza From por To en la ruta; con TrimEnd quita el separador final.
		/// </summary>
		public static string FixPath(string From, string To, string PathName, bool TrimEnd)
		{
			string strPath = PathName.Replace(From, To);
			if(TrimEnd)
			{
				strPath = strPath.TrimEnd(To.ToCharArray());
			}
			return strPath;
		}
	}
}
