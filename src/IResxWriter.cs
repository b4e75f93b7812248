namespace Installer.InstallTools.Internationalization
{
	/// <summary>
	/// Writes ResxData items to an output.
	/// </summary>
    public interface IResxWriter
    {
        /// <summary>
        /// Call Open before any WriteResxData call, and always call Close afterwards, even when
        /// Open fails.
        /// </summary>
        void Open();
        void WriteResxData(ResxData resxData);
        void Close();
	}
}
