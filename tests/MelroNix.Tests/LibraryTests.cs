using System.Globalization;
using System.Text;
using System.Threading;
using RenroLor;
using Xunit;

namespace MelroNix.Tests
{
    /// <summary>The add-in's own client-library helpers, called directly.</summary>
    public class LibraryTests
    {
        /// <summary>A culture that groups thousands with "." and marks decimals with ",".</summary>
        [Fact]
        public void NumbersAndDatesAreReadInTheUsersCulture()
        {
            // The culture is saved so the finally block can put it back, since every test in this
            // run shares the thread.
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            try
            {
                Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                // The separator is detected from the current culture, so it is detected again
                // after each culture switch below.
                Assert.Equal(",", NLConvs.AutodetectFloatingPoint());
                Assert.Equal(1.5m, NLConvs.PDecimal("1,5"));
                Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
                NLConvs.AutodetectFloatingPoint();
                // Neither date is in en-US's own form: both need the dd.MM.yyyy fallback.
                Assert.Equal(new System.DateTime(2026, 12, 13), NLConvs.PDateTime("13.12.2026", System.DateTime.MinValue));
                Assert.Equal(new System.DateTime(2026, 12, 14), NLConvs.PDateTime("14.12.2026", System.DateTime.MinValue));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
                // Detecting again after the restore keeps de-DE and en-US settings from reaching
                // later tests.
                NLConvs.AutodetectFloatingPoint();
            }
        }

        [Fact]
        public void AMessageIsSerializedAsItsXmlAlone()
        {
            byte[] xml = new MsgStruct { Prefs = "1" }.Serialize();
            // Nothing may follow the closing element, or the bytes would not be the XML alone.
            Assert.EndsWith("</MsgStruct>", Encoding.UTF8.GetString(xml));
            Assert.Equal("1", MsgStruct.Deserialize(xml).Prefs);
        }
    }
}
