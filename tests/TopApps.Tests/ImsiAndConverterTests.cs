/*
 * Checks two small parsers in isolation: IMSIInfo, which cuts the IMSI given to Device.New into
 * fixed-width parts, and the two visibility converters.
 */
using System;
using System.Windows;
using TopApps.Data;
using TopApps.UI;
using Xunit;

namespace TopApps.Tests
{
    /// <summary>
    /// The SIM's IMSI split into its parts, and the visibility converters' inputs.
    /// </summary>
    public class ImsiAndConverterTests
    {
        [Fact]
        public void ImsiSplitsIntoMccMncAndMsin()
        {
            Device.New("310150123456789");
            var info = new IMSIInfo();

            // The 15 digits split 3 + 2 + 10: MCC "310", MNC "15", and the remaining "0123456789"
            // as MSIN.
            Assert.Equal("310", info.MCC);
            Assert.Equal("15", info.MNC);
            Assert.Equal("0123456789", info.MSIN);

            Environment.SetEnvironmentVariable("PHONE_SIM_IMSI", null);
            // With PHONE_SIM_IMSI cleared, reading MCC throws ArgumentOutOfRangeException instead
            // of yielding an empty part.
            Assert.Throws<ArgumentOutOfRangeException>(() => new IMSIInfo().MCC);
        }

        [Fact]
        public void VisibilityConvertersTakeBoolsAndBoolTextOnly()
        {
            var visible = new VisibilityConverter();
            var inverse = new VisibilityInverseConverter();

            // Bool text is matched without regard to case ("FALSE", "false"). Other text such as
            // "yes" throws FormatException, and both null input and ConvertBack throw
            // NotImplementedException.
            Assert.Equal(Visibility.Visible, visible.Convert(true, null, null, null));
            Assert.Equal(Visibility.Collapsed, visible.Convert("FALSE", null, null, null));
            Assert.Equal(Visibility.Collapsed, inverse.Convert(true, null, null, null));
            Assert.Equal(Visibility.Visible, inverse.Convert("false", null, null, null));
            Assert.Throws<FormatException>(() => visible.Convert("yes", null, null, null));
            Assert.Throws<NotImplementedException>(() => inverse.Convert(null, null, null, null));
            Assert.Throws<NotImplementedException>(() => visible.ConvertBack(Visibility.Visible, null, null, null));
        }
    }
}
