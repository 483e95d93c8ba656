/*
 * Unit tests for three plugin helpers: ordering tables with the entity comparer, finding a table's
 * section, and a MessageItem round trip through DataContractSerializer. The assembly attribute
 * runs every test in this assembly one at a time, so tests that set static Plugin fields or
 * rewrite the shared Config.xml do not overlap.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using FrontHost;
using Orders.Comparers;
using Resto.Front.Api.V4.Data.Organization.Sections;
using serviceLib;
using SmartPlugin;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SmartPlugin.Tests
{
    public class RulesTests
    {
        [Fact]
        public void CompareTablesOrdersTablesByNumber()
        {
            // The numbers are out of order, and 10 would sort before 2 if compared as text, so the
            // expected 2, 7, 10 shows a numeric comparison.
            List<ITable> tables = new List<ITable> { new Table { Number = 10 }, new Table { Number = 2 }, new Table { Number = 7 } };
            tables.Sort(EntityComparers.CompareTables);
            Assert.Equal(new[] { 2, 7, 10 }, tables.Select(t => t.Number));
        }

        [Fact]
        public void GetSectionByTableFindsTheSectionHoldingTheTable()
        {
            OperationService host = OperationService.Load("restaurant.xml");
            // GetSectionByTable searches the static Plugin.Sections, so this fills it from the
            // host's sections before any lookup.
            Plugin.Sections = host.Sections.Select(s => new SmartPlugin.Section { RestaurantSection = s }).ToList();
            ITable terraceTable = host.Sections[1].Tables[0];

            Assert.Equal("Terrace", Threads.GetSectionByTable(terraceTable).Name);
            // A table with a fresh Id that no section holds and a null table both give null rather
            // than throwing.
            Assert.Null(Threads.GetSectionByTable(new Table { Id = Guid.NewGuid(), Number = 99 }));
            Assert.Null(Threads.GetSectionByTable(null));
        }

        [Fact]
        public void MessageItemKeepsItsValuesThroughTheDataContractSerializer()
        {
            DataContractSerializer serializer = new DataContractSerializer(typeof(MessageItem));
            MemoryStream stream = new MemoryStream();
            // Every field is set to a value other than its default, so a field the serializer
            // dropped would fail the comparison.
            serializer.WriteObject(stream, new MessageItem { findex = 3, fdate = new DateTime(2026, 12, 13), fmessage = "Table 5", fread = 1, point_guid = "p1" });
            stream.Position = 0;
            MessageItem copy = (MessageItem)serializer.ReadObject(stream);
            Assert.Equal(new object[] { 3, new DateTime(2026, 12, 13), "Table 5", 1, "p1" }, new object[] { copy.findex, copy.fdate, copy.fmessage, copy.fread, copy.point_guid });
        }
    }
}
