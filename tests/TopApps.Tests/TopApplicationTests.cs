/*
 * Checks a top-app entry through its setters: text fields are cut to fixed lengths, while an
 * over-long ID or a null name throws, and the derived IsFree and IDType values are read back after
 * each assignment.
 */
using System;
using TopApps.Data;
using Xunit;

namespace TopApps.Tests
{
    /// <summary>
    /// An app entry's length limits, its free test and the kind of its ID.
    /// </summary>
    public class TopApplicationTests
    {
        [Fact]
        public void TextsAreCutToTheirLimitsAndIdsAreNot()
        {
            var app = new TopApplication
            {
                AppName = new string('n', 70),
                ShortDescription = new string('s', 300),
                LongDescription = new string('l', 1100),
                Cost = new string('9', 20)
            };

            // Each text keeps only its leading characters: 70 becomes 64, 300 becomes 256, 1100
            // becomes 1024, and 20 becomes 16.
            Assert.Equal(64, app.AppName.Length);
            Assert.Equal(256, app.ShortDescription.Length);
            Assert.Equal(1024, app.LongDescription.Length);
            Assert.Equal(16, app.Cost.Length);
            Assert.Throws<ArgumentOutOfRangeException>(() => app.AppID = new string('i', 1025));
            Assert.Throws<ArgumentNullException>(() => app.AppName = null);
            // Unlike the name, a null cost is stored as an empty string.
            app.Cost = null;
            Assert.Equal("", app.Cost);
        }

        [Theory]
        [InlineData("0.00", true)]
        [InlineData("$0.99", false)]
        [InlineData("Free", false)]
        [InlineData("", false)]
        [InlineData("$0.00 now, was $1.99", true)]
        public void FreeMeansZerosAndNoOtherDigitWithinTheFirst16Characters(string cost, bool free)
        {
            var app = new TopApplication { Cost = "x" };
            // The cost is cut to 16 characters when set, so the last case keeps "$0.00 now, was
            // $", whose only digits are zeros.
            app.Cost = cost;
            Assert.Equal(free, app.IsFree);
        }

        [Fact]
        public void IdTypeFollowsTheId()
        {
            var app = new TopApplication();
            Assert.Equal(TopApplication.AppIDType.Unknown, app.IDType);

            app.AppID = "";
            Assert.Equal(TopApplication.AppIDType.Unknown, app.IDType);
            // The scheme is matched regardless of letter case.
            app.AppID = "HTTPS://www.appguide-de.example/";
            Assert.Equal(TopApplication.AppIDType.URL, app.IDType);
            app.AppID = "837CCD47-05D9-4CD2-9304-1497A18CE5D4";
            Assert.Equal(TopApplication.AppIDType.GUID, app.IDType);
        }
    }
}
