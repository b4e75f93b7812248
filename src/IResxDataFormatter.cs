/*
 * Contract for turning one resource item into a single output string.
 */
namespace Installer.InstallTools.Internationalization
{
    public interface IResxDataFormatter
    {
        string FormatResxData(ResxData resxData);
    }
}
