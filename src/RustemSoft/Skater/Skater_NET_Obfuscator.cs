/*
 * Declares a custom attribute for assemblies and classes that carries one public string field,
 * Url.
 */
#region RustemSoft .NET Obfuscator

namespace RustemSoft.Skater {
	
	[System.AttributeUsage( System.AttributeTargets.Assembly | System.AttributeTargets.Class )]
	public class Skater_NET_Obfuscator: System.Attribute {
		
		public string Url;
	}
}

#endregion
