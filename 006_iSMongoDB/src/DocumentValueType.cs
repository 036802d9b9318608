using System;

using MongoDB.Bson;

namespace iSMongoDB
{
    /// <summary>
    /// A typed value of the insert document: bool, int, string, DATETIME or TIME.
    /// </summary>
    public class DocumentValueType
    {
        private BsonValue Value;

        public DocumentValueType(bool value)
        {
            Value = value;
        }

        public DocumentValueType(int value)
        {
            Value = value;
        }

        public DocumentValueType(string value)
        {
            Value = value;
        }

        public DocumentValueType(DateTime value)
        {
            Value = value;
        }

        // TIME is kept as timestamp whose value are the ticks of the TimeSpan
        public DocumentValueType(TimeSpan value)
        {
            Value = new BsonTimestamp(value.Ticks);
        }

        /// <summary>
        /// The value as text, the way a stored document reports it.
        /// </summary>
        public string StringValue
        {
            get
            {
                if (Value.IsBsonDateTime)
                { return ((DateTime)Value).ToLocalTime().ToString(); }
                if (Value.IsBsonTimestamp)
                { return new TimeSpan(Value.AsBsonTimestamp.Value).ToString(@"hh\:mm\:ss"); }
                return Value.ToString();
            }
        }

        public void DocTypeToBsonDoc(string key, ref BsonDocument doc)
        {
            doc.Set(key, Value);
        }
    }
}
