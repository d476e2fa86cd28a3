/*
 * Round-trips a filled ProductVersionModel through XmlSerializer and checks that each field and
 * the file count survive. It then checks that AddFile throws on an IFileInfo other than FileInfo
 * without counting it.
 */
using System;
using System.IO;
using System.Xml.Linq;
using System.Xml.Serialization;
using LandeTra.Models;
using Xunit;
using FileInfo = LandeTra.Models.FileInfo;

namespace LandeTra.Tests {
    public class ProductVersionModelTests {
        [Fact]
        public void WrittenAndReadBackAsXml() {
            var model = new ProductVersionModel {
                ProductName = "LandeTra", ProductVersion = "2.1.0", ReleaseDate = "2026-12-01",
                UpdateType = "Full", ServerLocationFolder = "updates/2.1.0"
            };
            model.AddFile(new FileInfo());
            model.AddFile(new FileInfo());

            var serializer = new XmlSerializer(typeof(ProductVersionModel));
            var writer = new StringWriter();
            serializer.Serialize(writer, model);
            // The root element is VersionModel, not the class name, so the model sets its own XML
            // root name.
            Assert.Equal("VersionModel", XDocument.Parse(writer.ToString()).Root.Name.LocalName);

            var read = (ProductVersionModel)serializer.Deserialize(new StringReader(writer.ToString()));
            Assert.Equal("LandeTra", read.ProductName);
            Assert.Equal("2.1.0", read.ProductVersion);
            Assert.Equal("2026-12-01", read.ReleaseDate);
            Assert.Equal("Full", read.UpdateType);
            Assert.Equal("updates/2.1.0", read.ServerLocationFolder);
            // FileCount is read back equal to the Files list, and a new model starts at zero.
            Assert.Equal(2, read.FileCount);
            Assert.Equal(2, read.Files.Count);
            Assert.Equal(0, new ProductVersionModel().FileCount);
        }

        private class OtherFile : IFileInfo {
        }

        [Fact]
        public void AddFileRefusesAFileThatIsNotAFileInfo() {
            var model = new ProductVersionModel();
            model.AddFile(new FileInfo());
            Assert.Throws<InvalidCastException>(() => model.AddFile(new OtherFile()));
            // The failed add leaves the one earlier file as the only one counted.
            Assert.Equal(1, model.FileCount);
        }
    }
}
