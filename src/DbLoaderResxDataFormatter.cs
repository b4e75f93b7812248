/*
 * Turns one item into the text of a T-SQL EXEC statement for the WriteLocalizedString procedure,
 * doubling single quotes so each value stays inside its quoted literal; for example a value it's
 * becomes 'it''s'.
 */
using System;

namespace Installer.InstallTools.Internationalization
{
    public class DbLoaderResxDataFormatter : IResxDataFormatter
    {        
        public string FormatResxData(ResxData resxData)
        {
            // These three fields are used without a null check, so they must be non-null; the
            // three below fall back to an empty string.
            string localizedValue = resxData.LocalizedValue.Replace("'", "''");
            string resourceSetDescription = resxData.ResourceSetDescription.Replace("'", "''");
            string resourceKeyComment = resxData.ResourceKeyComment.Replace("'", "''");
            string languageSpecifier = (resxData.LanguageSpecifier ?? string.Empty).Replace("'", "''");
            string resourceSetName = (resxData.ResourceSetName ?? string.Empty).Replace("'", "''");
            string resourceKeyName = (resxData.ResourceKeyName ?? string.Empty).Replace("'", "''");

            // Only the localized value gets the N prefix, making it a Unicode string literal.
            string dataItem = string.Format("EXEC [Internationalization].[WriteLocalizedString] '{0}', '{1}', '{2}', '{3}', '{4}', N'{5}'",
                languageSpecifier,
                resourceSetName,
                resourceSetDescription,
                resourceKeyName,
                resourceKeyComment,
                localizedValue);

            return dataItem;
        }       
    }
}
