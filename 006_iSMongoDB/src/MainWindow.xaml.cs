/*
 * Bridges a MasterLink command channel to a MongoDB database and to a few file-system, date-time
 * and device-state helpers, all hosted in a WPF window. When the window loads it opens the
 * database named in the settings, creates the MasterLink, registers every command and event
 * signature, and only then attaches. Each command handler receives the MasterLink and the parsed
 * parameters, does its work, answers by sending slash-separated event strings, and returns 0.
 * Several commands share state kept on the window: a pending insert document with its update
 * conditions, a list of named queries configured piece by piece before QueryExecute, an
 * extension-to-type map, and the FindNextDateTime session values. Handlers backed by async driver
 * calls block on Wait until the call completes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;

using MongoDB;
using MongoDB.Bson.Serialization;
using MongoDB.Bson;
using MongoDB.Driver;
using MongoDB.Driver.Core;

using System.IO;

using ML_Connection.Net;
using System.Threading;
using System.Threading.Tasks;
using iSObjects.Net;

using System.ComponentModel;

namespace iSMongoDB
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        // The main MasterLink object.
        private IMongoDatabase MoDB;
        /// <summary>
        /// Created in Window_Loaded_1 and detached in Window_Closing_1; the command handlers reply
        /// through their sender argument rather than through this field.
        /// </summary>
        public MasterLink MLConnect;

        /// <summary>
        /// Key/value pairs of the pending insert document, filled by the AddToInsertDocument
        /// commands and read by GetInsertDocument, the update and the insert handlers. It persists
        /// across commands until ClearInsertDocument empties it, so one document can be built up by
        /// many separate commands.
        /// </summary>
        private Dictionary<string, DocumentValueType> DocumentDict;

        /// <summary>
        /// Named queries, looked up by Name with FirstOrDefault; the configuring Query* commands
        /// create an entry on first use, while QueryExecute and QueryClearConditions only look one
        /// up.
        /// </summary>
        private List<QueryClass> QueryList;
        /// <summary>
        /// Match conditions shared by UpdateInsertDocumentInCollection and
        /// RemoveInsertDocumentFromCollection, combined there with a logical AND; filled by
        /// AddToInsertDocumentCondition and emptied together with the document values by
        /// ClearInsertDocument.
        /// </summary>
        private QueryClass UpdateConditions;
        // FindNextDateTime parameters
        private Dictionary<string, string> FileFilterDict;
        /// <summary>
        /// Start of the current FindNextDateTime session; only candidates strictly later than this
        /// value can become NextDateTime.
        /// </summary>
        private DateTime NextDateTimeInit;
        /// <summary>
        /// Earliest accepted candidate of the session so far; FindNextDateTimeInit resets it to the
        /// start of year 9999 so that any real candidate compares as earlier.
        /// </summary>
        private DateTime NextDateTime;

        /// <summary>
        /// The initial commands and events.
        /// </summary>
        /// <param name="ml">The main masterlink this commands should be attached to.</param>
        public void MLAddDefaultSyntax(MasterLink ml)
        {
            // Each AddCommand call gives a group, a command name, a parameter pattern, help text
            // for the caller and the handler to run. A name may appear more than once with
            // different patterns, each pattern bringing its own handler; the handlers read the
            // listed parameters from Params[1] onward.
            ml.AddCommand(new MLCommand("DB", "GetCollectionNames", "",
                "Returns the names of all available collections",
                new MLCommand.MLCommandHandler(GetCollectionNames)));
            ml.AddCommand(new MLCommand("DB", "AddCollection", "/[STRING]",
                "Name of the collection",
                new MLCommand.MLCommandHandler(AddCollection)));
            // The three two-parameter AddToInsertDocument patterns all reach the same handler,
            // which decides the stored type by trying to parse the value itself rather than by
            // which pattern matched.
            ml.AddCommand(new MLCommand("DB", "AddToInsertDocument", "/[STRING]/[STRING]",
                  "Document is a set of temporary Data. A Document contains Key/Value pares" +
                  "[nr][STRING1] = Key" +
                  "[nr][STRING2] = Value as String",
                  new MLCommand.MLCommandHandler(AddToInsertDocument)));
            ml.AddCommand(new MLCommand("DB", "AddToInsertDocument", "/[STRING]/[INTEGER]",
                  "Document is a set of temporary Data. A Document contains Key/Value pares" +
                  "[nr][STRING1] = Key" +
                  "[nr][STRING2] = Value as Integer",
                  new MLCommand.MLCommandHandler(AddToInsertDocument)));
            ml.AddCommand(new MLCommand("DB", "AddToInsertDocument", "/[STRING]/[BOOL]",
                  "Document is a set of temporary Data. A Document contains Key/Value pares" +
                  "[nr][STRING1] = Key" +
                  "[nr][STRING2] = Value as Bool",
                  new MLCommand.MLCommandHandler(AddToInsertDocument)));
            // With a third parameter the type is named explicitly and handled by
            // AddToInsertDocumentAs; besides the DATETIME and TIME listed in the help text, that
            // handler also accepts INTEGER and BOOL, in any letter case.
            ml.AddCommand(new MLCommand("DB", "AddToInsertDocument", "/[STRING]/[STRING]/[STRING]",
                  "Same as AddToDocument but Value is different then STRING" +
                  "[nr][STRING1] = Key" +
                  "[nr][STRING2] = Value" +
                  "[nr][STRING3] = Data Type" +
                  "[nr] Data Type can be:" +
                  "[nr]DATETIME examples: \"01.05.2013 15:30\" or \"2013/12/24 4:15\" or \"1.5.2013\"" +
                  "[nr]TIME e.g. 7:45",
                  new MLCommand.MLCommandHandler(AddToInsertDocumentAs)));

            // Both condition patterns reach AddConditionToInsertDocument, which looks at the
            // parameter count to see whether a data type was given.
            ml.AddCommand(new MLCommand("DB", "AddToInsertDocumentCondition", "/[STRING]/[STRING]",
                  "If Data should be updated it will just be done if fields do match" +
                  "[nr][STRING1] = Key" +
                  "[nr][STRING2] = Value",
                  new MLCommand.MLCommandHandler(AddConditionToInsertDocument)));
            ml.AddCommand(new MLCommand("DB", "AddToInsertDocumentCondition", "/[STRING]/[STRING]/[STRING]",
                  "If Data should be updated it will just be done if fields do match" +
                  "[nr][STRING1] = Key" +
                  "[nr][STRING2] = Value" +
                  "[nr][STRING3] = Data Type" +
                  "[nr] Data Type can be:" +
                  "[nr]DATETIME examples: \"01.05.2013 15:30\" or \"2013/12/24 4:15\" or \"1.5.2013\"" +
                  "[nr]TIME e.g. 7:45" +
                  "[nr]INTEGER",
                  new MLCommand.MLCommandHandler(AddConditionToInsertDocument)));
            ml.AddCommand(new MLCommand("DB", "ClearInsertDocument", "",
                "Delete all Key/Value pairs of the Insert-document",
               new MLCommand.MLCommandHandler(ClearInsertDocument)));
            ml.AddCommand(new MLCommand("DB", "GetInsertDocument", "/[STRING]",
                "Get Key/Value pairs of the Insert-document" +
                "[nr][STRING] = communication ID for the Event",
                new MLCommand.MLCommandHandler(GetInsertDocument)));

            // Both patterns reach AddInsertDocumentToCollectionExist; without the second field
            // name no duplicate check is made before the insert.
            ml.AddCommand(new MLCommand("DB", "AddInsertDocumentToCollection", "/[STRING]",
                "Add the data of the document to the collection" +
                "[nr][STRING1] = Name of the collection",
                new MLCommand.MLCommandHandler(AddInsertDocumentToCollectionExist)));
            ml.AddCommand(new MLCommand("DB", "AddInsertDocumentToCollection", "/[STRING]/[STRING]",
                "Prevent override. DocumentExists Event will be given." +
                "[nr][STRING1] = Name of the collection" +
                "[nr][STRING2] = a field name. If the value of this field in the current document already exist in the collection, the document will NOT be added",
                new MLCommand.MLCommandHandler(AddInsertDocumentToCollectionExist)));
            // The BOOL parameter is compared against the exact text TRUE; any other text means no
            // insert when the conditions match nothing.
            ml.AddCommand(new MLCommand("DB", "UpdateInsertDocumentInCollection", "/[STRING]/[BOOL]",
                "Update or add the data of the Insert Document to the collection" +
                "[nr][STRING] = Name of the collection" +
                "[nr][BOOL] = TRUE, insert if not existing (see AddToInsertDocumentCondition)",
                new MLCommand.MLCommandHandler(UpdateInsertDocumentInCollection)));
            ml.AddCommand(new MLCommand("DB", "RemoveInsertDocumentFromCollection", "/[STRING]",
                "Remove Document according to the Insert Document Conditions" +
                "[nr][STRING] = Name of the collection",
                new MLCommand.MLCommandHandler(RemoveInsertDocumentFromCollection)));
            ml.AddCommand(new MLCommand("DB", "DeleteCollection", "/[STRING]",
                "Delete the collection" +
                "[nr][STRING] = Name of the collection",
                new MLCommand.MLCommandHandler(DeleteCollection)));
            // The first parameter is a communication ID that is only echoed back in the Document,
            // DocumentDone and FindDocumentDone events, so the caller can tell replies to
            // different requests apart.
            ml.AddCommand(new MLCommand("DB", "FindDocument", "/[STRING]/[STRING]/[STRING]/[STRING]",
                "Quick search for one value in a Field (does return all fields of that document)" +
                "[STRING1] = communication ID for the Event" +
                "[nr][STRING2] = Name of the collection" +
                "[nr][STRING3] = Key name in the collection" +
                "[nr][STRING4] = Value to match",
                new MLCommand.MLCommandHandler(FindDocumentInCollection)));
            ml.AddCommand(new MLCommand("DB", "DeleteDocument", "/[STRING]/[STRING]/[STRING]/[STRING]",
                "[STRING1] = communication ID for the Event" +
                "[nr][STRING2] = Name of the collection" +
                "[nr][STRING3] = Key name in the collection" +
                "[nr][STRING4] = Value to match",
                new MLCommand.MLCommandHandler(DeleteDocumentInCollection)));
            ml.AddCommand(new MLCommand("DB", "GetAllDocuments", "/[STRING]/[STRING]",
                "[STRING1] = communication ID for the Event" +
                "[nr][STRING2] = Name of the collection",
                new MLCommand.MLCommandHandler(GetAllDocuments)));
            
            // The Query* configuration commands below name the query they change; apart from
            // QueryClearConditions, the first command that names an unknown query creates it.
            ml.AddCommand(new MLCommand("DB", "QuerySort", "/[STRING]/[STRING]/[BOOL]/[BOOL]",
                "[STRING1] = Name of the query" +
                "[nr][STRING2] = column to sort" +
                "[nr][BOOL] = TRUE is do sort" +
                "[nr][BOOL] = TRUE is ascending",
                new MLCommand.MLCommandHandler(QuerySort)));
            ml.AddCommand(new MLCommand("DB", "QueryFieldsAdd", "/[STRING]/[STRING]",
                "If you want to limit the document to selected fields" +
                "[STRING1] = Name of the query" +
                "[nr][STRING2] = field/column name that should be returned",
                new MLCommand.MLCommandHandler(QueryFieldsAdd)));
            ml.AddCommand(new MLCommand("DB", "QueryFieldsAll", "/[STRING]",
                "If all fields should be returned" +
                "[nr][STRING1] = Name of the query",
                new MLCommand.MLCommandHandler(QueryFieldsAll)));
            ml.AddCommand(new MLCommand("DB", "QueryFieldsSkipLimit", "/[STRING]/[INTEGER]/[INTEGER]",
                "[STRING1] = Name of the query" +
                "[nr][INTEGER1] = skip these number of etries" +
                "[nr][INTEGER2] = return just this number of entries",
                new MLCommand.MLCommandHandler(QueryFieldsSkipLimit)));
            ml.AddCommand(new MLCommand("DB", "QueryExecute", "/[STRING]/[STRING]",
                "[STRING] = Name of the query" +
                "[nr][STRING2] = Name of the collection",
                new MLCommand.MLCommandHandler(QueryExecute)));
            ml.AddCommand(new MLCommand("DB", "QueryFieldsPaging", "/[STRING]/[STRING]",
                "[STRING] = Name of the query" +
                "[nr][STRING2] = Paging parameter (first, last, next, prev, off)",
                new MLCommand.MLCommandHandler(QueryFieldsPaging)));
            ml.AddCommand(new MLCommand("DB", "QueryAddCondition", "/[STRING]/[STRING]/[STRING]/[STRING]",
                "Implement Filter like: if in Field \"x\" there is Value \"y\" compared with \"Operator\" then the document will be returned when the query is executed" +
                "[nr][STRING1] = Name of the query" +
                "[nr][STRING2] = Field Name" +
                "[nr][STRING3] = Value" +
                "[nr][STRING4] = Operator:" +
                "[nr]EQ = Equal (default)" +
                "[nr]NE = Not Equal" +
                "[nr]GT = greater then" +
                "[nr]LT = more little then" +
                "[nr]GTE = greater and equal" +
                "[nr]LTE = more little and equal" +
                "[nr]Exists = The field with the given Field Name does exist (Value = \"\")" +
                "[nr]NotExists = The field with the given Field Name does NOT exist (Value = \"\")",
                new MLCommand.MLCommandHandler(QueryAddCondition)));
            // The five-parameter form routes to QueryAddConditionInteger, which lower-cases the
            // data type before passing it on, so DATETIME and datetime behave alike.
            ml.AddCommand(new MLCommand("DB", "QueryAddCondition", "/[STRING]/[STRING]/[STRING]/[STRING]/[STRING]",
                "Implement Filter like: if in Field \"x\" there is Value \"y\" compared with \"Operator\" of \"Type\" then the document will be returned when the query is executed" +
                "[nr][STRING1] = Name of the query" +
                "[nr][STRING2] = Field Name" +
                "[nr][STRING3] = Value" +
                "[nr][STRING4] = Operator:" +
                "[nr]EQ = Equal (default)" +
                "[nr]NE = Not Equal" +
                "[nr]GT = greater then" +
                "[nr]LT = more little then" +
                "[nr]GTE = greater and equal" +
                "[nr]LTE = more little and equal" +
                "[nr][STRING5] = Data Type (DATETIME, INTEGER, TIME)",
                new MLCommand.MLCommandHandler(QueryAddConditionInteger)));
            ml.AddCommand(new MLCommand("DB", "QueryClearConditions", "/[STRING]",
                "[STRING] = Name of the query",
                new MLCommand.MLCommandHandler(QueryClearConditions)));

            // The destination collection is dropped before the copy, so any documents it held are
            // lost.
            ml.AddCommand(new MLCommand("DB", "CopyCollection", "/[STRING]/[STRING]/[STRING]",
               "[STRING1] = communication ID" +
               "[nr][STRING2] = Source collection name" +
               "[nr][STRING3] = destination collection name",
               new MLCommand.MLCommandHandler(CopyCollection)));
            // Works on a collection whose documents carry Day or Date fields together with On and
            // Off times, as read by FindNextDateTimeInOnOffCollectionAsync.
            ml.AddCommand(new MLCommand("DB", "FindNextDateTimeInOnOffCollection", "/[STRING]/[STRING]",
              "A dedicated collection is of need for this" +
              "[nr][STRING1] = collection name" +
              "[nr][STRING2] = \"now\" is from now on, possible are date time strings like \"30.11.2015 7:35\"",
              new MLCommand.MLCommandHandler(FindNextDateTimeInOnOffCollection)));

            
            // The third parameter is handed to DirectoryInfo.GetFiles as a search pattern, and an
            // empty string becomes *.*.
            ml.AddCommand(new MLCommand("FileInfo", "GetFileInfo","/[STRING]/[STRING]/[STRING]/[BOOL]",
              "[STRING1] = communication ID" +
              "[nr][STRING2] = Path e.g. C:\\iSData\\" +
              "[nr][STRING3] = optional filter extention e.g. mp3, mov, etc. or \"\" empty string for no filter" +
              "[nr][BOOL] = TRUE fill search Subdirectories, FALSE only the given.",
              new MLCommand.MLCommandHandler(GetFiles)));
            ml.AddCommand(new MLCommand("FileInfo", "FileInfoToCollection", "/[STRING]/[STRING]/[BOOL]/[BOOL]/[STRING]",
              "[STRING1] = Path e.g. C:\\iSData\\" +
              "[nr][STRING2] = optional filter extention e.g. *.mp3, film*.mov, etc. or \"\" empty string for no filter" +
              "[nr][BOOL1] = TRUE search Subdirectories, FALSE only the given." +
               "[nr][BOOL2] = TRUE directories will be listed - with the type attribut \"directory\"" +
              "[nr][STRING4] = Name of collection",
              new MLCommand.MLCommandHandler(FileInfoToCollection)));
            // The key is lower-cased and later compared with FileInfo.Extension, which includes
            // the leading dot, so the extension must be given as ".mp3" rather than "mp3".
            ml.AddCommand(new MLCommand("FileInfo", "FileInfoCollectionAddTypeFilter", "/[STRING]/[STRING]",
              "[STRING1] = Extention like \".mp3\"" +
              "[nr][STRING2] = a Data-Field with the name \"FileType\" will be created with that value" +
               "[nr]Example:" +
               "[nr]FileInfoCollectionAddTypeFilter/\".mp3\"/\"audio\"" +
               "[nr]FileInfoCollectionAddTypeFilter/\".mp2\"/\"video\"",
              new MLCommand.MLCommandHandler(FileInfoCollectionAddTypeFilter)));
            ml.AddCommand(new MLCommand("FileInfo", "FileInfoCollectionClearTypeFilter", "",
              "",
              new MLCommand.MLCommandHandler(FileInfoCollectionClearTypeFilter)));
            ml.AddCommand(new MLCommand("FileInfo", "GetParentDirectoryPath", "/[STRING]/[STRING]",
              "[STRING1] = communication ID" +
              "[nr][[STRING2] = Path" +
              "[nr] Returns the Parent directory of a given path",
              new MLCommand.MLCommandHandler(GetParentDirectory)));
            ml.AddCommand(new MLCommand("FileInfo", "GetDrives","/[STRING]",
              "[STRING1] = communication ID" +
              "[nr][nr] Returns All availabe drive names and info",
              new MLCommand.MLCommandHandler(GetDrives)));
            
            ml.AddCommand(new MLCommand("DateTime", "GetCurrentDateTime", "/[STRING]",
                "[STRING1] = communication ID",
                new MLCommand.MLCommandHandler(GetCurrentDateTime)));
            ml.AddCommand(new MLCommand("DateTime", "AddDateTime", "/[STRING]/[STRING]/[STRING]/[INTEGER]",
                "[STRING1] = communication ID" +
                "[nr][STRING2] = DateTime value" +
                "[nr][STRING3] = \"Days\", \"Months\", \"Years\", \"Hours\", \"Minutes\", \"Seconds\"" +
                "[nr][INTEGER] = value to add or negative for substract",
                new MLCommand.MLCommandHandler(AddDateTime)));
            ml.AddCommand(new MLCommand("DateTime", "SetDateTime", "/[STRING]/[STRING]/[STRING]/[INTEGER]",
                "[STRING1] = communication ID" +
                "[nr][STRING2] = DateTime value" +
                "[nr][STRING3] = \"Days\", \"Months\", \"Years\", \"Hours\", \"Minutes\", \"Seconds\"" +
                "[nr][INTEGER] = set to value",
                new MLCommand.MLCommandHandler(SetDateTime)));
            // Sent before the FindNextDateTime commands of a session, because it sets the lower
            // bound and resets the best candidate.
            ml.AddCommand(new MLCommand("DateTime", "FindNextDateTimeInit", "[STRING]",
              "Startes a new session. Use \"FindNextDateTime\" for all DateTimes you want to include" +
              "[STRING1] = DateTime string like \"31.12.2015\" or \"now\"",
              new MLCommand.MLCommandHandler(FindNextDateTimeInit)));
            ml.AddCommand(new MLCommand("DateTime", "FindNextDateTime", "/[STRING]",
              "Feed this command with DateTimes. Query with \"GetNextDateTime\" and you will get the DateTime back that will come next" +
              "[nr][STRING] = DateTime string like \"31.12.2015 07:30\"",
          new MLCommand.MLCommandHandler(FindNextDateTime)));
            // The weekday form shares the session values with the date form, so both can be mixed
            // after one FindNextDateTimeInit.
            ml.AddCommand(new MLCommand("DateTime", "FindNextDateTime", "[INTEGER]/[STRING]",
              "Feed this command with DateTimes. Query with \"GetNextDateTime\" and you will get the DateTime back that will come next" +
              "[nr][INTEGER] = Number of Weekday, e.g. Monday = 1, Thuesday = 2" +
              "[nr][STRING] = Time string like \"07:35\" or \"23:59:59\"",
          new MLCommand.MLCommandHandler(FindNextDateTimeWeekday)));
            ml.AddCommand(new MLCommand("DateTime", "GetDatesOfCalenderWeek", "[INTEGER]",
              "Does return 7 Dates of the given Calender Week" +
              "[nr][INTEGER] = Number of Week",
          new MLCommand.MLCommandHandler(GetDatesOfCalenderWeek)));

            
            // Both Status commands work on the fixed collection iSStates, whose documents are
            // keyed by Type and Name.
            ml.AddCommand(new MLCommand("Status", "SaveState", "/[STRING]/[STRING]/[STRING]/[STRING]",
                "Save device state and returnes event (StateChanged) if the state value has changed" +
                "[nr][STRING1] = Device Type" +
                "[nr][STRING2] = Device Name" +
                "[nr][STRING3] = Error Type" +
                "[nr][STRING4] = State" +
                "[nr]Uses internal collection \"iSStates\"",
                new MLCommand.MLCommandHandler(AddState)));
            ml.AddCommand(new MLCommand("Status", "SkipStateChanged", "/[STRING]/[STRING]/[BOOL]",
                "Save device state and returnes event (StateChanged) if the state value has changed" +
                "[nr][STRING1] = Device Type" +
                "[nr][STRING2] = Device Name" +
                "[nr][BOOL] = with TRUE no Event will be send",
                new MLCommand.MLCommandHandler(SkipStateChanged)));

            
            // Each AddEvent call gives an optional group (null for none), the event name, its
            // parameter pattern and help text. The strings later passed to SendEvent start with
            // one of these names followed by slash-separated values fitting a pattern, for example
            // CollectionNames/1/ followed by an escaped name.
            ml.AddEvent(new MLEvent(null, "CollectionNames", "/[INTEGER]/[STRING]",
                "[INTEGER] = Count" +
                "[nr][STRING] = Collection Name"));
            ml.AddEvent(new MLEvent(null, "CollectionNamesDone", "",
                 "CollectionNames finished"));
            ml.AddEvent(new MLEvent(null, "AddCollectionDone", "/[STRING]/[STRING]",
                 "[STRING1] = Collection Name" +
                 "[nr][STRING2] = response message"));
            ml.AddEvent(new MLEvent(null, "Document", "/[STRING]/[STRING]/[STRING]",
                 "[STRING1] = communication ID" +
                 "[nr][STRING2] = Key" +
                 "[nr][STRING3] = Value"));
            ml.AddEvent(new MLEvent(null, "DocumentDone", "/[STRING]/[INTEGER]/[INTEGER]",
                "End of Document" +
                 "[nr][STRING] = communication ID" +
                 "[nr][INTEGER1] = current number" +
                 "[nr][INTEGER2] = count of all"));
            ml.AddEvent(new MLEvent(null, "QueryStarted", "/[STRING]/[INTEGER]",
                "A query has been exequted" +
                 "[nr][STRING] = Query Name" +
                 "[nr][INTEGER] = number of documents to come - must not be correct if you work with a limit"));
            ml.AddEvent(new MLEvent(null, "QueryDone", "/[STRING]/[STRING]",
                 "End of Document" +
                 "[nr][STRING] = Query Name" +
                 "[nr][STRING] = Collection Namer"));
            ml.AddEvent(new MLEvent(null, "DocumentExists", "/[STRING]/[STRING]",
                 "A Document can't be added because it already exits" +
                 "[nr][STRING1] = In this collection" +
                 "[nr][STRING2] = key:value"));
            ml.AddEvent(new MLEvent(null, "FindDocumentDone", "/[STRING]/[INTEGER]",
                 "[STRING1] = communication ID" +
                 "[nr][INTEGER] = number of found documents"));

            // Both signatures are declared because each successful insert sends this event twice,
            // first with only the collection name and then with the new _id added.
            ml.AddEvent(new MLEvent(null, "AddInsertDocumentToCollectionDone", "[STRING]",
                "Added one document to the collection"));
            ml.AddEvent(new MLEvent(null, "AddInsertDocumentToCollectionDone", "[STRING]/[STRING]",
                "Added one document to the collection, report new _id"));
            ml.AddEvent(new MLEvent(null, "DeleteDocumentDone", "/[STRING]/[INTEGER]/[STRING]",
                "Document deleted" +
                 "[nr][STRING1] = communication ID" +
                 "[nr][INTEGER] = count of deleted documents" +
                 "[nr][STRING] = matching value"));
            ml.AddEvent(new MLEvent(null, "UpdateDone", "/[STRING]/[STRING]",
                 "Document updated"+
                 "[nr][STRING1] = name of collection"+
                 "[nr][STRING2] = info about the update"));
            ml.AddEvent(new MLEvent(null, "RemovedDocuments", "/[INTEGER]",
                "Number of removed documents"));
            ml.AddEvent(new MLEvent(null, "NextDateTimeInOnOff", "/[STRING]/[STRING]/[STRING]/[STRING]",
              "Event of FindNextDateTimeInOnOffCollection" +
              "[nr][STRING1] = document _id" +
              "[nr][STRING2] = \"On\" or \"Off\"" +
              "[nr][STRING3] = time like \"07:15\"" +
              "[nr][STRING4] = date like \"31.12.2015\""));
            
            ml.AddEvent(new MLEvent("FileInfo", "FileInfo", "/[STRING]/[STRING]/[STRING]",
                 "Event on GetFiles" +
                 "[nr][STRING1] = communication ID" +
                 "[nr][STRING2] = Info type can be: FileName, Extention, FileSize, CreationDate" +
                 "[nr][STRING3] = value"));
            ml.AddEvent(new MLEvent("FileInfo", "GetFileInfoStart", "/[STRING]/[INTEGER]",
                 "Count of Files to come" +
                 "[nr][STRING] = communication ID" +
                 "[nr][INTEGER] = Count"));
            ml.AddEvent(new MLEvent("FileInfo", "DirectoryPath", "/[STRING]/[STRING]",
                "Returns a Path string" +
                 "[nr][STRING1] = communication ID" +
                 "[nr][STRING2] = The Path string"));
            ml.AddEvent(new MLEvent("FileInfo", "DriveInfo", "/[STRING]/[STRING]/[STRING]",
                 "Event on GetDrives" +
                 "[nr][STRING1] = communication ID" +
                 "[nr][STRING2] = Info type can be: DriveName, DriveType, DriveFormat, DriveTotalSize, DriveTotalFreeSpace" +
                 "[nr][STRING3] = value"));
            ml.AddEvent(new MLEvent(null, "CopyFromToCollectionDone", "/[STRING]",
              "CopyFromToCollection task has finished" +
               "[nr][STRING] = communication ID"));
            ml.AddEvent(new MLEvent(null, "CopyCollectionDone", "/[STRING]",
            "CopyCollection task has finished" +
             "[nr][STRING] = communication ID"));

            // Two DateTime shapes: two values carry a whole date-time string, three values carry a
            // tagged part such as Time or CalendarWeek.
            ml.AddEvent(new MLEvent("DateTime", "DateTime", "/[STRING]/[STRING]",
                "[STRING1] = communication ID" +
                "[nr][STRING2] = DateTime Value"));
            ml.AddEvent(new MLEvent("DateTime", "DateTime", "/[STRING]/[STRING]/[STRING]",
                "[STRING1] = communication ID" +
                "[nr][STRING2] = Info type can be: Time, Date, DayOfWeek, CalendarWeek" +
                "[nr][STRING3] = value"));
            ml.AddEvent(new MLEvent("DateTime", "InitNextDateTime", "/[STRING]",
                "[STRING] = DateTime the search starts from"));
            ml.AddEvent(new MLEvent("DateTime", "NextDateTime", "/[INTEGER]/[STRING]",
                "[INTEGER] = comparison of the previous next DateTime and the given one" +
                "[nr][STRING] = next DateTime"));
            ml.AddEvent(new MLEvent("DateTime", "DateOfCalenderWeek", "/[STRING]/[STRING]/[STRING]/[STRING]/[INTEGER]",
                "[STRING1] = day as string long" +
                "[nr][STRING2] = day as string short (localized)" +
                "[nr][STRING3] = day.month" +
                "[nr][STRING4] = Year" +
                "[nr][INTEGER] = Calender Week"));

            ml.AddEvent(new MLEvent(null, "StateChanged", "/[STRING]/[STRING]/[STRING]/[STRING]",
                "[STRING1] = Device type"+
                "[nr][STRING2] = Device Name"+
                "[nr][STRING3] = Category"+
                "[nr][STRING4] = State"));

            // Nack is declared with two and with four values; the handlers send either a message
            // and the offending value, or a message, command, communication ID and value.
            ml.AddEvent(new MLEvent(null, "Nack", "/[STRING]/[STRING]",
               "Not Acknolaged with different Parameters"));
            ml.AddEvent(new MLEvent(null, "Nack", "/[STRING]/[STRING]/[STRING]/[STRING]",
               "Not Acknolaged: message, command, communication ID, value"));
            ml.AddEvent(new MLEvent(null, "Ack", "/[STRING]/[STRING]",
               "Not Acknolaged with different Parameters"));
        }

        /// <summary>
        /// The collections are created here, before Window_Loaded_1 attaches the MasterLink, so
        /// they exist before any command is handled; MoDB and MLConnect are assigned only on load.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            DocumentDict = new Dictionary<string, DocumentValueType>();
            QueryList = new List<QueryClass>();
            FileFilterDict = new Dictionary<string, string>();
            UpdateConditions = new QueryClass("UpdateConditions");
        }

        /// <summary>
        /// A count of one lets only a single AddStateAsync run its find-then-update sequence at a
        /// time, so two reports for the same device are compared against the stored value one after
        /// the other.
        /// </summary>
        private SemaphoreSlim mlSerialize = new SemaphoreSlim(1);

        private void Window_Loaded_1(object sender, RoutedEventArgs e)
        {
            var client = new MongoClient("mongodb://" + Properties.Settings.Default.DBIP);
            L_MongoIP.Text = Properties.Settings.Default.DBIP;

            MoDB = client.GetDatabase(Properties.Settings.Default.DBName);
            L_DBName.Text = Properties.Settings.Default.DBName;

            MLConnect = CreateML(Properties.Settings.Default.ModulName, "iSMongoDB v2.0");
            MLAddDefaultSyntax(MLConnect);
            // Attach the MasterLink.
            MLConnect.AttachMasterlink();
        }

        /// <summary>
        /// Detaches the MasterLink created on load when the window closes.
        /// </summary>
        private void Window_Closing_1(object sender, CancelEventArgs e)
        {
            MLConnect.DetachMasterlink();
        }

        /// <summary>
        /// A connect value of 1 hides the red rectangle; any other value, such as the -1 used by
        /// the disconnect handlers, shows it.
        /// </summary>
        public void DisplayMLConnection(MasterLink ml, int connect)
        {
            if (connect == 1)
            {
                RectRed.Visibility = Visibility.Hidden;
                return;
            }
            RectRed.Visibility = Visibility.Visible;
        }

        #region MasterLink Handling

        /// <summary>
        /// Creates the MasterLink with the given name and type, passing the fixed values 2608 and
        /// false to its constructor, and subscribes the connection handlers before returning it.
        /// </summary>
        private MasterLink CreateML(string Name, string Type)
        {
            MasterLink Masterlink = new MasterLink(Name, Type, 2608, false);
            InitML(Masterlink);
            return Masterlink;
        }

        /// <summary>
        /// Subscribes the window's handlers to the MasterLink events; DeinitML removes the same
        /// handlers, which works with new delegate instances because delegates to the same method
        /// on the same object compare equal.
        /// </summary>
        private void InitML(MasterLink Masterlink)
        {
            Masterlink.Registered += new EventHandler<MLEventArgs>(myML_Registered);
            Masterlink.Connected += new EventHandler<MLEventArgs>(myML_Connected);
            Masterlink.Disconnected += new EventHandler<MLEventArgs>(myML_Disconnected);
            Masterlink.NameChanged += new EventHandler<MLEventArgs>(myML_NameChanged);
            Masterlink.ConnectionClosed += new EventHandler(myML_ConnectionClosed);
            Masterlink.HostChanged += new EventHandler<MLEventArgs>(myML_HostChanged);
            Masterlink.DataReceived += new System.EventHandler<MLDataReceivedArgs>(myML_DataReceived);
            Masterlink.PresentationStarted += new System.EventHandler(myML_PresentationStarted);
            Masterlink.PresentationStopped += new System.EventHandler(myML_PresentationStopped);
        }

        private void DeinitML(MasterLink Masterlink)
        {
            Masterlink.Registered -= new EventHandler<MLEventArgs>(myML_Registered);
            Masterlink.Connected -= new EventHandler<MLEventArgs>(myML_Connected);
            Masterlink.Disconnected -= new EventHandler<MLEventArgs>(myML_Disconnected);
            Masterlink.NameChanged -= new EventHandler<MLEventArgs>(myML_NameChanged);
            Masterlink.ConnectionClosed -= new EventHandler(myML_ConnectionClosed);
            Masterlink.HostChanged -= new EventHandler<MLEventArgs>(myML_HostChanged);
            Masterlink.DataReceived -= new System.EventHandler<MLDataReceivedArgs>(myML_DataReceived);
          Masterlink.PresentationStarted -= new System.EventHandler(myML_PresentationStarted);
            Masterlink.PresentationStopped -= new System.EventHandler(myML_PresentationStopped);
        }


        private void AppendTraffic(string s)
        {  }

        /// <summary>
        /// Every reply goes through here; the event string is forwarded unchanged to the given
        /// MasterLink.
        /// </summary>
        public void SendEvent(MasterLink ml, string Event)
        {
                AppendTraffic("<- " + Event);
            ml.SendEvent(Event);
        }

        /// <summary>
        /// Once registered, the sending MasterLink is told to connect; the resulting connection
        /// state then arrives through myML_Connected.
        /// </summary>
        private void myML_Registered(Object sender, MLEventArgs e)
        {
            AppendTraffic("Registered");
            ((MasterLink)sender).Connect();
        }

        /// <summary>
        /// The change goes through the Dispatcher because RectRed belongs to the UI thread; Invoke
        /// waits for the UI update, while the ConnectionClosed handler uses BeginInvoke and does
        /// not wait.
        /// </summary>
        private void myML_Connected(Object sender, MLEventArgs e)
        {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    DisplayMLConnection((MasterLink)sender, 1);
                }));
        }
        
        private void myML_Disconnected(Object sender, MLEventArgs e)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                DisplayMLConnection((MasterLink)sender, -1);
            }));
        }

        private void myML_ConnectionClosed(Object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                DisplayMLConnection((MasterLink)sender, -1);
            }));
        }

        private void myML_NameChanged(Object sender, MLEventArgs e)
        {
            AppendTraffic("Name changed to " + e.Data);
        }

        private void myML_HostChanged(Object sender, MLEventArgs e)
        {
            AppendTraffic("Host changed to " + e.Data);
        }

        /// <summary>
        /// Starting a presentation minimizes this window, again through the Dispatcher.
        /// </summary>
        private void myML_PresentationStarted(Object sender, EventArgs e)
        {
            AppendTraffic("PresentationStarted");
            this.Dispatcher.Invoke(new Action(() =>
            {
                this.WindowState = System.Windows.WindowState.Minimized;
            }));
        }

        private void myML_PresentationStopped(Object sender, EventArgs e)
        {
            AppendTraffic("PresentationStopped");
        }
        private void myML_DataReceived(Object sender, MLDataReceivedArgs e)
        {
            AppendTraffic("-> " + e.Data);
        }
         #endregion

        #region MasterLink commands to to

        /// <summary>
        /// Blocks on the async version until every collection name has been sent, then returns 0.
        /// </summary>
        private int GetCollectionNames(MasterLink sender, MLCommandArgs Params)
        {
            GetCollectionNamesAsync(sender, Params).Wait();
            return 0;
        }

        /// <summary>
        /// Walks the cursor batch by batch; each collection description contributes its name
        /// element as one event, numbered from 1 by the pre-increment. With collections a and b the
        /// caller gets CollectionNames/1 for a, CollectionNames/2 for b and then
        /// CollectionNamesDone; an empty database yields only CollectionNamesDone.
        /// </summary>
        private async Task<int> GetCollectionNamesAsync(MasterLink sender, MLCommandArgs Params)
        {
            var cursor = await MoDB.ListCollectionsAsync();

            int count = 0;
            while (await cursor.MoveNextAsync())
            {
                foreach (var doc in cursor.Current)
                {
                    foreach (var element in doc)
                    {
                        if (element.Name == "name")
                        {
                            SendEvent(sender, "CollectionNames/" + (++count).ToString() + "/" + Slash.QSlash(element.Value.ToString()));
                        }
                    }
                }
            }
            SendEvent(sender, "CollectionNamesDone");
            return 0;
        }

        /// <summary>
        /// The collection name is unescaped for the create call, while the still-escaped Params[1]
        /// is what AddCollectionDone echoes.
        /// </summary>
        private int AddCollection(MasterLink sender, MLCommandArgs Params) {
            string NewColName = Slash.QDeSlash(Params[1]);
            
            var t = MoDB.CreateCollectionAsync(NewColName);
            if(t.IsFaulted)
            {
                SendEvent(sender, "AddCollectionDone/"+Params[1]+"/"+Slash.QSlash(t.ToString()));
            }              
            
            return 0;
        }
        /// <summary>
        /// The type is inferred in a fixed order: bool first, then int, otherwise an unescaped
        /// string. So true or FALSE become bool (bool.TryParse ignores case), 42 becomes int and
        /// 4.2 stays a string; the bool and int attempts parse the raw parameter. Dictionary.Add
        /// throws on a key already present, so a key can be set only once here; the typed variant
        /// or ClearInsertDocument replaces it.
        /// </summary>
        private int AddToInsertDocument(MasterLink sender, MLCommandArgs Params)
        {
            bool bval = false;
            if (bool.TryParse(Params[2], out bval))
            {
                DocumentDict.Add(Slash.QDeSlash(Params[1]), new DocumentValueType(bval));
                return 0;
            }
            int ival = 0;
            if (int.TryParse(Params[2], out ival))
            {
                DocumentDict.Add(Slash.QDeSlash(Params[1]), new DocumentValueType(ival));
                return 0;
            }

            DocumentDict.Add(Slash.QDeSlash(Params[1]), new DocumentValueType(Slash.QDeSlash(Params[2])));
            return 0;
        }
        private int AddToInsertDocumentAs(MasterLink sender, MLCommandArgs Params)
        {
            ToDictionaryAccordingDatatype(DocumentDict, sender, Params);
            return 0;
        }

        /// <summary>
        /// Any existing entry for the key is removed first, so this path replaces values instead of
        /// throwing on a duplicate; because removal happens before parsing, a value that fails to
        /// parse leaves the key absent. The type name is compared lower-cased, and an unknown type
        /// sends a Nack naming it.
        /// </summary>
        private void ToDictionaryAccordingDatatype(Dictionary<string, DocumentValueType> Dict, MasterLink sender, MLCommandArgs Params)
        {
             if (Dict.Keys.Contains(Slash.QDeSlash(Params[1])))
            {
                Dict.Remove(Slash.QDeSlash(Params[1]));
            }

            if (Slash.QDeSlash(Params[3]).ToLower() == "datetime")
            {
                DateTime dt;
                // DateTime.TryParse uses the current culture, so the order of day and month in a
                // dotted value depends on the machine's culture settings.
                if (!DateTime.TryParse(Slash.QDeSlash(Params[2]), out dt))
                {
                    SendEvent(sender, "Nack/\"Date Time Format not supported\"/" + Params[2]);
                    return;
                }
                Dict.Add(Slash.QDeSlash(Params[1]), new DocumentValueType(dt));
                return;
            }

            if (Slash.QDeSlash(Params[3]).ToLower() == "time")
            {
                TimeSpan ts;
                // TimeSpan.TryParse reads hours and minutes, so 7:45 becomes seven hours and
                // forty-five minutes.
                if (!TimeSpan.TryParse(Slash.QDeSlash(Params[2]), out ts))
                {
                    SendEvent(sender, "Nack/\"Time Format not supported\"/" +Params[2]);
                    return;
                }
                Dict.Add(Slash.QDeSlash(Params[1]), new DocumentValueType(ts));
                return;
            }

            if (Slash.QDeSlash(Params[3]).ToLower() == "integer")
            {
                int i = 0;
                if (!int.TryParse(Slash.QDeSlash(Params[2]), out i))
                {
                    SendEvent(sender, "Nack/\"INTEGER Format not supported\"/" + Params[2]);
                    return;
                }
                Dict.Add(Slash.QDeSlash(Params[1]), new DocumentValueType(i));
                return;
            }
            if (Slash.QDeSlash(Params[3]).ToLower() == "bool")
            {
                bool b = false;
                if (!bool.TryParse(Slash.QDeSlash(Params[2]), out b))
                {
                    SendEvent(sender, "Nack/\"BOOL Format not supported\"/" + Params[2]);
                    return;
                }
                Dict.Add(Slash.QDeSlash(Params[1]), new DocumentValueType(b));
                return;
            }

            SendEvent(sender, "Nack/\"Data Type format not supported\"/" + Params[3]);
        }
        /// <summary>
        /// One Document event per entry, in the dictionary's enumeration order, followed by
        /// DocumentDone with the fixed numbers 1/1 because the pending document is a single
        /// document; an empty document still yields DocumentDone.
        /// </summary>
        private int GetInsertDocument(MasterLink sender, MLCommandArgs Params)
        {
            foreach (var doc in DocumentDict)
            {
              DocumentValueType dv = doc.Value;
              SendEvent(sender, "Document/" + Params[1] + "/" + Slash.QSlash(doc.Key) + "/" + Slash.QSlash(dv.StringValue));
            }
            SendEvent(sender, "DocumentDone/" + Params[1] + "/1/1");
            return 0;
        }
        /// <summary>
        /// The conditions are cleared together with the values, so each new insert or update starts
        /// from nothing.
        /// </summary>
        private int ClearInsertDocument(MasterLink sender, MLCommandArgs Params)
        {
            DocumentDict.Clear();
            UpdateConditions.ClearConditions();
            return 0;
        }

        /// <summary>
        /// The data type is lower-cased and used only when a third parameter is present, otherwise
        /// an empty type is passed; the operator is always EQ, so every update condition is an
        /// equality test.
        /// </summary>
        private int AddConditionToInsertDocument(MasterLink sender, MLCommandArgs Params){
            string DataType="";
            if (Params.Count>3){DataType = Slash.QDeSlash(Params[3]).ToLower();}
            UpdateConditions.AddCondition(Slash.QDeSlash(Params[1]), Slash.QDeSlash(Params[2]), "EQ", DataType);
            return 0;
        }

        private int AddInsertDocumentToCollection(MasterLink sender, MLCommandArgs Params){
            return 0;
        }

        /// <summary>
        /// Blocks until the update, and the optional insert, have finished.
        /// </summary>
        private int UpdateInsertDocumentInCollection(MasterLink sender, MLCommandArgs Params)
        {
            UpdateInsertDocumentInCollectionAsync(sender, Params).Wait();
            return 0;
        }

        /// <summary>
        /// The filter is the AND of all UpdateConditions. Each entry of the pending document
        /// becomes its own $set update and the updates are combined, so entries Name and Age set
        /// both fields on every document the filter matches, through UpdateManyAsync.
        /// </summary>
        private async Task<int> UpdateInsertDocumentInCollectionAsync(MasterLink sender, MLCommandArgs Params)
        {
            var MoCollection = MoDB.GetCollection<BsonDocument>(Slash.QDeSlash(Params[1]));
            if (MoCollection == null)
            {return 0;}

            var filter = Builders<BsonDocument>.Filter.And(UpdateConditions.GetConditionList());

            List<UpdateDefinition<BsonDocument>> UpdateDocs = new List<UpdateDefinition<BsonDocument>>();
            foreach (var Document in DocumentDict)
            {
                DocumentValueType dv = Document.Value;
                BsonDocument updating = new BsonDocument();
                Document.Value.DocTypeToBsonDoc(Document.Key, ref updating);
                UpdateDocs.Add(new BsonDocument("$set", updating));
            }
            var update = Builders<BsonDocument>.Update.Combine(UpdateDocs);

            // UpdateDone reports the modified count whenever the server makes it available, even
            // when it is 0; documents that already held the new values match but are not counted
            // as modified.
            var result = await MoCollection.UpdateManyAsync(filter, update);
            if (result.IsModifiedCountAvailable)
            {
                SendEvent(sender, "UpdateDone/" + Params[1] + "/\"" + result.ModifiedCount + " values updated\"");
            }

            // The insert fallback runs only when the write was acknowledged and the filter matched
            // no document at all; the inserted document holds every pending entry, while condition
            // fields are included only if they are also pending entries.
            if (result.IsAcknowledged && result.MatchedCount == 0)
            {
                // add document if not exist and set to TRUE in Parameters
                if (Params[2] != "TRUE")
                { return 0; }
                BsonDocument data = new BsonDocument();
                foreach (var Document in DocumentDict)
                {
                    Document.Value.DocTypeToBsonDoc(Document.Key, ref data);
                }

                // The driver stores the generated _id in data during InsertOneAsync, which is why
                // the second done event can read it back afterwards.
                await MoCollection.InsertOneAsync(data);
                SendEvent(sender, "AddInsertDocumentToCollectionDone/" + Params[1]);
                SendEvent(sender, "AddInsertDocumentToCollectionDone/" + Params[1] + "/" + Slash.QSlash(data.GetElement("_id").Value.ToString()));
            }

            return 0;
        }

        private int RemoveInsertDocumentFromCollection(MasterLink sender, MLCommandArgs Params)
        {
            RemoveInsertDocumentFromCollectionAsync(sender, Params).Wait();
            return 0;
        }

        /// <summary>
        /// Deletes every document matching the AND of UpdateConditions; the pending document values
        /// are not used, and RemovedDocuments reports how many were deleted.
        /// </summary>
        private async Task<int> RemoveInsertDocumentFromCollectionAsync(MasterLink sender, MLCommandArgs Params)
        {
            var MoCollection = MoDB.GetCollection<BsonDocument>(Slash.QDeSlash(Params[1]));
            if (MoCollection == null)
                return 0;

            var filter = Builders<BsonDocument>.Filter.And(UpdateConditions.GetConditionList());

            var result = await MoCollection.DeleteManyAsync(filter);

            SendEvent(sender, "RemovedDocuments/" + result.DeletedCount.ToString());
            return 0;
        }

        private int AddInsertDocumentToCollectionExist(MasterLink sender, MLCommandArgs Params)
        {
            AddInsertDocumentToCollectionExistAsync(sender, Params).Wait();
            return 0;
        }
        /// <summary>
        /// One pass over the pending entries builds two documents: data receives every entry,
        /// BsonFindData only the entry whose key equals the unique field. For entries Name "A" and
        /// Age 3 with unique field Name, the check searches for Name "A".
        /// </summary>
        private async Task<int> AddInsertDocumentToCollectionExistAsync(MasterLink sender, MLCommandArgs Params)
        {
            var MoCollection = MoDB.GetCollection<BsonDocument>(Slash.QDeSlash(Params[1]));
            string UniqField = "";
            if (Params.Count>2)
            {
                UniqField = Slash.QDeSlash(Params[2]);
            }
            
            BsonDocument data = new BsonDocument();
            BsonDocument BsonFindData = new BsonDocument();

            foreach (var Document in DocumentDict)
            {
                if (Document.Key == UniqField)
                {
                    Document.Value.DocTypeToBsonDoc(Document.Key, ref BsonFindData);
                }
                Document.Value.DocTypeToBsonDoc(Document.Key, ref data);
            }

            // With a unique field given, a count above zero sends DocumentExists with the search
            // document and skips the insert. If the pending document lacks that field,
            // BsonFindData stays empty and matches every document, so any non-empty collection
            // then reports DocumentExists.
            if (Params.Count > 2)
            {
                long lCount = await MoCollection.Find(BsonFindData).CountDocumentsAsync();

                if (lCount > 0)
                {
                    SendEvent(sender, "DocumentExists/" + Params[1] + "/" + Slash.QSlash(BsonFindData.ToString()));
                    return 0;
                }
            }

            await MoCollection.InsertOneAsync(data);
              SendEvent(sender, "AddInsertDocumentToCollectionDone/" + Params[1]);
              SendEvent(sender, "AddInsertDocumentToCollectionDone/" + Params[1] + "/" + Slash.QSlash(data.GetElement("_id").Value.ToString()));
            return 0;
        }

        /// <summary>
        /// Drops the collection by its unescaped name; no reply event is sent.
        /// </summary>
        private int DeleteCollection(MasterLink sender, MLCommandArgs Params) {
            MoDB.DropCollectionAsync(Slash.QDeSlash(Params[1]));
            return 0;
        }

        private int FindDocumentInCollection(MasterLink sender, MLCommandArgs Params)
        {
            FindDocumentInCollectionAsync(sender, Params).Wait();
            return 0;
        }

        /// <summary>
        /// The _id field gets its own path because ids are stored as ObjectId: the value must parse
        /// as one, otherwise a four-value Nack is sent. Every other field is compared with the
        /// value as a string, so a field stored as the integer 3 does not match the text 3. All
        /// matches are sent as documents, followed by FindDocumentDone with their count.
        /// </summary>
        private async Task<int> FindDocumentInCollectionAsync(MasterLink sender, MLCommandArgs Params)
        {
            var t = MoDB.GetCollection<BsonDocument>(Slash.QDeSlash(Params[2]));
            var field = Slash.QDeSlash(Params[3]);
            string strValue = Slash.QDeSlash(Params[4]);
            FilterDefinition<BsonDocument> builder;
            if (field == "_id")
            {
                ObjectId id;
                try
                {
                    id = new ObjectId(Slash.QDeSlash(Params[4]));
                }
                catch (Exception)
                {
                    SendEvent(sender,"Nack/\"Invalid _id\"/\"FindDocument\"/"+Params[1]+"/"+Params[4]);
                    return 0;
                }
                builder = Builders<BsonDocument>.Filter.Eq(field, id);
            }
            else
            {
                builder = Builders<BsonDocument>.Filter.Eq(field, strValue);
            }

            // ToListAsync loads every match into memory before the first event is sent, which is
            // what lets FindDocumentDone carry the total.
            List<BsonDocument> filters = await t.Find(builder).ToListAsync();
            SendDocumentEvents(sender, Params[1], filters);

            SendEvent(sender, "FindDocumentDone/" + Params[1] + "/" + filters.Count());
            
            return 0;
        }

        private int CopyFromToCollection(MasterLink sender, MLCommandArgs Params)
        {
            return 0;
        }
        
        /// <summary>
        /// Blocks until the copy has been written and CopyCollectionDone sent.
        /// </summary>
        private int CopyCollection(MasterLink sender, MLCommandArgs Params)
        {
            CopyCollectionAsync(sender, Params).Wait();
            return 0;
        }
        
        /// <summary>
        /// The destination is dropped first because the copied documents keep their _id values,
        /// which could collide with documents already there; afterwards the destination holds the
        /// source documents. InsertManyAsync reads the whole source through AsQueryable.
        /// </summary>
        private async Task<int> CopyCollectionAsync(MasterLink sender, MLCommandArgs Params)
        {
            string colSrc = Slash.QDeSlash(Params[2]);
            string colDst = Slash.QDeSlash(Params[3]);
            IMongoCollection<BsonDocument> srcCollection = MoDB.GetCollection<BsonDocument>(colSrc);
            IMongoCollection<BsonDocument> dstCollection = MoDB.GetCollection<BsonDocument>(colDst);
            
            // Drops Collection if it exists
            await MoDB.DropCollectionAsync(colDst);
            
            await dstCollection.InsertManyAsync(srcCollection.AsQueryable<BsonDocument>());
            SendEvent(sender, "CopyCollectionDone/" + Params[1]);
            
            return 0;
        }

        private int DeleteDocumentInCollection(MasterLink sender, MLCommandArgs Params)
        {  
            DeleteDocumentInCollectionAsync(sender, Params).Wait();
            return 0;
        }

        /// <summary>
        /// Same filter rules as FindDocumentInCollectionAsync, but DeleteManyAsync removes every
        /// match; the reply carries the communication ID, the deleted count and the still-escaped
        /// value. The Nack for a bad _id here also includes Params[0].
        /// </summary>
        private async Task<int> DeleteDocumentInCollectionAsync(MasterLink sender, MLCommandArgs Params)
        {
            var t = MoDB.GetCollection<BsonDocument>(Slash.QDeSlash(Params[2]));
            var field = Slash.QDeSlash(Params[3]);
            string strValue = Slash.QDeSlash(Params[4]);
            FilterDefinition<BsonDocument> builder; 
            if (field == "_id")
            {
                ObjectId id;
                try
                {
                     id = new ObjectId(Slash.QDeSlash(Params[4]));
                }catch(Exception )
                {
                    SendEvent(sender,"Nack/\"Invalid _id\"/"+Params[0]+"/"+Params[1]+"/"+Params[4]);
                    return 0;
                }
                builder = Builders<BsonDocument>.Filter.Eq(field, id);
            }
            else
            {
                builder = Builders<BsonDocument>.Filter.Eq(field, strValue);
            }
            
            
            var result = await t.DeleteManyAsync(builder);
            
            SendEvent(sender, "DeleteDocumentDone/" + Params[1]+"/"+result.DeletedCount+"/"+Params[4]);
           
            return 0;
        }

        private int GetAllDocuments(MasterLink sender, MLCommandArgs Params)
        {  
            GetAllDocumentsAsync(sender, Params).Wait();
            return 0;
        }

        /// <summary>
        /// Sends every document of the collection; there is no separate end event, so the caller
        /// recognises the last document by a DocumentDone whose current number equals the count.
        /// </summary>
        private async Task<int> GetAllDocumentsAsync(MasterLink sender, MLCommandArgs Params)
        {
            IMongoCollection<BsonDocument> t = MoDB.GetCollection<BsonDocument>(Slash.QDeSlash(Params[2]));

            // The lambda filter matches every document, so no condition is applied.
            List<BsonDocument> result = await t.Find(_ => true).ToListAsync();
            
            SendDocumentEvents(sender, Params[1], result);
                 
            return 0;
        }


        /// <summary>
        /// For each document, one Document event per element and then DocumentDone with the 1-based
        /// position and the total, so three documents end with 1/3, 2/3 and 3/3. Values are
        /// formatted by BSON type: date-times in local time, timestamps as hh:mm:ss, Int32 values
        /// bare, everything else through Slash.QSlash.
        /// </summary>
        private void SendDocumentEvents( MasterLink sender, string ComID, List<BsonDocument> result)
        {
            int i = 0;
            foreach (var document in result)
            {
                foreach (var element in document.Elements)
                {
                    string sVal = "";
                    if(element.Value.IsBsonDateTime)
                    {   DateTime dt = (DateTime)element.Value;
                        sVal = Slash.QSlash(dt.ToLocalTime().ToString());
                    }
                    else if(element.Value.IsBsonTimestamp)
                    {
                        // The timestamp's 64-bit value is read as TimeSpan ticks, the same
                        // encoding FindNextDateTimeInOnOffCollectionAsync uses for On and Off; hh
                        // shows the hour within a day, so whole days in the span are not shown.
                        TimeSpan ts = new TimeSpan(element.Value.AsBsonTimestamp.Value);
                        sVal = Slash.QSlash(ts.ToString(@"hh\:mm\:ss"));
                    }
                    else if(element.Value.IsInt32)
                    {
                        sVal = element.Value.ToString();
                    }
                    else
                    {
                        sVal = Slash.QSlash(element.Value.ToString());
                    }
                        SendEvent(sender, "Document/" + ComID + "/" + Slash.QSlash(element.Name) + "/" + sVal);                            
                }
                SendEvent(sender, "DocumentDone/" + ComID + "/" + (++i) + "/" + result.Count());
            }
        }

        private int QueryExecute(MasterLink sender, MLCommandArgs Params)
        {
            QueryExecuteAsync(sender, Params).Wait();
            return 0;
        }

        /// <summary>
        /// Runs a query configured earlier by name; an unknown name sends a Nack and nothing else.
        /// The find applies, in this order, the AND of the query's conditions, its projection,
        /// sort, skip and limit.
        /// </summary>
        private async Task<int> QueryExecuteAsync(MasterLink sender, MLCommandArgs Params)
        {
            QueryClass iSquery = QueryList.FirstOrDefault(name => name.Name == Slash.QDeSlash(Params[1]));

            if (iSquery == null)
            {
                SendEvent(sender, "Nack/\"QueryExecute\"/" + Slash.QSlash("Query not valid"));
                return 0;
            }
            var MoCollection = MoDB.GetCollection<BsonDocument>(Slash.QDeSlash(Params[2]));
            if (MoCollection == null)
            { return 0; }

            var filter = Builders<BsonDocument>.Filter.And(iSquery.GetConditionList());
            var Sortdef = iSquery.GetSortDefinition();

            // The nullable limit and skip from the query are passed straight to the fluent find.
            int? pageSize = iSquery.GetLimit();
            int? pageNumber = iSquery.GetSkip();

            var col = await MoCollection.Find(filter).Project(iSquery.GetProjection()).Sort(Sortdef).Skip(pageNumber).Limit(pageSize).ToListAsync();

            // The count is taken from the documents actually returned, so it already reflects skip
            // and limit.
            SendEvent(sender, "QueryStarted/"+Slash.QSlash(iSquery.Name)+"/"+col.Count().ToString());
            
            // Params[1], the query name, serves as the communication ID in the Document and
            // DocumentDone events.
            SendDocumentEvents(sender,Params[1],col);

            SendEvent(sender, "QueryDone/" + Params[1] + "/" + Params[2]);

            return 0;
        }

        /// <summary>
        /// Both flags compare against the exact text TRUE; per the help text, the first switches
        /// sorting on and the second chooses ascending order.
        /// </summary>
        private int QuerySort(MasterLink sender, MLCommandArgs Params)
        {
            QueryClass iSquery = QueryList.FirstOrDefault(name => name.Name == Slash.QDeSlash(Params[1]));
            if (iSquery == null)
            {
                 iSquery = new QueryClass(Slash.QDeSlash(Params[1]));
                QueryList.Add(iSquery);
            }
            iSquery.SortColumn = Slash.QDeSlash(Params[2]);
            if (Params[3] == "TRUE")
            {
                iSquery.Sort = true;
            }
            else {
                iSquery.Sort = false;   
            }
            if (Params[4] == "TRUE")
            {
                iSquery.SortDirection = true;
            }
            else
            {
                iSquery.SortDirection = false;
            }

            return 0;
        }
        /// <summary>
        /// A field name is added only once, so repeating the command for the same field leaves one
        /// entry.
        /// </summary>
        private int QueryFieldsAdd(MasterLink sender, MLCommandArgs Params)
        {
            QueryClass iSquery = QueryList.FirstOrDefault(name => name.Name == Slash.QDeSlash(Params[1]));
            if (iSquery == null)
            {
                iSquery = new QueryClass(Slash.QDeSlash(Params[1]));
                QueryList.Add(iSquery);
            }
            if (!iSquery.Fields.Contains(Slash.QDeSlash(Params[2])))
            { iSquery.Fields.Add(Slash.QDeSlash(Params[2])); }
            return 0;
        }
        /// <summary>
        /// Empties the field list of the query; per the help text, no listed fields means all
        /// fields are returned.
        /// </summary>
        private int QueryFieldsAll(MasterLink sender, MLCommandArgs Params)
        {
            QueryClass iSquery = QueryList.FirstOrDefault(name => name.Name == Slash.QDeSlash(Params[1]));
            if (iSquery == null)
            {
                iSquery = new QueryClass(Slash.QDeSlash(Params[1]));
                QueryList.Add(iSquery);
            }
            iSquery.Fields.Clear();
            return 0;
        }
        private int QueryFieldsSkipLimit(MasterLink sender, MLCommandArgs Params)
        {
            QueryClass iSquery = QueryList.FirstOrDefault(name => name.Name == Slash.QDeSlash(Params[1]));
            if (iSquery == null)
            {
                iSquery = new QueryClass(Slash.QDeSlash(Params[1]));
                QueryList.Add(iSquery);
            }
            // int.TryParse always assigns its out argument, so text that is not a number sets skip
            // or limit to 0.
            int.TryParse(Params[2], out iSquery.iSkip);
            int.TryParse(Params[3], out iSquery.iLimit);
            return 0;
        }
        private int QueryFieldsPaging(MasterLink sender, MLCommandArgs Params)
        {
            QueryClass iSquery = QueryList.FirstOrDefault(name => name.Name == Slash.QDeSlash(Params[1]));
            if (iSquery == null)
            {
                iSquery = new QueryClass(Slash.QDeSlash(Params[1]));
                QueryList.Add(iSquery);
            }
            // Only stores the unescaped paging keyword on the query object; QueryExecuteAsync
            // reads skip and limit through the query's getters.
            iSquery.sPaging = Slash.QDeSlash(Params[2]);
            return 0;
        }

        private int QueryAddCondition(MasterLink sender, MLCommandArgs Params)
        {
            QueryClass iSquery = QueryList.FirstOrDefault(name => name.Name == Slash.QDeSlash(Params[1]));
            if (iSquery == null)
            {
                iSquery = new QueryClass(Slash.QDeSlash(Params[1]));
                QueryList.Add(iSquery);
            }
            
            // AddCondition returns text to send as an event, or null when there is nothing to
            // report; the plain form passes an empty data type.
            string s = iSquery.AddCondition(Slash.QDeSlash(Params[2]), Slash.QDeSlash(Params[3]), Slash.QDeSlash(Params[4]), "");
            if (s!= null)
            { SendEvent(sender, s); }
            
            return 0;
        }
        
        private int QueryAddConditionInteger(MasterLink sender, MLCommandArgs Params)
        {
            QueryClass iSquery = QueryList.FirstOrDefault(name => name.Name == Slash.QDeSlash(Params[1]));
            if (iSquery == null)
            {
                iSquery = new QueryClass(Slash.QDeSlash(Params[1]));
                QueryList.Add(iSquery);
            }
            string s = iSquery.AddCondition(Slash.QDeSlash(Params[2]), Slash.QDeSlash(Params[3]), Slash.QDeSlash(Params[4]),Slash.QDeSlash(Params[5]).ToLower());
            if (s != null)
            { SendEvent(sender, s); }
            return 0;
        }

        /// <summary>
        /// Unlike the other Query* commands, an unknown name is ignored here instead of creating a
        /// query.
        /// </summary>
        private int QueryClearConditions(MasterLink sender, MLCommandArgs Params)
        {
            QueryClass iSquery = QueryList.FirstOrDefault(name => name.Name == Slash.QDeSlash(Params[1]));
            if (iSquery == null)
            { return 0; }
            iSquery.ClearConditions();
            return 0;
        }


        /// <summary>
        /// Nothing is sent when the directory does not exist. Otherwise GetFileInfoStart carries
        /// the file count, then five FileInfo events per file: name, extension, directory,
        /// formatted size and creation time, so two files produce eleven events. Only the exact
        /// text TRUE searches subdirectories.
        /// </summary>
        private int GetFiles(MasterLink sender, MLCommandArgs Params)
        {
            string filter = Slash.QDeSlash(Params[3]);
            SearchOption SO = System.IO.SearchOption.TopDirectoryOnly;

            if (Params[4] == "TRUE")
                SO = System.IO.SearchOption.AllDirectories;

            if (filter == "")
                filter = "*.*";

            if (Directory.Exists(Slash.QDeSlash(Params[2])))
            {
                DirectoryInfo TempDir = new DirectoryInfo(Slash.QDeSlash(Params[2]));
                // The complete file list is collected before any event, so the count in
                // GetFileInfoStart matches the file events that follow.
                FileInfo[] sFiles = TempDir.GetFiles(filter, SO);
                SendEvent(sender, "GetFileInfoStart/" + Params[1]+"/"+sFiles.Count());
                foreach (FileInfo file in sFiles)
                {
                    SendEvent(sender, "FileInfo/" + Params[1] + "/\"FileName\"/" + Slash.QSlash(file.Name));
                    SendEvent(sender, "FileInfo/" + Params[1] + "/\"Extention\"/" + Slash.QSlash(file.Extension));
                    SendEvent(sender, "FileInfo/" + Params[1] + "/\"Path\"/" + Slash.QSlash(file.DirectoryName));    
                    SendEvent(sender, "FileInfo/" + Params[1] + "/\"FileSize\"/" + Slash.QSlash(ExtentionClass.ToFileSize(file.Length)));
                    SendEvent(sender, "FileInfo/" + Params[1] + "/\"CreationDate\"/" + Slash.QSlash(file.CreationTime.ToLocalTime().ToString()));
                }
            }
         return 0;
        }

        /// <summary>
        /// Only ready drives are reported, since a drive that is not ready throws on DriveFormat
        /// and the size properties. Each ready drive sends five DriveInfo events, with no start or
        /// end event around them.
        /// </summary>
        private int GetDrives(MasterLink sender, MLCommandArgs Params)
        {
            DriveInfo[] allDrives = DriveInfo.GetDrives();

            foreach (DriveInfo d in allDrives)
            {
                if (d.IsReady == true)
                {
                    SendEvent(sender, "DriveInfo/" + Params[1] + "/\"DriveName\"/" + Slash.QSlash(d.Name));
                    SendEvent(sender, "DriveInfo/" + Params[1] + "/\"DriveType\"/" + Slash.QSlash(d.DriveType.ToString()));
                    SendEvent(sender, "DriveInfo/" + Params[1] + "/\"DriveFormat\"/" + Slash.QSlash(d.DriveFormat));
                    SendEvent(sender, "DriveInfo/" + Params[1] + "/\"DriveTotalSize\"/" + Slash.QSlash(ExtentionClass.ToFileSize(d.TotalSize)));
                    SendEvent(sender, "DriveInfo/" + Params[1] + "/\"DriveTotalFreeSpace\"/" + Slash.QSlash(ExtentionClass.ToFileSize(d.TotalFreeSpace)));
                }
            }
         return 0;
        }

        /// <summary>
        /// Writes one document per file, and optionally per directory, into the named collection;
        /// no reply event is sent. When FileFilterDict has entries it acts both as a whitelist and
        /// as a type map: with ".mp3" mapped to audio, Song.MP3 is stored with Type audio and
        /// notes.txt is skipped. With an empty map every file is stored without a Type field.
        /// </summary>
        private int FileInfoToCollection(MasterLink sender, MLCommandArgs Params){
            IMongoCollection<BsonDocument> col = MoDB.GetCollection<BsonDocument>(Slash.QDeSlash(Params[5]));
            string filter = Slash.QDeSlash(Params[2]);
            SearchOption SO = System.IO.SearchOption.TopDirectoryOnly;

            if (Params[3] == "TRUE")
                SO = System.IO.SearchOption.AllDirectories;

            if (filter == "")
                filter = "*.*";

            if (Directory.Exists(Slash.QDeSlash(Params[1])))
            {
                DirectoryInfo TempDir = new DirectoryInfo(Slash.QDeSlash(Params[1]));
                FileInfo[] sFiles = TempDir.GetFiles(filter, SO);
                
                if (Params[4] == "TRUE")
                { // list directories
                    // Directories are found with pattern * and the same search option; they bypass
                    // the type map and always carry Type directory and no Size.
                    var di = TempDir.GetDirectories("*", SO);
                    foreach (DirectoryInfo SubDir in di)
                    {
                        BsonDocument bsdoc = new BsonDocument();
                        bsdoc.Add("Name", SubDir.Name);
                        bsdoc.Add("Extention", SubDir.Extension);
                        bsdoc.Add("Path", SubDir.FullName);
                        bsdoc.Add("CreationDate", SubDir.CreationTime.ToLocalTime().ToString());
                        bsdoc.Add("Type","directory");
                        col.InsertOneAsync(bsdoc);
                    }
                }

                foreach (FileInfo file in sFiles)
                {
                    BsonDocument bsdoc = new BsonDocument();
                    bsdoc.Add("Name", file.Name);
                    bsdoc.Add("Extention", file.Extension);
                    bsdoc.Add("Path", file.DirectoryName);
                    bsdoc.Add("Size", ExtentionClass.ToFileSize(file.Length));
                    bsdoc.Add("CreationDate", file.CreationTime.ToLocalTime().ToString());
                    
                    // The extension is lower-cased for the lookup, so letter case in file names
                    // does not matter.
                    if (FileFilterDict.Count > 0)
                    {
                        if (!FileFilterDict.ContainsKey(file.Extension.ToLower()))
                        {
                            continue;
                        }
                        else
                        {
                            bsdoc.Add("Type", FileFilterDict[file.Extension.ToLower()]);
                        }               
                    }

                    col.InsertOneAsync(bsdoc);
                }
            }

            return 0;
        }

        /// <summary>
        /// Adds an entry to FileFilterDict, the map FileInfoToCollection uses. The extension is
        /// lower-cased before unescaping so lookups by lower-cased FileInfo.Extension match;
        /// Dictionary.Add throws when the extension is already mapped, so changing a mapping needs
        /// FileInfoCollectionClearTypeFilter first.
        /// </summary>
        private int FileInfoCollectionAddTypeFilter(MasterLink sender, MLCommandArgs Params){
            FileFilterDict.Add(Slash.QDeSlash(Params[1].ToLower()), Slash.QDeSlash(Params[2]));
            return 0;
        }
        private int FileInfoCollectionClearTypeFilter(MasterLink sender, MLCommandArgs Params)
        {
            FileFilterDict.Clear();
            return 0;
        }

        /// <summary>
        /// DirectoryInfo does not check that the path exists, so the parent is derived from the
        /// text alone: C:\iSData\Music gives C:\iSData. A root such as C:\ has no parent and gets a
        /// Nack.
        /// </summary>
        private int GetParentDirectory(MasterLink sender, MLCommandArgs Params)
        {
            DirectoryInfo dirInfo = new DirectoryInfo(Slash.QDeSlash(Params[2]));
            if (dirInfo == null || dirInfo.Parent == null)
                {   SendEvent(sender, "Nack/\"Path not exist\"/"+Params[2]);
                    return 0;
                }

            SendEvent(sender, "DirectoryPath/" + Params[1] + "/"+ Slash.QSlash(dirInfo.Parent.FullName));
                   
            return 0;
        }

        /// <summary>
        /// Week numbers use the FirstFourDayWeek rule with Monday as first day. Five events are
        /// sent: the full date-time in the two-value shape, then Time, Date, DayOfWeek and
        /// CalendarWeek in the tagged shape.
        /// </summary>
        private int GetCurrentDateTime(MasterLink sender, MLCommandArgs Params)
        {
            DateTime RealDate = DateTime.Now;

            System.Globalization.Calendar cal = System.Globalization.CultureInfo.CurrentCulture.Calendar;

            // get the current calendar week
            int weekNumNow = cal.GetWeekOfYear(RealDate, System.Globalization.CalendarWeekRule.FirstFourDayWeek, DayOfWeek.Monday);
                
            SendEvent(sender, "DateTime/" + Params[1] + "/" + Slash.QSlash(DateTime.Now.ToString()));
            SendEvent(sender, "DateTime/" + Params[1] + "/\"Time\"/" + Slash.QSlash(DateTime.Now.ToLongTimeString()));
            SendEvent(sender, "DateTime/" + Params[1] + "/\"Date\"/" + Slash.QSlash(DateTime.Now.ToShortDateString()));
            SendEvent(sender, "DateTime/" + Params[1] + "/\"DayOfWeek\"/" + Slash.QSlash(DateTime.Now.DayOfWeek.ToString()));
            
            // In January a week number above 50 still belongs to the previous year - report week 1
                 if((DateTime.Now.Month == 1)&&(weekNumNow >50))
                { weekNumNow = 1; }
                
            SendEvent(sender, "DateTime/" + Params[1] + "/\"CalendarWeek\"/" + weekNumNow);
            
            return 0;
        }
        
        /// <summary>
        /// The amount is parsed as a double but only Days uses fractions; the other units cast it
        /// to int, so 1.5 Hours adds one hour. An unparseable amount becomes 0 and an unknown unit
        /// name leaves the date unchanged, yet the result is still sent.
        /// </summary>
        private int AddDateTime(MasterLink sender, MLCommandArgs Params)
        {
            DateTime dt;
            Double i = 0;
            Double.TryParse(Params[4],out i);
            if (!DateTime.TryParse(Slash.QDeSlash(Params[2]), out dt))
            {
                SendEvent(sender, "Nack/\"Date Time Format not supported\"/" + Params[2]);
                return 0;
            }
            switch (Slash.QDeSlash(Params[3]))
            {
                case "Days":
                    dt = dt.AddDays(i);
                    break;
                case "Months":
                    dt = dt.AddMonths((int)i);
                    break;
                case "Years":
                    dt = dt.AddYears((int)i);
                    break;
                case "Hours":
                    dt = dt.AddHours((int)i);
                    break;
                case "Minutes":
                    dt = dt.AddMinutes((int)i);
                    break;
                case "Seconds":
                    dt = dt.AddSeconds((int)i);
                    break;
            }
            SendEvent(sender, "DateTime/" + Params[1] + "/" + Slash.QSlash(dt.ToString()));
            return 0;
        }

        /// <summary>
        /// Rebuilds the date-time with one component replaced, which also drops any milliseconds.
        /// For a value at 10:20:30, Hours with 7 gives 07:20:30 on the same day. A combination with
        /// no valid date, such as day 31 in a 30-day month, makes the DateTime constructor throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        private int SetDateTime(MasterLink sender, MLCommandArgs Params)
        {
            DateTime dt;
            int i = 0;
            int.TryParse(Params[4], out i);
            if (!DateTime.TryParse(Slash.QDeSlash(Params[2]), out dt))
            {
                SendEvent(sender, "Nack/\"Date Time Format not supported\"/" + Params[2]);
                return 0;
            }
            switch (Slash.QDeSlash(Params[3]))
            {
                case "Days":            
                    dt = new DateTime(dt.Year,dt.Month, i, dt.Hour, dt.Minute, dt.Second);
                    break;
                case "Months":
                    dt = new DateTime(dt.Year, i, dt.Day, dt.Hour, dt.Minute, dt.Second);
                    break;
                case "Years":
                    dt = new DateTime(i, dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second);
                    break;
                case "Hours":
                    dt = new DateTime(dt.Year, dt.Month, dt.Day, i, dt.Minute, dt.Second);
                    break;
                case "Minutes":
                    dt = new DateTime(dt.Year, dt.Month, dt.Day, dt.Hour, i, dt.Second);
                    break;
                case "Seconds":
                    dt = new DateTime(dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, i);
                    break;
            }
            SendEvent(sender, "DateTime/" + Params[1] + "/" + Slash.QSlash(dt.ToString()));
            return 0;
        }

        /// <summary>
        /// NextDateTime is reset before the start value is parsed, so even a rejected start clears
        /// the previous best while keeping the old NextDateTimeInit. The text now takes the current
        /// time; the accepted start is echoed in InitNextDateTime.
        /// </summary>
        private int FindNextDateTimeInit(MasterLink sender, MLCommandArgs Params){
            NextDateTime = new DateTime(9999,1,1);
            if (Slash.QDeSlash(Params[1].ToLower()) == "now")
            { NextDateTimeInit = DateTime.Now; }
            else
            {
                DateTime StartTime;
                if (!DateTime.TryParse(Slash.QDeSlash(Params[1]), out StartTime))
                {
                    SendEvent(sender, "Nack/\"Date Time Format not supported\"/" + Params[1]);
                    return 0;
                }
                NextDateTimeInit = StartTime;
            }
            SendEvent(sender, "InitNextDateTime/" + Slash.QSlash(NextDateTimeInit.ToString()));

            return 0;
        }

        /// <summary>
        /// Keeps the earliest candidate that lies strictly after NextDateTimeInit. The reported
        /// number comes from the last comparison made: best against candidate when the candidate is
        /// not earlier than the best, otherwise start against candidate. With start 10:00, 12:00
        /// reports -1 and becomes best, 11:00 reports -1 and replaces it, 09:00 reports 1 and is
        /// rejected, and 13:00 reports -1 but 11:00 stays best.
        /// </summary>
        private int FindNextDateTime(MasterLink sender, MLCommandArgs Params)
        {
            DateTime NewTime;
            if (!DateTime.TryParse(Slash.QDeSlash(Params[1]), out NewTime))
            {
                SendEvent(sender, "Nack/\"Date Time Format not supported\"/" + Params[1]);
                return 0;
            }
            
            int CompareTimes = DateTime.Compare(NextDateTime, NewTime);
            
            if (CompareTimes == 1)
            {
                CompareTimes = DateTime.Compare(NextDateTimeInit, NewTime);
                if (CompareTimes == -1)
                {
                    NextDateTime = NewTime;
                }
            }
            
            SendEvent(sender, "NextDateTime/"+CompareTimes+"/"+ Slash.QSlash(NextDateTime.ToString()));
            return 0;
        }

        /// <summary>
        /// Turns a weekday number (Monday 1) and a time into the next such moment from the session
        /// start, then applies the same acceptance rule as FindNextDateTime.
        /// </summary>
        private int FindNextDateTimeWeekday(MasterLink sender, MLCommandArgs Params)
        {
            DateTime NewTime;
            if (!DateTime.TryParse(Slash.QDeSlash(Params[2]), out NewTime))
            {
                SendEvent(sender, "Nack/\"Time Format not supported\"/" + Params[2]);
                return 0;
            }
            int iWeekday = -1;
            int.TryParse(Params[1], out iWeekday);
            if (iWeekday < 1 || iWeekday > 7)
            {
                SendEvent(sender, "Nack/\"Weekday can be from 1 to 7\"/" + Params[1]);
                return 0;
            }
            
            // The candidate starts on the session start day with the requested time of day.
            DateTime dtCurrentStartTime = new DateTime(
                NextDateTimeInit.Year,
                NextDateTimeInit.Month,
                NextDateTimeInit.Day,
                NewTime.Hour,
                NewTime.Minute,
                NewTime.Second);
            // DayOfWeek counts Sunday as 0. A later weekday moves forward by the difference, an
            // earlier one wraps into the next week: from a Wednesday (3), Friday (5) adds 2 days
            // and Monday (1) adds 7 - 3 + 1 = 5 days. The same weekday keeps the start day and is
            // accepted only if its time lies after the start.
            int iCurrentWeekDay = (int)dtCurrentStartTime.DayOfWeek;
            
            // NewTime is in the future
            if (iWeekday>iCurrentWeekDay)
            {
                dtCurrentStartTime = dtCurrentStartTime.AddDays(iWeekday - iCurrentWeekDay);
            }
            
            // NewTime is in the past of that week
            if (iWeekday < iCurrentWeekDay)
            {
                dtCurrentStartTime = dtCurrentStartTime.AddDays( 7 - iCurrentWeekDay + iWeekday);
            }
            
            int CompareTimes = DateTime.Compare(NextDateTime, dtCurrentStartTime);

            if (CompareTimes == 1)
            {
                CompareTimes = DateTime.Compare(NextDateTimeInit, dtCurrentStartTime);
                if (CompareTimes == -1)
                {
                    NextDateTime = dtCurrentStartTime;
                }
            }

            SendEvent(sender, "NextDateTime/" + CompareTimes + "/" + Slash.QSlash(NextDateTime.ToString()));
            return 0;
        }

        /// <summary>
        /// Sends the seven days of a calendar week from Monday to Sunday. A week number below 1,
        /// including text that does not parse and so becomes 0, means the current week. Numbers
        /// above the current year's week count roll into next year: with 52 weeks, 54 becomes week
        /// 2 of next year.
        /// </summary>
        private int GetDatesOfCalenderWeek(MasterLink sender, MLCommandArgs Params)
        {
            DateTime RealDate;
            System.Globalization.Calendar cal = System.Globalization.CultureInfo.CurrentCulture.Calendar;

            int iCurrentWeek = -1;

            int.TryParse(Params[1], out iCurrentWeek);
            int addYear = 0;

            DayOfWeek fdowMoFirst = DayOfWeek.Monday;
            
            int maxWeeks = 52;

            if (iCurrentWeek < 1)
            {  
                RealDate = DateTime.Now;
                // The current week gets the same January correction as in GetCurrentDateTime,
                // mapping numbers above 50 to 1.
                iCurrentWeek = cal.GetWeekOfYear(RealDate, System.Globalization.CalendarWeekRule.FirstFourDayWeek, DayOfWeek.Monday);
                if ((RealDate.Month == 1)&&(iCurrentWeek >50))
                { iCurrentWeek = 1; }
            }
            // The year has 53 weeks when its last day falls in week 53 under the FirstFourDayWeek
            // rule.
            RealDate = new DateTime(DateTime.Now.Year, 12, 31);
            // sometimes -> 53
            if (cal.GetWeekOfYear(RealDate, System.Globalization.CalendarWeekRule.FirstFourDayWeek, fdowMoFirst) == 53)
            {
                maxWeeks = 53;
            }
            {
                if (iCurrentWeek > maxWeeks)
                {
                    addYear = 1;
                    iCurrentWeek = iCurrentWeek - maxWeeks;
                }

                // The search starts at the first day of the target year and steps seven days at a
                // time, at most 54 times, until the week number matches.
                RealDate = new DateTime(DateTime.Now.Year + addYear, 1, 1);
                
                // For week 1 the first day of the week is set to the weekday of the first day of
                // the year, so that day itself lies in week 1 and the search then walks forward to
                // the first Monday; for other weeks it walks back to that week's Monday.
                if (iCurrentWeek == 1)
                {
                    fdowMoFirst = RealDate.DayOfWeek;
                }

                for (int iCWD = 1; iCWD < 55; iCWD++)
                {
                    if (cal.GetWeekOfYear(RealDate, System.Globalization.CalendarWeekRule.FirstFourDayWeek, fdowMoFirst) == iCurrentWeek)
                    {
                        if (iCurrentWeek == 1)
                        {
                            while (RealDate.DayOfWeek != DayOfWeek.Monday)
                            { RealDate = RealDate.Add(new TimeSpan(1, 0, 0, 0)); }
                        }
                        else
                        {
                            while (RealDate.DayOfWeek != DayOfWeek.Monday)
                            { RealDate = RealDate.Subtract(new TimeSpan(1, 0, 0, 0)); }
                        }
                        for (int i = 0; i < 7; i++)
                        {
                            // Each DateOfCalenderWeek event carries the English DayOfWeek name,
                            // the short day name in the UI culture, dd.MM and the two-digit year;
                            // reaching Sunday ends the command.
                            string shortDate = RealDate.ToString("dd.MM", System.Globalization.CultureInfo.InvariantCulture);
                            string sYear = RealDate.ToString("yy", System.Globalization.CultureInfo.InvariantCulture);
                            string longDate = RealDate.ToString("ddd", System.Globalization.CultureInfo.CurrentUICulture);

                            SendEvent(sender, "DateOfCalenderWeek/" + Slash.QSlash(RealDate.DayOfWeek.ToString()) + "/"+Slash.QSlash(longDate)+"/"+Slash.QSlash(shortDate)+"/"+Slash.QSlash(sYear)+"/"+iCurrentWeek.ToString());

                            if (RealDate.DayOfWeek == DayOfWeek.Sunday)
                            { return 0; }
                            RealDate = RealDate.AddDays(1);
                        }
                        break;
                    }
                    RealDate = RealDate.AddDays(7);
                }
            }
            return 0;
        }
       
        /// <summary>
        /// Returns the start of the week containing source, using the current culture's first day
        /// of week. With Monday first, a Wednesday gives the Monday two days earlier at midnight,
        /// and a Sunday goes back 7 + (0 - 1) = 6 days.
        /// </summary>
        public DateTime get_FirstDayOfWeek(DateTime source)
            {
                System.DayOfWeek cal = source.DayOfWeek;
                System.DayOfWeek dowFirstDayOfTheWeek
                             = System.Globalization.DateTimeFormatInfo.CurrentInfo.FirstDayOfWeek;
                DateTime dtRetVal;
                int iDayDifference = ((int)cal - (int)dowFirstDayOfTheWeek);

                if ((int)cal >= (int)dowFirstDayOfTheWeek)
                {
                    dtRetVal = source.AddDays(-iDayDifference).Date;
                }
                else
                {
                    dtRetVal = source.AddDays(-(7 + iDayDifference));
                }

                return dtRetVal;
            }
        
        private int FindNextDateTimeInOnOffCollection(MasterLink sender, MLCommandArgs Params)
        {
            FindNextDateTimeInOnOffCollectionAsync(sender, Params).Wait();
            return 0;
        }
        
        /// <summary>
        /// Finds which On or Off switching moment in a schedule collection comes next after a start
        /// time. Documents carry either Day (weekday, Monday 1 to Sunday 7) or Date, plus On and
        /// Off times stored as timestamps holding TimeSpan ticks, and optionally DayOff. The method
        /// writes helper fields TempOn, TempOff and TempType into the collection, queries the
        /// documents with a moment after the start, picks one by the Day and Date rules below, and
        /// reports it.
        /// </summary>
        private async Task<int> FindNextDateTimeInOnOffCollectionAsync(MasterLink sender, MLCommandArgs Params)
        {
            DateTime dtStart;
            // The text now takes the current time; any other text must parse in the current
            // culture, or a Nack ends the command.
            if (Slash.QDeSlash(Params[2].ToLower()) == "now")
            { dtStart = DateTime.Now; }
            else  if (!DateTime.TryParse(Slash.QDeSlash(Params[2]), out dtStart))
            {
                SendEvent(sender, "Nack/\"Date Time Format not supported\"/" + Params[2]);
                return 0;
            }

            var MoCollection = MoDB.GetCollection<BsonDocument>(Slash.QDeSlash(Params[1]));
            List<UpdateDefinition<BsonDocument>> UpdateDocs = new List<UpdateDefinition<BsonDocument>>();

            // The three $unset updates are combined so that one UpdateManyAsync with an empty
            // filter strips the helper fields from every document before they are recomputed.
            UpdateDocs.Add(new BsonDocument("$unset", new BsonDocument("TempOn", "")));
            UpdateDocs.Add(new BsonDocument("$unset", new BsonDocument("TempOff", "")));
            UpdateDocs.Add(new BsonDocument("$unset", new BsonDocument("TempType", "")));
            var updates = Builders<BsonDocument>.Update.Combine(UpdateDocs);
            // Clear previous temp values
            await MoCollection.UpdateManyAsync(new BsonDocument(), updates);

            // Filter Day values - weekdays
            var dayBuilder = Builders<BsonDocument>.Filter.Exists("Day",true);
            
            // All documents with a Day field are loaded first and then updated one at a time.
            List<BsonDocument> filtersDay = await MoCollection.Find(dayBuilder).ToListAsync();

            // DayOfWeek gives Sunday as 0; it becomes 7 here so the start weekday uses the same 1
            // to 7 numbering as the Day field.
            int iStartDOW = (int)dtStart.DayOfWeek;
            if (iStartDOW == 0)
            { iStartDOW = 7; }


            UpdateDocs = new List<UpdateDefinition<BsonDocument>>();
            
            foreach (var doc in filtersDay)
            {
                // Year 1 stands until the Day element has been read.
                DateTime dtDOW = new DateTime(1,1,1);
                bool bSkipOverwrite = false;
                foreach (var element in doc.Elements)
                {
                    if (element.Name == "Day")
                    {
                        // Days from the start to the stored weekday, wrapped into 0 to 6: a start
                        // on Friday (5) with Day 1 gives -4 + 7 = 3 days, and Day 5 gives 0, the
                        // start day itself.
                        int i = element.Value.ToInt32() - iStartDOW;
                        if (i < 0) { i = 7 + i; }
                        // The date comes from the start moment; On and Off below keep only its
                        // year, month and day. Since they use the date computed here, Day must
                        // come before On and Off in the stored document.
                        dtDOW = new DateTime(dtStart.Ticks);
                        dtDOW = dtDOW.ToUniversalTime();
                        dtDOW = dtDOW.AddDays(i);
                    }
                    else if (element.Name=="_id"){
                        // The document's own _id becomes the filter, so the update below touches
                        // only the document being processed.
                        dayBuilder = Builders<BsonDocument>.Filter.Eq(element.Name, element.Value);
                    }
                    else if (element.Name == "On")
                    {
                        // The timestamp value is read as TimeSpan ticks and its hours, minutes and
                        // seconds are placed on the computed date.
                        TimeSpan ts = new TimeSpan(element.Value.AsBsonTimestamp.Value);
                        DateTime dt = new DateTime(dtDOW.Year, dtDOW.Month, dtDOW.Day, ts.Hours, ts.Minutes, ts.Seconds);
                        BsonValue val = dt;
                        UpdateDocs.Add(new BsonDocument("$set", new BsonDocument("TempOn", val)));
                    }
                    else if (element.Name == "Off")
                    {
                        TimeSpan ts = new TimeSpan(element.Value.AsBsonTimestamp.Value);
                        
                        DateTime dt = new DateTime(dtDOW.Year, dtDOW.Month, dtDOW.Day, ts.Hours, ts.Minutes, ts.Seconds);
                        BsonValue val = dt;
                        UpdateDocs.Add(new BsonDocument("$set", new BsonDocument("TempOff", val)));
                    }
                    else if (element.Name=="DayOff")
                    { 
                        // DayOff true on a Day document means no helper fields are written for it,
                        // so it cannot be picked later.
                        if(element.Value.AsBoolean == true)
                        { bSkipOverwrite = true; }
                    }
                }
                // Otherwise the TempType Day marker is added and the combined updates are applied
                // to the document selected by its _id.
                if (!bSkipOverwrite)
                { 
                    UpdateDocs.Add(new BsonDocument("$set", new BsonDocument("TempType", "Day")));

                    var update = Builders<BsonDocument>.Update.Combine(UpdateDocs);
                    await MoCollection.UpdateManyAsync(dayBuilder, update);
                }
            }

            // Filter Date values - with days
            var DatedateBuilder = Builders<BsonDocument>.Filter.Exists("Date", true);
            
            // Date documents get the same helper fields on their own date; DayOff is not checked
            // here, the selection loop handles it.
            filtersDay = await MoCollection.Find(DatedateBuilder).ToListAsync();

            UpdateDocs = new List<UpdateDefinition<BsonDocument>>();

            foreach (var doc in filtersDay)
            {
                DateTime dt = new DateTime(1, 1, 1);
                foreach (var element in doc.Elements)
                {
                    if (element.Name == "Date")
                    {
                        // The stored date is taken in local time before its year, month and day
                        // are combined with the On and Off times.
                        dt = element.Value.ToLocalTime();
                    }
                    else if (element.Name == "_id")
                    {
                        DatedateBuilder = Builders<BsonDocument>.Filter.Eq(element.Name, element.Value);
                    }
                    else if (element.Name == "On")
                    {
                        TimeSpan ts = new TimeSpan(element.Value.AsBsonTimestamp.Value);
                        DateTime dtDOW = new DateTime(dt.Year, dt.Month, dt.Day, ts.Hours, ts.Minutes, ts.Seconds);

                        BsonValue val = dtDOW;
                        UpdateDocs.Add(new BsonDocument("$set", new BsonDocument("TempOn", val)));
                    }
                    else if (element.Name == "Off")
                    {
                        TimeSpan ts = new TimeSpan(element.Value.AsBsonTimestamp.Value);
                        DateTime dtDOW = new DateTime(dt.Year, dt.Month, dt.Day, ts.Hours, ts.Minutes, ts.Seconds);

                        BsonValue val = dtDOW;
                        UpdateDocs.Add(new BsonDocument("$set", new BsonDocument("TempOff", val)));
                    }
                }
                    // Each Date document is marked with TempType Date, which the selection loop
                    // uses to tell it from a Day document.
                    UpdateDocs.Add(new BsonDocument("$set", new BsonDocument("TempType", "Date")));

                    var update = Builders<BsonDocument>.Update.Combine(UpdateDocs);
                    await MoCollection.UpdateManyAsync(DatedateBuilder, update);
  
            }


            // filter for all (day and dates) where ON or OFF is after the start time

            List<FilterDefinition<BsonDocument>> builders = new List<FilterDefinition<BsonDocument>>();
            // A document qualifies if either its On or its Off moment lies after the start, so a
            // period already switched on but not yet off is still found; results are ordered by
            // TempOn.
            builders.Add(Builders<BsonDocument>.Filter.Gt("TempOn", dtStart));
            builders.Add(Builders<BsonDocument>.Filter.Gt("TempOff", dtStart));
            var filter = Builders<BsonDocument>.Filter.Or(builders);
            var sortDef = Builders<BsonDocument>.Sort.Ascending("TempOn");
            filtersDay = await MoCollection.Find(filter).Sort(sortDef).ToListAsync();
            
            DateTime dtOn = new DateTime();
            DateTime dtOff = new DateTime();
            string doc_id = "";
            
            BsonDocument Curdoc = null;
            BsonDocument Nextdoc  = null;
            // Walks neighbouring pairs in TempOn order and stops on the document to report; if the
            // loop runs out, the last document examined is used. An empty result leaves Curdoc
            // null, and the GetElement call after the loop then throws.
            for (int i = 0; i < filtersDay.Count; i++)
            { 
                Curdoc = filtersDay[i];
                
                // The last document has no successor to compare with, so the loop ends with it as
                // the choice.
                if (filtersDay.Count <= (i+1))
                { break;}

                Nextdoc  = filtersDay[i + 1];
                BsonElement eCur;
                BsonElement eNext;
                eCur = Curdoc.GetElement("TempOn");
                eNext = Nextdoc.GetElement("TempOn");
                DateTime dtCur = eCur.Value.ToLocalTime();
                DateTime dtNext = eNext.Value.ToLocalTime();
                
                // if two days - day without dates
                eCur = Curdoc.GetElement("TempType");
                eNext = Nextdoc.GetElement("TempType");
                
                // Two Day entries in a row: no Date lies between them to override the earlier one,
                // so it is taken.
                if ((eCur.Value == "Day") && (eNext.Value == "Day"))
                { break; }

                // If two dates - one is days off
                if ((eCur.Value == "Date") && (eNext.Value == "Date"))
                {
                    // Two Date entries: the earlier is taken unless it is marked DayOff, in which
                    // case the walk moves on to the next one.
                    bool bDtoff = false;
                    if (Curdoc.Contains("DayOff"))
                    {
                        bDtoff = Curdoc.GetElement("DayOff").Value.AsBoolean;
                    }
                    if (!bDtoff)
                    { break; }
                    continue;
                }

              

                // Day before date - same date - dont use the next day
                if ((eCur.Value == "Day") && (eNext.Value == "Date"))
                {
                    // A Day followed by a Date: on different days the Day wins. On the same day
                    // the Date overrides it: a Date marked DayOff makes the walk move on,
                    // otherwise the Date is chosen.
                    if (dtCur.DayOfYear != dtNext.DayOfYear)
                    { break; }
                    bool bDtoff = false;
                    if (Nextdoc.Contains("DayOff"))
                    {
                        bDtoff = Nextdoc.GetElement("DayOff").Value.AsBoolean;
                    }
                    if (bDtoff)
                    { continue; }

                    Curdoc = Nextdoc;
                    break;
                }
                
                // Day After Date - same date - use date TempType
                if ((eCur.Value == "Date") && (eNext.Value == "Day"))
                {                  
                    // A Date followed by a Day: if the Date is not off it wins. If it is off and
                    // the Day falls on the same date, i++ together with the loop increment skips
                    // that Day as well, since the day off covers it.
                    bool bDtoff = false;
                    if (Curdoc.Contains("DayOff"))
                    {
                        bDtoff = (bool)Curdoc.GetElement("DayOff").Value;
                    }
                    
                    if (dtCur.DayOfYear == dtNext.DayOfYear)
                    {
                        if (!bDtoff){break;}
                        i++;
                    }
                    else
                    {
                        if (!bDtoff) { break; }
                    }
                }
            }
            
            // The chosen document supplies the _id and both helper moments, converted to local
            // time.
            doc_id = Curdoc.GetElement("_id").Value.ToString();
            dtOn = Curdoc.GetElement("TempOn").Value.ToLocalTime();
            dtOff = Curdoc.GetElement("TempOff").Value.ToLocalTime();

            string sTime="";
            string sDate = "";
            string sType="";
            // If the On moment is still ahead, the next event is switching on; otherwise the
            // period has started and the Off moment comes next. The event sends _id, On or Off,
            // the time and then the date.
            if (dtStart < dtOn)
            {
                sDate = Slash.QSlash(dtOn.ToLocalTime().ToShortDateString());
                sTime = Slash.QSlash(dtOn.ToLocalTime().ToLongTimeString());
                sType = "\"On\"";
            }
            else
            {
                sDate = Slash.QSlash(dtOff.ToLocalTime().ToShortDateString());
                sTime = Slash.QSlash(dtOff.ToLocalTime().ToLongTimeString());
                sType = "\"Off\"";
            }

            SendEvent(sender, "NextDateTimeInOnOff/" + Slash.QSlash(doc_id) + "/" + sType + "/"+sTime+"/"+sDate);
            return 0;
        }

        private int AddState(MasterLink sender, MLCommandArgs Params)
        {
            AddStateAsync(sender, Params).Wait();
            return 0;
        }

        /// <summary>
        /// Stores the latest state per device Type and Name and sends StateChanged only when a
        /// stored state is overwritten by a different value; Params[3] names the field that holds
        /// the state.
        /// </summary>
        private async Task<int> AddStateAsync(MasterLink sender, MLCommandArgs Params)
        {
            
            // The semaphore is released in finally, so an exception in the database calls does not
            // block later state reports.
            await mlSerialize.WaitAsync();
            try
            {
                var MoCollection = MoDB.GetCollection<BsonDocument>("iSStates");
                BsonDocument BsonFindData = new BsonDocument();
                BsonFindData.Add("Type", Slash.QDeSlash(Params[1]));
                BsonFindData.Add("Name", Slash.QDeSlash(Params[2]));

                // The search matches on Type and Name only; each matching document is then checked
                // on its own.
                List<BsonDocument> result = await MoCollection.Find(BsonFindData).ToListAsync();

                // First report for a device: a new document with Type, Name and the state field is
                // inserted and no event is sent.
                if (result.Count == 0)
                {
                    BsonFindData.Add(Slash.QDeSlash(Params[3]), Slash.QDeSlash(Params[4]));
                    await MoCollection.InsertOneAsync(BsonFindData);
                    return 0;
                }
                foreach (var doc in result)
                {
                    string sParam3 = Slash.QDeSlash(Params[3]);
                    // A state field not yet present on the document is added silently, with
                    // lastModified set to the server's current date.
                    if (!doc.Contains(sParam3))
                    {
                        var updates = Builders<BsonDocument>.Update.Set(sParam3, Slash.QDeSlash(Params[4])).CurrentDate("lastModified");
                        var element = doc.GetElement("_id");
                        var filter = Builders<BsonDocument>.Filter.Eq(element.Name, element.Value);
                        await MoCollection.UpdateOneAsync(filter, updates);
                    }
                    else
                    {
                        var element = doc.GetElement(sParam3);
                        // Only a different value counts as a change; an equal value sends nothing
                        // and writes nothing.
                        if (element.Value != Slash.QDeSlash(Params[4]))
                        {
                            BsonElement sErrorSkip;
                            // With SkipError true the change is neither reported nor stored, so
                            // the document keeps the old value and the change is reported later,
                            // once SkipError is cleared and the same state is sent again.
                            if (doc.Contains("SkipError"))
                            {
                                sErrorSkip = doc.GetElement("SkipError");
                                if (sErrorSkip.Value.AsBoolean == true)
                                {
                                    continue;
                                }
                            }
                            // The event echoes the parameters still escaped; then the new value
                            // and lastModified are written.
                            SendEvent(sender, "StateChanged/" + Params[1] + "/" + Params[2] + "/" + Params[3] + "/" + Params[4]);
                            var updates = Builders<BsonDocument>.Update.Set(Slash.QDeSlash(Params[3]), Slash.QDeSlash(Params[4])).CurrentDate("lastModified");
                            element = doc.GetElement("_id");
                            var filter = Builders<BsonDocument>.Filter.Eq(element.Name, element.Value);
                            await MoCollection.UpdateOneAsync(filter, updates);
                        }
                    }

                }
            }
            finally
            {
                mlSerialize.Release();
            }
            return 0;
        }

        private int SkipStateChanged(MasterLink sender, MLCommandArgs Params)
        {
            SkipStateChangedAsync(sender, Params).Wait();
            return 0;
        }

        /// <summary>
        /// Sets SkipError on state documents: a Type of * selects all of them, a Name of * all
        /// documents of that type, otherwise the documents with that Type and Name. Text that does
        /// not parse as a bool sets false. The Ack reports ModifiedCount, which excludes documents
        /// that already had the requested value.
        /// </summary>
        private async Task<int> SkipStateChangedAsync(MasterLink sender, MLCommandArgs Params)
        {
            var MoCollection = MoDB.GetCollection<BsonDocument>("iSStates");
            string pType = Slash.QDeSlash(Params[1]);
            string pName = Slash.QDeSlash(Params[2]);
            bool pBool = false;
            Boolean.TryParse(Params[3], out pBool);
            if (pType == "*")
            {
                var updates = Builders<BsonDocument>.Update.Set("SkipError", pBool);
                var result = await MoCollection.UpdateManyAsync(new BsonDocument(), updates);
                SendEvent(sender, "Ack/\"SkipError updated\"/" + Slash.QSlash(result.ModifiedCount.ToString()));
            }
            else if (pName == "*")
            {
                var updates = Builders<BsonDocument>.Update.Set("SkipError", pBool);
                BsonDocument filterByType = new BsonDocument();
                filterByType.Add("Type", Slash.QDeSlash(Params[1]));
                var result = await MoCollection.UpdateManyAsync(filterByType, updates);
                SendEvent(sender, "Ack/\"SkipError updated\"/" + Slash.QSlash(result.ModifiedCount.ToString()));
            }
            else
            {
                var updates = Builders<BsonDocument>.Update.Set("SkipError", pBool);
                BsonDocument filterByType = new BsonDocument();
                filterByType.Add("Type", Slash.QDeSlash(Params[1]));
                filterByType.Add("Name", Slash.QDeSlash(Params[2]));
                var result = await MoCollection.UpdateManyAsync(filterByType, updates);
                SendEvent(sender, "Ack/\"SkipError updated\"/" + Slash.QSlash(result.ModifiedCount.ToString()));
            }
            return 0;
        }
        #endregion
    }
}
