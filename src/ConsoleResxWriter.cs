/*
 * Prints resource items to the console between a header and a footer line, turning each item into
 * text with the formatter given at construction; Open prints the header and Close prints the
 * footer.
 */
using System;

namespace Installer.InstallTools.Internationalization
{
    public class ConsoleResxWriter : IResxWriter
    {
        private IResxDataFormatter m_Formatter;

        public ConsoleResxWriter(IResxDataFormatter formatter)
        {
            m_Formatter = formatter;
        }

        public void Open()
        {
            Console.WriteLine("Resources Strings");
            Console.WriteLine("====================");
            Console.WriteLine(string.Empty);
        }

        public void WriteResxData(ResxData resxData)
        {
            Console.WriteLine(m_Formatter.FormatResxData(resxData));
        }

        public void Close()
        {
            Console.WriteLine("==End of Resources==");
        }


    }
}
