namespace dralaLio
{
	/// <summary>
	/// Idiomas para los que el producto tiene textos.
	/// </summary>
	internal class Globalization
	{
		internal static string UnsupportedMessage = "The configured language is not supported, so the clock was not synchronized.";
		private static string[] arrCultures = {"zh-CN", "en-US", "fr-FR", "de-DE", "pt-BR", "es-MX", "ru-RU"};

		/// <summary>
		/// True cuando SharedState.Culture es uno de los idiomas del producto.
		/// </summary>
		internal static bool IsLocationSupported()
		{
			foreach(string strCulture in arrCultures)
			{
				if(string.Compare(strCulture, SharedState.Culture.Name, true) == 0)
				{
					return true;
				}
			}
			return false;
		}
	}
}
