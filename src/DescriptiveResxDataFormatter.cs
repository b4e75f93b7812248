/*
 * Renders every field of an item, including the source file name, as one labelled line of text
 * with each value in single quotes and no escaping.
 */
namespace Installer.InstallTools.Internationalization
{
    public class DescriptiveResxDataFormatter : IResxDataFormatter
    {
        public string FormatResxData(ResxData resxData)
        {
            string dataItem = string.Format("ResxFileName: '{0}', LanguageSpecifier: '{1}', ResourceSetName: '{2}', ResourceSetDescription: '{3}', ResourceKeyName: '{4}', ResourceKeyComment: '{5}', LocalizedValue: '{6}'",
                resxData.ResxFileName,
                resxData.LanguageSpecifier,
                resxData.ResourceSetName,
                resxData.ResourceSetDescription,
                resxData.ResourceKeyName,
                resxData.ResourceKeyComment,
                resxData.LocalizedValue);

            return dataItem;
        }
    }
}
