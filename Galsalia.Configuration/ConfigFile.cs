using System;
using System.IO;
using System.Xml;

namespace Galsalia.Configuration
{
	/// <summary>
	/// Lee y escribe los valores de un archivo de configuracion de la carpeta de la aplicacion.
	/// </summary>
	public class ConfigFile
	{
		#region Enumeraciones
		/// <summary>
		/// appSettings, Application y mmfolder: la seccion appSettings de un archivo .config.
		/// XML y appdata: un archivo XML con un elemento por llave bajo su raiz.
		/// </summary>
		public enum enumSections
		{
			appSettings,
			Application,
			mmfolder,
			XML,
			appdata
		}
		#endregion

		#region Variables
		private enumSections enmSection;
		private string strFilePath = "";
		#endregion

		#region Constructores
		public ConfigFile(enumSections Section, string FileName, bool ApplicationFolder)
		{
			enmSection = Section;
			strFilePath = GetConfigFilePath(FileName, ApplicationFolder);
		}
		#endregion

		#region Metodos
		/// <summary>
		/// Ruta completa del archivo; en la carpeta de la aplicacion cuando ApplicationFolder es true.
		/// </summary>
		public string GetConfigFilePath(string FileName, bool ApplicationFolder)
		{
			if(ApplicationFolder)
			{
				return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FileName);
			}
			return Path.GetFullPath(FileName);
		}
		/// <summary>
		/// Lee el valor tal como esta en el archivo; "" cuando la llave no existe,
		/// FileNotFoundException cuando el archivo no existe.
		/// </summary>
		public string ReadSetting(string Key)
		{
			XmlDocument xmlDoc = new XmlDocument();
			xmlDoc.Load(strFilePath);
			XmlElement xmlNode = FindSetting(xmlDoc, Key);
			if(xmlNode == null)
			{
				return "";
			}
			return IsXml() ? xmlNode.InnerText : xmlNode.GetAttribute("value");
		}
		/// <summary>
		/// Actualiza o agrega el valor y guarda el archivo; lo crea si no existe.
		/// </summary>
		public void WriteSetting(string Key, string Value)
		{
			XmlDocument xmlDoc = new XmlDocument();
			if(File.Exists(strFilePath))
			{
				xmlDoc.Load(strFilePath);
			}
			else
			{
				xmlDoc.LoadXml(IsXml() ? "<settings/>" : "<configuration><appSettings/></configuration>");
			}
			XmlElement xmlNode = FindSetting(xmlDoc, Key);
			if(xmlNode == null)
			{
				XmlElement xmlParent = GetSection(xmlDoc);
				xmlNode = xmlDoc.CreateElement(IsXml() ? Key : "add");
				if(IsXml() == false)
				{
					xmlNode.SetAttribute("key", Key);
				}
				xmlParent.AppendChild(xmlNode);
			}
			if(IsXml())
			{
				xmlNode.InnerText = Value;
			}
			else
			{
				xmlNode.SetAttribute("value", Value);
			}
			xmlDoc.Save(strFilePath);
		}
		private bool IsXml()
		{
			return enmSection == enumSections.XML || enmSection == enumSections.appdata;
		}
		private XmlElement GetSection(XmlDocument xmlDoc)
		{
			if(IsXml())
			{
				return xmlDoc.DocumentElement;
			}
			XmlElement xmlSection = (XmlElement)xmlDoc.DocumentElement.SelectSingleNode("appSettings");
			if(xmlSection == null)
			{
				xmlSection = (XmlElement)xmlDoc.DocumentElement.AppendChild(xmlDoc.CreateElement("appSettings"));
			}
			return xmlSection;
		}
		private XmlElement FindSetting(XmlDocument xmlDoc, string Key)
		{
			foreach(XmlNode xmlNode in GetSection(xmlDoc).ChildNodes)
			{
				XmlElement xmlElement = xmlNode as XmlElement;
				if(xmlElement == null)
				{
					continue;
				}
				if(IsXml() ? xmlElement.Name == Key : (xmlElement.Name == "add" && xmlElement.GetAttribute("key") == Key))
				{
					return xmlElement;
				}
			}
			return null;
		}
		#endregion
	}
}
