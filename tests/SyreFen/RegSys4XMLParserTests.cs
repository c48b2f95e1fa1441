/*
 * Checks what RegSys4XMLParser reads from a licence document: its kind, serial, limits, features
 * and start date. It also checks that malformed XML fails in the constructor.
 */
using System;
using System.Xml;
using Ralbevel.Registration.RegSys4;
using Xunit;

namespace Tests.SyreFen
{
    public class RegSys4XMLParserTests
    {
        /// <summary>
        /// The licence has a serial, hardware limit 3, a user limit that is not a number, no
        /// runtime limit and three features, the last without a NAME.
        /// </summary>
        private const string Licence =
            "<LICENSE><SERIAL>AAAAAA-BBBBBB</SERIAL><HARDWARE>3</HARDWARE><ALLOWED_USERS>many</ALLOWED_USERS>" +
            "<REGISTERD_AT>2026-01-31</REGISTERD_AT><FEATURES>" +
            "<FEATURE><NAME>HD</NAME><ALLOWED_COUNT>5</ALLOWED_COUNT><ALLOWED_RUNS>7</ALLOWED_RUNS></FEATURE>" +
            "<FEATURE><NAME>Audio</NAME><ALLOWED_RUNS>2</ALLOWED_RUNS></FEATURE>" +
            "<FEATURE><ALLOWED_COUNT>1</ALLOWED_COUNT></FEATURE>" +
            "</FEATURES></LICENSE>";

        /// <summary>
        /// The licence element may be the root or sit under EMRegSys/registerSerialResult.
        /// DEMOLICENSE and FREELICENSE count as demo. A LICENSE next to a DEMOLICENSE counts as
        /// full and not demo. With no licence element, both answers are false.
        /// </summary>
        [Theory]
        [InlineData("<LICENSE/>", true, false)]
        [InlineData("<EMRegSys><registerSerialResult><LICENSE/></registerSerialResult></EMRegSys>", true, false)]
        [InlineData("<EMRegSys><registerSerialResult><DEMOLICENSE/></registerSerialResult></EMRegSys>", false, true)]
        [InlineData("<EMRegSys><registerSerialResult><FREELICENSE/></registerSerialResult></EMRegSys>", false, true)]
        [InlineData("<EMRegSys><registerSerialResult><DEMOLICENSE/><LICENSE/></registerSerialResult></EMRegSys>", true, false)]
        [InlineData("<EMRegSys><registerSerialResult/></EMRegSys>", false, false)]
        public void TheLicenceKindComesFromTheLicenceElementInEitherShape(string xml, bool full, bool demo)
        {
            var parser = new RegSys4XMLParser(xml);

            Assert.Equal(full, parser.IsFullLicense());
            Assert.Equal(demo, parser.IsDemo());
        }

        [Fact]
        public void TheLicenceUnderTheRegistrationResultIsRead()
        {
            // Replace renames both tags, so <LICENSE> becomes <DEMOLICENSE> and </LICENSE> becomes
            // </DEMOLICENSE>; serial and hardware limit are still read from a demo licence.
            var parser = new RegSys4XMLParser("<EMRegSys><registerSerialResult>" + Licence.Replace("LICENSE>", "DEMOLICENSE>") + "</registerSerialResult></EMRegSys>");

            Assert.Equal("AAAAAA-BBBBBB", parser.GetSerial());
            Assert.Equal(3, parser.GetHardwareLimit());
        }

        [Fact]
        public void FeaturesMapTheirNamesToCountsAndRunsAndNamelessOnesAreSkipped()
        {
            var parser = new RegSys4XMLParser(Licence);

            var features = parser.GetFeatures();

            Assert.True(parser.HasFeatures());
            // The nameless third feature is skipped, leaving HD and Audio. A count missing from a
            // feature is an absent key, not an empty string.
            Assert.Equal(2, features.Count);
            Assert.Equal("5", features["HD"]["ALLOWED_COUNT"]);
            Assert.Equal("7", features["HD"]["ALLOWED_RUNS"]);
            Assert.Equal("2", features["Audio"]["ALLOWED_RUNS"]);
            Assert.False(features["Audio"].ContainsKey("ALLOWED_COUNT"));
            Assert.False(new RegSys4XMLParser("<LICENSE/>").HasFeatures());
        }

        [Fact]
        public void LimitsThatAreMissingOrNotNumbersAreZero()
        {
            var parser = new RegSys4XMLParser(Licence);

            Assert.Equal(3, parser.GetHardwareLimit());
            // ALLOWED_USERS holds "many", and there is no runtime element; both give 0.
            Assert.Equal(0, parser.GetUserLimit());
            Assert.Equal(0, parser.GetRuntimeLimit());
        }

        /// <summary>
        /// A readable date gives that date. A missing element, an empty one or one that cannot be
        /// read as a date gives null.
        /// </summary>
        [Theory]
        [InlineData("<REGISTERD_AT>2026-01-31</REGISTERD_AT>", "2026-01-31")]
        [InlineData("<REGISTERD_AT></REGISTERD_AT>", null)]
        [InlineData("<REGISTERD_AT>soon</REGISTERD_AT>", null)]
        [InlineData("", null)]
        public void TheStartDateIsNullWhenMissingOrUnreadable(string element, string expected)
        {
            var parser = new RegSys4XMLParser("<LICENSE>" + element + "</LICENSE>");

            Assert.Equal(expected == null ? (DateTime?)null : DateTime.Parse(expected), parser.GetStartDate());
        }

        [Fact]
        public void MalformedXmlThrowsFromTheConstructor()
        {
            // The SERIAL element is never closed, so parsing fails while the parser is
            // constructed. ThrowsAny also accepts subclasses of XmlException.
            Assert.ThrowsAny<XmlException>(() => new RegSys4XMLParser("<LICENSE><SERIAL></LICENSE>"));
        }
    }
}
