/*
 * Checks Cell's copy helpers, the change notification of the stat rows, SqlAoi's counting of
 * back-side results and the id registry of SorterSenderRegistration, each on small in-memory
 * objects. The stat test puts units into a private static list by reflection and empties it
 * afterwards, so no other test sees them.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using FennoTor.Halcon.Ado.Net;
using FennoTor.Halcon.Framework;
using FennoTor.Halcon.Model;
using FennoTor.Halcon.Stats;
using HalconDotNet;
using Xunit;

namespace FennoTor.Halcon.Tests
{
    /// <summary>
    /// Cell copies, the stat rows' change notification and the sender id registry.
    /// </summary>
    public class CellTests
    {
        [Fact]
        public void CloneCopiesPropertiesButNotFields()
        {
            var source = new Cell { Id = 4, CellId = 17, Quality = 2, BoatId = "B12", NgType = "005|012", PrintNG = true, Time = new DateTime(2024, 3, 5) };
            source.Positions.Add(3);
            source.FrontRoiImage = new HObject(1, 1, 1, new byte[1]);
            source.windowIndex = 2;

            // Clone fills the receiver from source through properties only, so fields such as
            // windowIndex (default -1) and FrontRoiImage stay as a new Cell has them.
            Cell copy = new Cell().Clone(source);

            Assert.NotSame(source, copy);
            Assert.Equal((4, 17, 2, "B12", "005|012", true), (copy.Id, copy.CellId, copy.Quality, copy.BoatId, copy.NgType, copy.PrintNG));
            Assert.Equal(new DateTime(2024, 3, 5), copy.Time);
            // Reference properties are shared; fields keep their defaults.
            Assert.Same(source.Positions, copy.Positions);
            Assert.Null(copy.FrontRoiImage);
            Assert.Equal(-1, copy.windowIndex);
        }

        [Fact]
        public void MapperCopiesPropertiesOfTheSameNameAcrossTypes()
        {
            var cell = new Cell { CellId = 9, Quality = 1, AlgorithmNameEn = "Print", DefectNameEn = "Smear" };

            // Same-named properties are copied from Cell into CcsCell; NameCn gets nothing from
            // the source and stays null, and a null source throws NullReferenceException instead
            // of giving null.
            CcsCell ccs = Cell.Mapper<CcsCell, Cell>(cell);

            Assert.Equal((9, 1, "Print", "Smear", null), (ccs.CellId, ccs.Quality, ccs.AlgorithmNameEn, ccs.DefectNameEn, ccs.NameCn));
            Assert.Throws<NullReferenceException>(() => Cell.Mapper<CcsCell, Cell>(null));
        }

        [Fact]
        public void CellStatUnitRaisesPropertyChangedOnlyOnARealChange()
        {
            var unit = new CellStatUnit();
            var changed = new List<string>();
            unit.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            unit.Name = "Quality - A";
            unit.Count = 5;
            unit.Proportion = 0.25;
            // Assigning the same values again must raise nothing, so exactly three notifications
            // are expected.
            unit.Name = "Quality - A";
            unit.Count = 5;
            unit.Proportion = 0.25;

            Assert.Equal(new[] { "Name", "Count", "Proportion" }, changed);
        }

        [Fact]
        public void ClearCellStatCountZeroesCountsAndTheBackTotal()
        {
            // No program code fills the stat list yet: it is filled by reflection.
            var list = (List<CellStatUnit>)typeof(SqlAoi).GetField("_cellStatList", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            TestEnv.Fresh();
            // Keys 1 and 2 map a back quality of -1 to the first unit and -2 to the second, so one
            // -1 and two -2 results give counts 1 and 2.
            Config.Instance.StatDatabaseQualityKeyList = new[] { 1, 2 };
            var a = new CellStatUnit { Name = "A" };
            var b = new CellStatUnit { Name = "B" };
            list.Clear();
            list.AddRange(new[] { a, b });
            try
            {
                SqlAoi.OnBackProcessFinished(new Cell { BackQuality = -1 }, null, 0);
                SqlAoi.OnBackProcessFinished(new Cell { BackQuality = -2 }, null, 0);
                SqlAoi.OnBackProcessFinished(new Cell { BackQuality = -2 }, null, 0);
                Assert.Equal((1, 2), (a.Count, b.Count));

                SqlAoi.ClearCellStatCount();
                Assert.Equal((0, 0, 0.0, 0.0), (a.Count, b.Count, a.Proportion, b.Proportion));

                // The back total starts again from zero: one result is the whole of it.
                SqlAoi.OnBackProcessFinished(new Cell { BackQuality = -1 }, null, 0);
                Assert.Equal(1.0, a.Proportion);
            }
            finally
            {
                // Emptied so that the static list keeps no units from this test.
                list.Clear();
            }
        }

        [Fact]
        public void SorterSenderRegistrationKeepsEachIdOnce()
        {
            const int id = 734519;
            // RegisterId succeeds only for an id not yet held and CancelId only for one that is;
            // CheckId reports which case holds.
            Assert.False(SorterSenderRegistration.CheckId(id));
            Assert.True(SorterSenderRegistration.RegisterId(id));
            Assert.False(SorterSenderRegistration.RegisterId(id));
            Assert.True(SorterSenderRegistration.CheckId(id));

            Assert.True(SorterSenderRegistration.CancelId(id));
            Assert.False(SorterSenderRegistration.CheckId(id));
            Assert.False(SorterSenderRegistration.CancelId(id));
        }
    }
}
