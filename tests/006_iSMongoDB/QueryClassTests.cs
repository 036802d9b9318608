using System;

using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using MongoDB.Driver;
using Xunit;

namespace iSMongoDB.Tests
{
    // Filters, sorts, projections and documents as the handlers of MainWindow build them, rendered by the driver.
    public class QueryClassTests
    {
        static readonly RenderArgs<BsonDocument> Args = new RenderArgs<BsonDocument>(
            BsonSerializer.SerializerRegistry.GetSerializer<BsonDocument>(), BsonSerializer.SerializerRegistry);

        // as QueryExecute / UpdateInsertDocumentInCollection / RemoveInsertDocumentFromCollection join the conditions
        static BsonDocument Filter(QueryClass q)
        {
            return Builders<BsonDocument>.Filter.And(q.GetConditionList()).Render(Args);
        }

        [Fact]
        public void QueryAddConditionRendersTypedFilter()
        {
            var q = new QueryClass("q");
            Assert.Null(q.AddCondition("Count", "5", "GT", "integer"));
            Assert.Null(q.AddCondition("Name", "Lamp", "NE", ""));
            Assert.Null(q.AddCondition("On", "7:45", "LTE", "time"));
            Assert.Null(q.AddCondition("Date", "2015-12-31 07:30", "GTE", "datetime"));
            Assert.Null(q.AddCondition("Gone", "", "NotExists", ""));

            var expected = new BsonDocument
            {
                { "Count", new BsonDocument("$gt", 5) },
                { "Name", new BsonDocument("$ne", "Lamp") },
                { "On", new BsonDocument("$lte", new BsonTimestamp(new TimeSpan(7, 45, 0).Ticks)) },
                { "Date", new BsonDocument("$gte", new BsonDateTime(new DateTime(2015, 12, 31, 7, 30, 0))) },
                { "Gone", new BsonDocument("$exists", false) },
            };
            Assert.Equal(expected, Filter(q));
        }

        [Fact]
        public void BadConditionIsRefusedWithNack()
        {
            var q = new QueryClass("q");
            Assert.Equal("Nack/\"INTEGER Format not supported\"/\"five\"", q.AddCondition("Count", "five", "GT", "integer"));
            Assert.StartsWith("Nack/\"Operator not supported\"", q.AddCondition("Count", "5", "LIKE", "integer"));
            Assert.StartsWith("Nack/\"Data Type format not supported\"", q.AddCondition("Count", "5", "EQ", "float"));
            // refused conditions leave none: the empty filter that matches every document
            Assert.Equal(new BsonDocument(), Filter(q));
        }

        [Fact]
        public void QueryExecuteSortsProjectsAndPages()
        {
            var q = new QueryClass("q");
            q.SortColumn = "Day"; q.Sort = true; q.SortDirection = false;
            q.Fields.Add("Name"); q.Fields.Add("Day");
            int.TryParse("10", out q.iSkip);
            int.TryParse("5", out q.iLimit);

            Assert.Equal(BsonDocument.Parse("{ Day: -1 }"), q.GetSortDefinition().Render(Args));
            Assert.Equal(BsonDocument.Parse("{ Name: 1, Day: 1 }"), q.GetProjection().Render(Args));
            Assert.Equal(10, q.GetSkip());
            Assert.Equal(5, q.GetLimit());
        }

        [Fact]
        public void UnsortedQueryReturnsAllFieldsWithoutPaging()
        {
            var q = new QueryClass("q");
            q.SortColumn = "Day"; q.Sort = false;
            Assert.Null(q.GetSortDefinition());
            Assert.Equal(new BsonDocument(), q.GetProjection().Render(Args));
            Assert.Null(q.GetSkip());
            Assert.Null(q.GetLimit());
        }

        [Fact]
        public void InsertDocumentKeepsTypesReadersExpect()
        {
            var dt = new DateTime(2013, 5, 1, 15, 30, 0);
            var ts = new TimeSpan(7, 45, 0);
            var doc = new BsonDocument();
            new DocumentValueType(dt).DocTypeToBsonDoc("Date", ref doc);
            new DocumentValueType(ts).DocTypeToBsonDoc("On", ref doc);
            new DocumentValueType(3).DocTypeToBsonDoc("Day", ref doc);
            new DocumentValueType(true).DocTypeToBsonDoc("DayOff", ref doc);
            new DocumentValueType("Lamp").DocTypeToBsonDoc("Name", ref doc);

            Assert.Equal(dt, ((DateTime)doc["Date"]).ToLocalTime());
            Assert.Equal(ts, new TimeSpan(doc["On"].AsBsonTimestamp.Value));
            Assert.True(doc["Day"].IsInt32);
            Assert.True(doc["DayOff"].AsBoolean);
            Assert.Equal("Lamp", doc["Name"].AsString);
            Assert.Equal("07:45:00", new DocumentValueType(ts).StringValue);
            Assert.Equal(dt.ToString(), new DocumentValueType(dt).StringValue);
        }
    }
}
