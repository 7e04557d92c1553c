using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using CyvaVel.Core;
using Xunit;

namespace BriviRix.Tests
{
    public class CoreTests
    {
        [Fact]
        public void Ids_join_without_edge_separators()
        {
            Assert.Equal("1,22,3", cs.MakeIds(new[] { 1, 22, 3 }));
        }

        [Fact]
        public void File_size_is_shown_in_the_largest_unit_up_to_GB()
        {
            Assert.Equal("512 B", cs.fileZise(512));
            Assert.Equal("2 KB", cs.fileZise(2048));
            Assert.Equal("3072 GB", cs.fileZise(3072d * 1024 * 1024 * 1024));
        }

        [Fact]
        public void CheckImg_needs_an_image_extension_and_image_content()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                string png = Path.Combine(dir, "a.png");
                using (var b = new Bitmap(2, 2))
                {
                    b.Save(png, ImageFormat.Png);
                }
                string txt = Path.Combine(dir, "a.txt");
                File.Copy(png, txt);
                Assert.True(cs.CheckImg(png));
                Assert.False(cs.CheckImg(txt));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void Custom_expressions_allow_only_listed_tokens()
        {
            Assert.True(cs.IllegalExpression("sum(i1)*2 + isnull(d3,0)"));
            Assert.False(cs.IllegalExpression("i1; drop table x"));
            Assert.False(cs.IllegalExpression(""));
        }
    }
}
