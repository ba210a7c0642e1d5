/*
 * Checks BER-TLV parsing of EMV data through two entry points: one returns the list of top-level
 * tag objects, the other fills a tag-to-value dictionary and reports success as a bool.
 */
using System.Collections.Generic;
using Common.Utilities.Security.Data;
using Common.Utilities.Utilities;
using Xunit;

namespace RCM.Tests
{
    public class BerTlvTests
    {
        [Fact]
        public void ParsesConstructedTemplateWithTwoByteTagInside()
        {
            // 70 (EMV proprietary template, constructed) holding 9F02 (amount, two-byte tag) and
            // 82 (application interchange profile).
            var data = StringUtilities.GetBytesFromHexString("700D9F0206000000001000820219800000");

            // The template's length byte 0D is 13, which covers nine bytes for 9F02 (two tag
            // bytes, a length byte and six value bytes) and four for 82. The trailing 0000 lies
            // outside the template and is absent from the reassembled hex below.
            var outer = BerTlvUtilities.ParseDataForTagsAndValues(data);

            Assert.Single(outer);
            Assert.Equal(EmvTags.EMVProprietaryTemplate, outer[0].EmvTag);
            Assert.Equal("700D9F020600000000100082021980", BerTlvUtilities.GetCompleteTlvString(outer));

            var inner = new Dictionary<EmvTags, byte[]>();
            Assert.True(BerTlvUtilities.ParseDataForTagsAndValues(outer[0].ValueBytes, inner));
            Assert.Equal("000000001000", StringUtilities.GetHexString(inner[EmvTags.AmountAuthorisedNumeric]));
            Assert.Equal("1980", StringUtilities.GetHexString(inner[EmvTags.ApplicationInterchangeProfile]));
        }

        [Fact]
        public void StopsAtValueRunningPastTheData()
        {
            // 82 is complete; 9F02 announces six value bytes but only two follow.
            var data = StringUtilities.GetBytesFromHexString("820219809F02060000");

            // Parsing keeps the objects read before the short value rather than failing the whole
            // buffer.
            var objects = BerTlvUtilities.ParseDataForTagsAndValues(data);

            Assert.Single(objects);
            Assert.Equal(EmvTags.ApplicationInterchangeProfile, objects[0].EmvTag);
        }
    }
}
