/*
 * Grades short runs of parts with a print check and a chipping check that fail on demand, and
 * compares the early-warning names each part gets across modes 0 and 1, with and without
 * single-category counting.
 */
using System.Linq;
using FennoTor.Halcon.Framework;
using Xunit;

namespace FennoTor.Halcon.Tests
{
    public class EarlyWarningTests
    {
        /// <summary>
        /// Inspects one part per letter ('P' print NG, 'C' chipping NG, '-' OK) and gives, per part,
        /// the early-warning name it got, or "" for none.
        /// </summary>
        static string[] Run(int mode, bool singleNg, int n, int m, string parts)
        {
            var marks = new DarkMarks();
            var chips = new Chips();
            Parts.Fresh(new Recipe { MainPrintFunction = marks, MainChippingFunction = chips });
            Config.Instance.UseEarlyWarning = true;
            Config.Instance.EarlyWarningMode = mode;
            Config.Instance.EarlyWarningSingleNg = singleNg;
            Config.Instance.EarlyWarningN = n;
            Config.Instance.EarlyWarningM = m;

            return parts.Select(p =>
            {
                marks.Ng = p == 'P';
                chips.Ng = p == 'C';
                Cell cell = Parts.Inspect();
                Assert.Equal(p == '-' ? 1 : 2, cell.Quality);
                return cell.EarlyWarning ? cell.EarlyWarningName : "";
            }).ToArray();
        }

        [Fact]
        public void Mode0WarnsOnNNgInARow()
        {
            // With N = 3 the third NG in a row (index 3) warns, and so does the next one, until an
            // OK part resets the run.
            Assert.Equal(new[] { "", "", "", "NG", "NG", "", "" }, Run(0, false, 3, 10, "-PCPC-P"));
        }

        [Fact]
        public void Mode0SingleNgWarnsOnNInARowOfOneCategory()
        {
            // Counted per category: two chips in a row warn Chipping at index 2, and two prints in
            // a row warn Print at index 5.
            Assert.Equal(new[] { "", "", "Chipping", "", "", "Print" }, Run(0, true, 2, 10, "PCC-PP"));
        }

        [Fact]
        public void Mode1WarnsOnNNgAmongTheLastM()
        {
            // The last four parts, the current one included, must hold two NGs: index 5 sees
            // "--CP" and index 6 sees "-CP-".
            Assert.Equal(new[] { "", "", "", "", "", "NG", "NG" }, Run(1, false, 2, 4, "P---CP-"));
        }

        [Fact]
        public void Mode1SingleNgWarnsOnlyOnAPartThatFailsTheCategory()
        {
            // At index 3 the window "PC-P" holds two prints and at 6 "P-CC" two chips; at 7 "-CCP"
            // holds one print, so that part gets no warning.
            Assert.Equal(new[] { "", "", "", "Print", "", "", "Chipping", "" }, Run(1, true, 2, 4, "PC-P-CCP"));
        }

        [Fact]
        public void NoWarningWhenEarlyWarningIsOff()
        {
            Parts.Fresh(new Recipe { MainPrintFunction = new DarkMarks() });
            Config.Instance.EarlyWarningN = 1;

            // UseEarlyWarning is not set here, and the test expects no warning even at N = 1.
            Assert.False(Parts.Inspect().EarlyWarning);
        }
    }
}
