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
        public void Ids_join_without_edge_separators_and_split_back_only_when_well_formed()
        {
            string ids = cs.MakeIds(new[] { 1, 22, 3 });
            Assert.Equal("1,22,3", ids);
            Assert.Equal("a|b", "|a|b".mtrim());
            Assert.True(ids.IsSplitInt());
            Assert.True("7".IsSplitInt());
            Assert.False("1,,2".IsSplitInt());
            Assert.False(",1".IsSplitInt());
            Assert.False("".IsSplitInt());
        }

        [Fact]
        public void Validation_extensions_accept_exactly_what_the_conversions_after_them_accept()
        {
            Assert.True("-12".IsInt());
            Assert.False("1.5".IsInt());
            Assert.False("99999999999".IsInt());
            Assert.True(1.5.ToString().IsDouble());
            Assert.False("abc".IsDouble());
            Assert.True("2015-01-01".IsDateTIme());
            Assert.False("2015-13-01".IsDateTIme());
            Assert.True(Guid.NewGuid().ToString().IsGuid());
            Assert.False("12".IsGuid());
            Assert.False(((string)null).IsInt());
        }

        [Fact]
        public void Protected_text_has_no_markup_or_quotes_and_unprotects_back_even_after_lowercasing()
        {
            string text = "A \"quote\" & 'x' <b>";
            string p = text.ProtectSpecChar();
            Assert.DoesNotContain("\"", p);
            Assert.DoesNotContain("'", p);
            Assert.DoesNotContain("<", p);
            Assert.Equal(text, p.UnProtectSpecChar());
            Assert.Equal(text.ToLower(), p.ToLower().UnProtectSpecChar());
            Assert.Equal("&amp;lt;", "&lt;".ProtectSpecChar());
            Assert.Equal("&lt;", "&amp;lt;".UnProtectSpecChar());
        }

        [Fact]
        public void JsonQuote_escapes_what_would_end_or_break_a_json_string()
        {
            Assert.Equal("a\\\"b\\\\c\\r\\n", "a\"b\\c\r\n".JsonQuote());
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

        [Fact]
        public void Every_row_type_the_client_can_ask_for_has_one_slot_per_value()
        {
            for (int n = 3; n <= 128; n++)
            {
                Type t = Type.GetType("CyvaVel.Core.StupidDynamic_" + n + ",CyvaVel.Core", true);
                Assert.NotNull(t.GetProperty("v" + (n - 1)));
                Assert.Null(t.GetProperty("v" + n));
            }
        }
    }
}
