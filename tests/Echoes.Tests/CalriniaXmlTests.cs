/*
 * Checks the Fenvetia XmlNode reader and writer against XML files written into fresh temporary
 * folders. One file is read, saved and read back. Another has its numbers parsed under a culture
 * whose decimal separator is a comma. A third has an element with 300 attributes and 300 children.
 * Each test builds its own file, so none depends on another's state.
 */
using System.Globalization;
using System.IO;
using System.Text;
using Fenvetia;
using Microsoft.Xna.Framework;
using Xunit;

namespace Echoes.Tests
{
    public class CalriniaXmlTests
    {
        [Fact]
        public void XmlNodeIsWrittenAndReadBack()
        {
            // Each run gets its own temporary folder, so the source and the copy cannot collide
            // with files from another run.
            string folder = Directory.CreateTempSubdirectory().FullName;
            string source = Path.Combine(folder, "particles.xml"), copy = Path.Combine(folder, "copy.xml");
            File.WriteAllText(source, "<particles><emitter name=\"Flash\"><life>30</life>"
                + "<particleSet name=\"spark\"><velocity min=\"-1 -2.5 0\" max=\"1 2 0\" /></particleSet></emitter></particles>");
            XmlNode read = new XmlNode();
            Assert.True(read.SetStart(source));
            // The assertions below query the saved copy, not the source, so they cover writing as
            // well as reading.
            read.SaveStart(copy);

            XmlNode back = new XmlNode();
            Assert.True(back.SetStart(copy));
            XmlNode emitter = back.e("particles").FindSpecificElement("emitter", "name", "Flash");
            Assert.Equal(30, emitter.ev("life").ToInt());
            Assert.Equal("spark", emitter.e("particleSet").av("name").str);
            // The min attribute holds three space-separated numbers, which must come back as (-1,
            // -2.5, 0).
            Assert.Equal(new Vector3(-1, -2.5f, 0), emitter.e("particleSet").e("velocity").av("min").ToVector3());
        }

        [Fact]
        public void NumbersAreReadTheSameWhereTheDecimalSeparatorIsAComma()
        {
            string file = Path.Combine(Directory.CreateTempSubdirectory().FullName, "emitter.xml");
            File.WriteAllText(file, "<emitter duration=\"0.5\"><velocity min=\"-1 -2.5 0.25\" /></emitter>");
            CultureInfo culture = CultureInfo.CurrentCulture;
            // In de-DE the comma is the decimal separator, so a parser that followed the current
            // culture would misread the dot-separated numbers in this file.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                XmlNode read = new XmlNode();
                Assert.True(read.SetStart(file));
                Assert.Equal(0.5f, read.e("emitter").av("duration").ToFloat());
                Assert.Equal(new Vector3(-1, -2.5f, 0.25f), read.e("emitter").e("velocity").av("min").ToVector3());
            }
            finally
            {
                // Restoring the culture in finally means a failed assertion cannot leave de-DE in
                // place for later tests on this thread.
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void AnElementWithMoreThan255ChildrenAndAttributesIsRead()
        {
            StringBuilder xml = new StringBuilder("<level");
            // A count of 300 passes 255, the largest value one byte can hold, for both the
            // attributes and the children.
            for (int i = 0; i < 300; i++)
                xml.Append(" a" + i + "=\"" + i + "\"");
            xml.Append(">");
            for (int i = 0; i < 300; i++)
                xml.Append("<zone>" + i + "</zone>");
            string file = Path.Combine(Directory.CreateTempSubdirectory().FullName, "level.xml");
            File.WriteAllText(file, xml.Append("</level>").ToString());

            XmlNode read = new XmlNode();
            Assert.True(read.SetStart(file));
            XmlNode level = read.e("level");
            Assert.Equal(299, level.av("a299").ToInt());
            // The last attribute and the last zone both carry 299, so reading them shows nothing
            // past index 255 was lost.
            Assert.Equal(299, level.en("zone", 299).v().ToInt());
        }
    }
}
