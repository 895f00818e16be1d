// Plain stand-in for Sunisoft.IrisSkin.SkinEngine, a commercial skin renderer that no registry
// serves: it holds the properties the Options window sets, draws nothing and checks no serial.
using System.ComponentModel;
using System.IO;

namespace Sunisoft.IrisSkin
{
	public class SkinEngine : Component
	{
		public bool Active { get; set; }
		public string SerialNumber { get; set; }
		public bool SkinAllForm { get; set; }
		public string SkinFile { get; set; }
		public Stream SkinStream { get; set; }
		public Stream SkinStreamMain { get; set; }

		public SkinEngine(Component Owner)
		{
		}
	}
}
