using System.Collections.Generic;

namespace Installer.InstallTools.Internationalization
{
	/// <summary>
	/// Reads ResxData items from a directory tree of RESX files.
	/// </summary>
    public interface IResxFileReader
    {
        /// <summary>
        /// Returns every entry from the directory and all of its subdirectories.
        /// </summary>
        IList<ResxData> GetResxDataFromDirectory(string path);
	}
}
