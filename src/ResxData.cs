namespace Installer.InstallTools.Internationalization
{
	/// <summary>
	/// Represents a flattened view of data in a resx file
	/// </summary>
	public class ResxData
	{
		/// <summary>
		/// One instance per resource entry, so file-level fields repeat on every entry read from
		/// the same file.
		/// </summary>
		public string ResxFileName { get; set; }
		public string ResourceSetName { get; set; }
        public string ResourceSetDescription { get; set; }
        public string LanguageSpecifier { get; set; }
		public string ResourceKeyName { get; set; }
		public string LocalizedValue { get; set; }
		public string ResourceKeyComment { get; set; }
	}
}
