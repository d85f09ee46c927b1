using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Xml;
using Aldator.Common;
using Aldator.Connect.Common.ServerCommunication;
using Xunit;

namespace Aldator.Tests
{
    /// <summary>Rules of 003_AldatorCommon the jobs rest on.</summary>
    [Collection("Phone")]
    public class AldatorCommonTests
    {
        private const string REPLY = "<message><header><result type=\"ok\"/></header>"
            + "<data><jobs><job><jobid>1</jobid><periods><period><jobid>9</jobid></period></periods></job></jobs></data></message>";

        // Replies are read with FindNode (searches all depths, first in document order) and
        // FindNodeNonRecursive (children only); both answer null when nothing matches.
        [Theory]
        [InlineData("recursive", "jobid", "1")]
        [InlineData("recursive", "JOBID", null)]
        [InlineData("ignorecase", "JOBID", "1")]
        [InlineData("children", "header", "")]
        [InlineData("children", "jobs", null)]
        public void XMLFuncsFindsNodes(string aHow, string aName, string aExpected)
        {
            var doc = new XmlDocument();
            doc.LoadXml(REPLY);
            XmlNode node = aHow == "recursive" ? XMLFuncs.FindNode(aName, doc.DocumentElement)
                : aHow == "ignorecase" ? XMLFuncs.FindNode(aName, doc.DocumentElement, true)
                : XMLFuncs.FindNodeNonRecursive(aName, doc.DocumentElement);
            Assert.Equal(aExpected, node == null ? null : node.InnerText);
        }

        // FindNodes returns every match at any depth in document order (the job's own id and the
        // period's), which readers of nested job data depend on.
        [Fact]
        public void XMLFuncsFindNodesListsNestedMatches()
        {
            var doc = new XmlDocument();
            doc.LoadXml(REPLY);
            Assert.Equal(new[] { "1", "9" }, XMLFuncs.FindNodes("jobid", doc.DocumentElement).Select(n => n.InnerText));
            Assert.Equal("none", XMLFuncs.ReadSingleNodeValue(doc.DocumentElement, "jobid", "none"));
        }

        // What is written for the server does not depend on the phone's language: numbers are
        // invariant, dates yyyy-MM-ddTHH:mm:ss, an empty value leaves an empty element.
        [Fact]
        public void XMLFuncsWritesValuesInvariantly()
        {
            CultureInfo saved = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                var doc = new XmlDocument();
                XmlElement root = doc.CreateElement("data");
                doc.AppendChild(root);
                XMLFuncs.WriteNode(doc, root, "qty", (object)1.5);
                XMLFuncs.WriteNode(doc, root, "dt", (object)new DateTime(2024, 3, 5, 14, 7, 9));
                XMLFuncs.WriteNode(doc, root, "note", "");
                Assert.Null(XMLFuncs.WriteNodeNotZero(doc, root, "zero", 0));
                Assert.Equal("<data><qty>1.5</qty><dt>2024-03-05T14:07:09</dt><note /></data>", root.OuterXml);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = saved;
            }
        }

        // Y/N flags from the server and the database: the known spellings in any case, null or
        // empty is false whatever the default, anything else gives the default.
        [Theory]
        [InlineData("Y", false, true)]
        [InlineData("yes", false, true)]
        [InlineData("TRUE", false, true)]
        [InlineData("n", true, false)]
        [InlineData("0", true, false)]
        [InlineData("", true, false)]
        [InlineData(null, true, false)]
        [InlineData("maybe", true, true)]
        public void ToBooleanReadsFlags(string aText, bool aDefault, bool aExpected)
        {
            Assert.Equal(aExpected, TConverting.ToBoolean(aText, aDefault));
        }

        // Dates are read day first (en-GB) whatever the phone's culture; text that is no date
        // gives the default.
        [Fact]
        public void ToDateTimeReadsDayFirst()
        {
            CultureInfo saved = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
            try
            {
                Assert.Equal(new DateTime(2020, 4, 3), "03/04/2020".ToDateTime());
                Assert.Equal(new DateTime(2020, 4, 3, 10, 30, 0), "2020-04-03T10:30:00".ToDateTime());
                Assert.Equal(new DateTime(), "not a date".ToDateTime());
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = saved;
            }
        }

        // Numbers: "." is the decimal point whatever the culture; bad or out-of-range text gives
        // the default.
        [Fact]
        public void NumbersParseInvariantlyWithDefaults()
        {
            CultureInfo saved = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.Equal(2.5, "2.5".ToDouble());
                Assert.Equal(7, "x7".ToInt(7));
                Assert.Equal(-1, "3000000000".ToInt(-1));
                Assert.Equal(12, TConverting.ToInt("12"));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = saved;
            }
        }

        // Enum names on the wire are read in any case or as their number; unknown text gives the
        // default (a server reply code like "109" must become its named value).
        [Theory]
        [InlineData("109", EServerRespondCode.THERE_IS_NO_USER)]
        [InlineData("company_not_found", EServerRespondCode.COMPANY_NOT_FOUND)]
        [InlineData("", EServerRespondCode.UNKNOWN)]
        [InlineData("no such code", EServerRespondCode.UNKNOWN)]
        public void EnumParseReadsNamesAndNumbers(string aText, EServerRespondCode aExpected)
        {
            Assert.Equal(aExpected, (EServerRespondCode)aText.EnumParse(EServerRespondCode.UNKNOWN, 1));
        }

        // The device clock is moved to the server's: the offset found at a sync is kept and added
        // to every later time the app reads.
        [Fact]
        public void CurrentTimeFollowsServerClock()
        {
            try
            {
                TConverting.CompareServerDTToDeviceDT(DateTime.Now.AddHours(2));
                double hours = (TConverting.GetCurrentDT() - DateTime.Now).TotalHours;
                Assert.InRange(hours, 1.99, 2.01);
            }
            finally
            {
                TConverting.CompareServerDTToDeviceDT(DateTime.Now);
            }
            Assert.InRange((TConverting.GetCurrentDT() - DateTime.Now).TotalSeconds, -2, 2);
        }

        // The log keeps only entries at or below the set level, one <l t= dt=> line each with the
        // text escaped.
        [Fact]
        public void LogFiltersByLevel()
        {
            ELogLevel saved = Log.LogLevel;
            try
            {
                Log.LogLevel = ELogLevel.Standard;
                string marker = Guid.NewGuid().ToString("N");
                Log.WriteLog(ELogLevel.Details, marker + " hidden", ELogType.DATA);
                Log.WriteLog(ELogLevel.Standard, marker + " <shown>", ELogType.DATA);
                Log.LogLevel = ELogLevel.Developer;
                Log.WriteLog(ELogLevel.Developer, marker + " developer", ELogType.DATA);

                var lines = Log.LogObj.GetLogLines(0).Where(l => l.Contains(marker)).ToList();
                Assert.Equal(2, lines.Count);
                Assert.StartsWith("<l t=\"" + (int)ELogType.DATA + "\" dt=\"", lines[0]);
                Assert.EndsWith(">" + marker + " &lt;shown&gt;</l>", lines[0]);
                Assert.Contains(marker + " developer", lines[1]);
            }
            finally
            {
                Log.LogLevel = saved;
            }
        }
    }
}
