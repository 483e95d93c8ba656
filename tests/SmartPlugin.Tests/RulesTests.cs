using System;
using System.Collections.Generic;
using System.Linq;
using FrontHost;
using Orders.Comparers;
using Resto.Front.Api.V4.Data.Organization.Sections;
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
            List<ITable> tables = new List<ITable> { new Table { Number = 10 }, new Table { Number = 2 }, new Table { Number = 7 } };
            tables.Sort(EntityComparers.CompareTables);
            Assert.Equal(new[] { 2, 7, 10 }, tables.Select(t => t.Number));
        }

        [Fact]
        public void GetSectionByTableFindsTheSectionHoldingTheTable()
        {
            OperationService host = OperationService.Load("restaurant.xml");
            Plugin.Sections = host.Sections.Select(s => new SmartPlugin.Section { RestaurantSection = s }).ToList();
            ITable terraceTable = host.Sections[1].Tables[0];

            Assert.Equal("Terrace", Threads.GetSectionByTable(terraceTable).Name);
            Assert.Null(Threads.GetSectionByTable(new Table { Id = Guid.NewGuid(), Number = 99 }));
            Assert.Null(Threads.GetSectionByTable(null));
        }
    }
}
