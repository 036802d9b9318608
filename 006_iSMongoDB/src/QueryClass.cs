using System;
using System.Collections.Generic;
using System.Linq;

using MongoDB.Bson;
using MongoDB.Driver;

using iSObjects.Net;

namespace iSMongoDB
{
    /// <summary>
    /// A named query: conditions, sorting, field list and skip/limit, rendered as the driver's filter, sort and projection.
    /// </summary>
    public class QueryClass
    {
        public string Name;
        public string SortColumn = "";
        public bool Sort = false;
        // TRUE = ascending
        public bool SortDirection = true;
        public List<string> Fields = new List<string>();
        public int iSkip = 0;
        public int iLimit = 0;
        public string sPaging = "";

        private List<FilterDefinition<BsonDocument>> Conditions = new List<FilterDefinition<BsonDocument>>();

        public QueryClass(string name)
        {
            Name = name;
        }

        public void ClearConditions()
        {
            Conditions.Clear();
        }

        /// <summary>
        /// Adds a condition "field op value"; the value is converted to the data type (datetime, time, integer, bool or "" = string).
        /// </summary>
        /// <returns>null if added, else a Nack event line.</returns>
        public string AddCondition(string field, string value, string op, string dataType)
        {
            var fb = Builders<BsonDocument>.Filter;
            BsonValue val;

            switch (op.ToUpper())
            {
                case "EXISTS":
                    Conditions.Add(fb.Exists(field, true));
                    return null;
                case "NOTEXISTS":
                    Conditions.Add(fb.Exists(field, false));
                    return null;
            }

            switch (dataType.ToLower())
            {
                case "":
                    val = value;
                    break;
                case "datetime":
                    DateTime dt;
                    if (!DateTime.TryParse(value, out dt))
                    { return "Nack/\"Date Time Format not supported\"/" + Slash.QSlash(value); }
                    val = dt;
                    break;
                case "time":
                    TimeSpan ts;
                    if (!TimeSpan.TryParse(value, out ts))
                    { return "Nack/\"Time Format not supported\"/" + Slash.QSlash(value); }
                    val = new BsonTimestamp(ts.Ticks);
                    break;
                case "integer":
                    int i;
                    if (!int.TryParse(value, out i))
                    { return "Nack/\"INTEGER Format not supported\"/" + Slash.QSlash(value); }
                    val = i;
                    break;
                case "bool":
                    bool b;
                    if (!bool.TryParse(value, out b))
                    { return "Nack/\"BOOL Format not supported\"/" + Slash.QSlash(value); }
                    val = b;
                    break;
                default:
                    return "Nack/\"Data Type format not supported\"/" + Slash.QSlash(dataType);
            }

            switch (op.ToUpper())
            {
                case "":
                case "EQ":
                    Conditions.Add(fb.Eq(field, val));
                    break;
                case "NE":
                    Conditions.Add(fb.Ne(field, val));
                    break;
                case "GT":
                    Conditions.Add(fb.Gt(field, val));
                    break;
                case "LT":
                    Conditions.Add(fb.Lt(field, val));
                    break;
                case "GTE":
                    Conditions.Add(fb.Gte(field, val));
                    break;
                case "LTE":
                    Conditions.Add(fb.Lte(field, val));
                    break;
                default:
                    return "Nack/\"Operator not supported\"/" + Slash.QSlash(op);
            }
            return null;
        }

        /// <summary>
        /// The conditions to be joined with Filter.And; without conditions the empty filter that matches every document.
        /// </summary>
        public IEnumerable<FilterDefinition<BsonDocument>> GetConditionList()
        {
            if (Conditions.Count == 0)
            { return new List<FilterDefinition<BsonDocument>> { Builders<BsonDocument>.Filter.Empty }; }
            return Conditions;
        }

        /// <returns>null if the query is not sorted</returns>
        public SortDefinition<BsonDocument> GetSortDefinition()
        {
            if (!Sort || string.IsNullOrEmpty(SortColumn))
            { return null; }
            if (SortDirection)
            { return Builders<BsonDocument>.Sort.Ascending(SortColumn); }
            return Builders<BsonDocument>.Sort.Descending(SortColumn);
        }

        /// <summary>
        /// The fields to return; no fields = all fields.
        /// </summary>
        public ProjectionDefinition<BsonDocument> GetProjection()
        {
            return Builders<BsonDocument>.Projection.Combine(Fields.Select(f => Builders<BsonDocument>.Projection.Include(f)));
        }

        /// <returns>null = no limit</returns>
        public int? GetLimit()
        {
            if (iLimit > 0)
            { return iLimit; }
            return null;
        }

        /// <returns>null = skip nothing</returns>
        public int? GetSkip()
        {
            if (iSkip > 0)
            { return iSkip; }
            return null;
        }
    }
}
