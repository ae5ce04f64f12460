using System.IO;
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
            string folder = Directory.CreateTempSubdirectory().FullName;
            string source = Path.Combine(folder, "particles.xml"), copy = Path.Combine(folder, "copy.xml");
            File.WriteAllText(source, "<particles><emitter name=\"Flash\"><life>30</life>"
                + "<particleSet name=\"spark\"><velocity min=\"-1 -2.5 0\" max=\"1 2 0\" /></particleSet></emitter></particles>");
            XmlNode read = new XmlNode();
            Assert.True(read.SetStart(source));
            read.SaveStart(copy);

            XmlNode back = new XmlNode();
            Assert.True(back.SetStart(copy));
            XmlNode emitter = back.e("particles").FindSpecificElement("emitter", "name", "Flash");
            Assert.Equal(30, emitter.ev("life").ToInt());
            Assert.Equal("spark", emitter.e("particleSet").av("name").str);
            Assert.Equal(new Vector3(-1, -2.5f, 0), emitter.e("particleSet").e("velocity").av("min").ToVector3());
        }
    }
}
