/*
 * Tests helper code: a WCF call retrier with lost and restored callbacks, rounding of DateTime to
 * whole seconds, version comparison, file copying through RobustIO, and a list of selectable
 * values with a unit that raises property-change notifications.
 */
using System;
using System.IO;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using Toolbox.Utils.ExtensionMethods;
using Toolbox.Utils.Wcf;
using Xunit;

namespace Toolbox.Utils.Tests
{
    public class HelperTests
    {
        [Fact]
        public async Task WcfRetrierReportsLostOnceAndRestoredAfterSuccess()
        {
            int calls = 0, lost = 0, restored = 0;
            // The action throws CommunicationException on the first two calls and succeeds on the
            // third. The lost callback fires once for the whole outage, not once per failure, and
            // the restored callback fires once after the success.
            await WCFRetrier.TryDo(() => { if (++calls < 3) throw new CommunicationException("down"); },
                CancellationToken.None, () => lost++, () => restored++);
            Assert.Equal(3, calls);
            Assert.Equal(1, lost);
            Assert.Equal(1, restored);
        }

        [Fact]
        public void RoundToSecondGoesToNearestOrUp()
        {
            var t = new DateTime(2020, 1, 1, 10, 0, 5, 300);
            // 10:00:05.300 rounds down to :05 and rounds up to :06 when asked; 10:00:05.500 goes
            // to :06.
            Assert.Equal(new DateTime(2020, 1, 1, 10, 0, 5), t.RoundToSecond());
            Assert.Equal(new DateTime(2020, 1, 1, 10, 0, 6), t.RoundToSecond(true));
            Assert.Equal(new DateTime(2020, 1, 1, 10, 0, 6), t.AddMilliseconds(200).RoundToSecond());
            Assert.True(new Version(3, 2).IsEffectivelyLessThan(3, 2, 1));
            Assert.False(new Version(3, 2, 1, 9).IsEffectivelyLessThan(3, 2, 1));
        }

        [Fact]
        public void RobustCopyCopiesAndThrowsForMissingSource()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            RobustIO.CreateDirectory(dir, 0);
            File.WriteAllText(Path.Combine(dir, "a.txt"), "x");
            RobustIO.CopyFile(Path.Combine(dir, "a.txt"), Path.Combine(dir, "b.txt"), 0, false);
            Assert.Equal("x", File.ReadAllText(Path.Combine(dir, "b.txt")));
            Assert.Throws<FileNotFoundException>(() => RobustIO.CopyFile(Path.Combine(dir, "missing"), Path.Combine(dir, "c.txt"), 0, true));
            Directory.Delete(dir, true);
        }
    
        [Fact]
        public void ValuesWithUnitStepsThroughItemsAndFollowsUnit()
        {
            var names = new System.Collections.Generic.List<string>();
            var items = new ValuesWithUnit(new[] { 5.0, 7.0, 10.0 }, "µV/mm", "SensitivityItems", "SelectedSensitivity");
            items.PropertyChanged += (s, e) => names.Add(e.PropertyName);
            items.Select(7);
            // With 7 selected, Next is 10 and Previous is 5. At 10, the last item, HasNext is
            // false.
            Assert.Equal(10.0, items.Next.Value);
            Assert.Equal(5.0, items.Previous.Value);
            items.Select(10);
            Assert.False(items.HasNext);
            items.UpdateUnit("µV/cm", 10);
            // After switching to µV/cm with 10, the selected 10 shows as 100. The comma replace
            // keeps the text check independent of the culture's separator.
            Assert.Equal(100.0, items.SelectedValue.DisplayedValue);
            Assert.Equal("100 µV/cm", items.SelectedValue.ToString().Replace(",", "."));
            // 8 is inserted between 7 and 10, so the items stay sorted.
            items.EnsureValueIsAvailableToSelect(8);
            Assert.Equal(new[] { 5.0, 7.0, 8.0, 10.0 }, System.Linq.Enumerable.Select(items.Items, i => i.Value));
            Assert.Contains("SelectedSensitivity", names);
            Assert.Contains("SensitivityItems", names);
        }
    }
}
