/*
 * Checks shared helpers: building, parsing and ordering issue codes, mask replacement in file
 * names, the case-insensitive NamedData collection under both lock models, and SqlUtils date
 * clamping and connection string preparation. Malformed codes are checked both ways, with Parse
 * giving null and the constructor throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using IxleRio.Collections.Generic;
using IxleRio.Utils;
using IxleRio.Utils.DB;
using Xunit;

namespace IxleRio.Tests
{
    public class IxleRioTests
    {
        [Fact]
        public void IssueInfoParsesRebuildsAndCompares()
        {
            // The code is four letters, an eight-digit date, an eight-digit version and "001001";
            // letters are lowered, so "SMPL" gives "smpl".
            IssueInfo parsed = new IssueInfo("SMPL2026121800000001001001");
            Assert.Equal("smpl", parsed.CID);
            Assert.Equal(new DateTime(2026, 12, 18), parsed.IssueDate);
            Assert.Equal(1, parsed.IssueVer);
            // The time of day is dropped: 15:30 still gives date 20261218.
            Assert.Equal("smpl2026121800000001001001", new IssueInfo("smpl", new DateTime(2026, 12, 18, 15, 30, 0), 1).Issue);
            // The date may be given as "yyyyMMdd" text; version 42 is padded to "00000042".
            Assert.Equal("smpl2026010200000042001001", new IssueInfo("smpl", "20260102", 42).Issue);
            IssueInfo version200 = new IssueInfo("smpl", new DateTime(2026, 12, 18), 200);
            Assert.Equal(version200, new IssueInfo(version200.Issue));

            IssueInfo sameOtherCase = new IssueInfo("Smpl", new DateTime(2026, 12, 18), 1);
            // Codes differing only in case are equal and hash alike.
            Assert.True(parsed.Equals((object)sameOtherCase));
            Assert.Equal(parsed.GetHashCode(), sameOtherCase.GetHashCode());
            Assert.Equal(new IssueInfo(null, DateTime.MinValue).GetHashCode(), new IssueInfo(null, DateTime.MinValue).GetHashCode());

            IssueInfo older = new IssueInfo("zzzz", new DateTime(2026, 1, 1), 1), later = new IssueInfo("aaaa", new DateTime(2026, 6, 1), 1);
            // CompareTo orders by code first, so "zzzz" sorts after "aaaa" though its date is
            // earlier.
            Assert.True(older.CompareTo(later) > 0);                         // code first
            Assert.True(IssueInfo.CompareByIssueDate(older, later) < 0);     // date first
            Assert.True(IssueInfo.CompareByIssueDateDesc(older, later) > 0);
            // A null issue sorts before any issue.
            Assert.True(IssueInfo.CompareByIssueDate(null, later) < 0);
            // With code and date the same, version 2 sorts after version 1.
            Assert.True(new IssueInfo("aaaa", new DateTime(2026, 6, 1), 2).CompareTo(later) > 0);

            // Too short, month 13, 30 February and a letter in the version part are each rejected.
            foreach (string malformed in new[] { "smpl20261218", "smpl2026131800000001001001", "smpl2026023000000001001001", "smpl20261218000000x1001001" })
            {
                Assert.Null(IssueInfo.Parse(malformed));
                Assert.Throws<ArgumentException>(() => new IssueInfo(malformed));
            }
        }

        [Fact]
        public void MaskProcessorReplacesTheMasks()
        {
            IssueInfo issue = new IssueInfo("smpl", new DateTime(2026, 12, 8), 3);
            Assert.Equal("smpl/2026-12-08/smpl2026120800000003001001_Courier_v2.epub",
                         MaskProcessor.ProcessMasks("<cid>/<yyyy>-<MM>-<dd>/<issue>_<title>_v<layoutVer>.epub", issue, "Courier", 2));
            // A null title and version 0 both give empty text, so "v<title><layoutVer>" becomes
            // "v".
            Assert.Equal("smpl_08_v.pdf", MaskProcessor.ProcessMasks("<cid>_<dd>_v<title><layoutVer>.pdf", issue, null, 0));
            // This overload takes the issue from a file name, ignoring the ".pdf" after the code.
            Assert.Equal("smpl-20261208-x", MaskProcessor.ProcessMasks("<cid>-<yyyyMMdd>-x", "smpl2026120800000003001001.pdf"));
            // <d> and <M> give no leading zero; <yy> and <y> both give "25" for 2025.
            Assert.Equal("9.3.25 (25)", MaskProcessor.ProcessMasks("<d>.<M>.<yy> (<y>)", new IssueInfo("smpl", new DateTime(2025, 3, 9), 1), null, 0));
        }

        [Fact]
        public void NamedDataIgnoresTheCaseOfKeys()
        {
            foreach (CollectionLockModel lockModel in new[] { CollectionLockModel.None, CollectionLockModel.Write })
            {
                NamedData<string> data = new NamedData<string>();
                data.LockModel = lockModel;
                data.Add("One", "1");
                data["TWO"] = "2";
                data.Add("three", "3");
                Assert.Equal("1", data["one"]);
                Assert.True(data.ContainsKey("two"));

                // Setting null removes the key instead of storing null.
                data["one"] = null;                                           // a null value removes
                Assert.False(data.ContainsKey("ONE"));
                Assert.True(data.Remove("Three"));
                // "four" takes the place freed by "one" at the front, so the order becomes four,
                // TWO.
                data.Add("four", "4");                                        // takes the first free place
                Assert.Equal(2, data.Count);
                // The int indexer gives the pair with the key as first written, "TWO", not as
                // later looked up.
                Assert.Equal(new KeyValuePair<string, string>("TWO", "2"), data[1]);
                Assert.Equal(new[] { "four", "TWO" }, data.Keys.ToArray());
                Assert.Equal(new[] { "4", "2" }, data.Values.ToArray());
                Assert.Equal(new[] { "four", "TWO" }, ((IEnumerable<KeyValuePair<string, string>>)data).Select(p => p.Key));
                string value;
                Assert.False(data.TryGetValue("one", out value));
                data.Clear();
                Assert.Equal(0, data.Count);

                // a copy read back from its serialized form can be written to
                BinaryFormatter formatter = new BinaryFormatter();
                MemoryStream stream = new MemoryStream();
                formatter.Serialize(stream, data);
                stream.Position = 0;
                NamedData<string> copy = (NamedData<string>)formatter.Deserialize(stream);
                copy["five"] = "5";
                Assert.Equal("5", copy["FIVE"]);
            }
        }

        [Fact]
        public void SqlUtilsKeepsDatesInRangeAndPreparesConnectionStrings()
        {
            // Dates outside the smalldatetime range are clamped when the flag is false and throw
            // ArgumentException when it is true.
            Assert.Equal(SqlUtils.MinSmallDateTime, SqlUtils.ValidateSmallDateTime(new DateTime(1800, 1, 1), false));
            Assert.Equal(SqlUtils.MaxSmallDateTime, SqlUtils.ValidateSmallDateTime(DateTime.MaxValue, false));
            Assert.Equal(new DateTime(2026, 12, 18), SqlUtils.ValidateSmallDateTime(new DateTime(2026, 12, 18), true));
            Assert.Throws<ArgumentException>(() => SqlUtils.ValidateSmallDateTime(new DateTime(1800, 1, 1), true));

            // The setting is appended with separators when absent; one already present, in any
            // case and even false, is kept as written.
            Assert.Equal("Server=db;Asynchronous Processing=true;", SqlUtils.PrepareConnectionStringForAsyncCommand("Server=db"));
            Assert.Equal("Server=db;asynchronous processing=false", SqlUtils.PrepareConnectionStringForAsyncCommand("Server=db;asynchronous processing=false"));
            Assert.Throws<ArgumentNullException>(() => SqlUtils.PrepareConnectionStringForAsyncCommand(""));
        }
    }
}
