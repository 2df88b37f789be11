/*
 * Tests the parameter list and single-parameter wrappers through Module1. Each test instance
 * creates its own native list and releases it before the base class cleans up. Results are checked
 * through the native getters and through the managed LyricParameterList behind the handle. The
 * managed side also covers range, item and XML methods that are called here without going through
 * Module1.
 */
using System.Collections.Generic;
using System.IO;
using Renlerix.Enterprise.Infrastructure.Parameters;
using Xunit;

namespace Renlerix.Lyric.DataObject.Tests
{
    public unsafe class ParameterListTests : NativeTest
    {
        private const int E_FAIL = -2147467259;

        /// <summary>
        /// The field initializer runs for each test instance, so every test starts with an empty
        /// list of its own.
        /// </summary>
        private readonly NativeParameterList* list = Module1.ParameterListCreate();

        /// <summary>
        /// Hides the base Lyric, so here Lyric means the managed parameter list behind list.
        /// </summary>
        private new LyricParameterList Lyric
        {
            get { return Managed<LyricParameterList>(list); }
        }

        public override void Dispose()
        {
            // Released before base.Dispose frees the strings that were passed to the list.
            Module1.ParameterListRelease(list);
            base.Dispose();
        }

        private void Add(string key, string value)
        {
            Assert.Equal(0, Module1.ParameterListAdd(list, Text(key), Text(value)));
        }

        private int Count()
        {
            int count;
            // The count is written into a stack local through its address.
            Module1.ParameterListGetCount(list, &count);
            return count;
        }

        private bool Exists(string key)
        {
            bool exists;
            Module1.ParameterListExists(list, Text(key), &exists);
            return exists;
        }

        [Fact]
        public void EditingAddsSetsDeletesAndClearsByName()
        {
            // Adding an existing name replaces its value, so three adds leave two entries and a
            // holds 3.
            Add("a", "1");
            Add("b", "2");
            Add("a", "3");
            Assert.Equal(2, Count());
            Assert.Equal("3", Lyric.GetParameter("a"));

            // Set only changes existing names, and names match case-sensitively, so A fails and is
            // not created.
            Assert.Equal(0, Module1.ParameterListSet(list, Text("b"), Text("4")));
            Assert.Equal(E_FAIL, Module1.ParameterListSet(list, Text("A"), Text("5")));
            Assert.False(Exists("A"));

            Assert.Equal(0, Module1.ParameterListDelete(list, Text("a")));
            Assert.False(Exists("a"));
            Assert.True(Exists("b"));

            // Clear keeps the names and empties the values. Only b remains, because a was deleted,
            // and its value is empty text.
            Assert.Equal(0, Module1.ParameterListClear(list));
            Assert.Equal(1, Count());
            Assert.Equal("", Lyric.GetParameter("b"));
        }

        [Fact]
        public void XmlRoundTripsThroughAFile()
        {
            // The non-ASCII value checks that text survives being written to a file and read back.
            Assert.Equal(0, Module1.ParameterListFromXml(list, Text("<Parameters><Parameter Name=\"x\" Value=\"é 1\" /><Parameter Name=\"y\" Value=\"2\" /></Parameters>")));
            string path = TempPath("list.xml");
            Assert.Equal(0, Module1.ParameterListWriteXmlFile(list, Text(path)));

            NativeParameterList* copy = Module1.ParameterListCreate();
            Assert.Equal(0, Module1.ParameterListReadXmlFile(copy, Text(path)));
            Assert.Equal(Lyric.ToXML(), Managed<LyricParameterList>(copy).ToXML());
            Assert.Equal("é 1", Managed<LyricParameterList>(copy).GetParameter("x"));
            Module1.ParameterListRelease(copy);

            // Reading a missing file, or writing into a missing folder, fails with E_FAIL.
            Assert.Equal(E_FAIL, Module1.ParameterListReadXmlFile(list, Text(TempPath("missing.xml"))));
            Assert.Equal(E_FAIL, Module1.ParameterListWriteXmlFile(list, Text(TempPath("no/such/folder.xml"))));
        }

        [Fact]
        public void XmlOfAnotherRootKeepsTheListAndTextThatIsNotXmlFailsTheRead()
        {
            Add("a", "1");
            // XML whose root is not Parameters leaves the existing entries unchanged.
            Lyric.FromXML("<Other />");
            Assert.Equal("1", Lyric.GetParameter("a"));

            string path = TempPath("bad.xml");
            File.WriteAllText(path, "not xml");
            Assert.Equal(E_FAIL, Module1.ParameterListReadXmlFile(list, Text(path)));
        }

        [Fact]
        public void ExecuteXmlSetsOnlyKnownNamesAndGivesTheirXml()
        {
            Add("a", "1");
            Add("b", "2");
            // ExecuteXML sets only names already in the list and ignores z. It returns XML of just
            // the parameters it set, while the full list keeps insertion order.
            string done = Lyric.ExecuteXML("<Parameters><Parameter Name=\"b\" Value=\"9\" /><Parameter Name=\"z\" Value=\"0\" /></Parameters>");

            Assert.Equal("<Parameters><Parameter Name=\"b\" Value=\"9\" /></Parameters>", done);
            Assert.Equal("<Parameters><Parameter Name=\"a\" Value=\"1\" /><Parameter Name=\"b\" Value=\"9\" /></Parameters>", Lyric.ToXML());
        }

        [Fact]
        public void RemoveRangeGlueRemovesTheNamedParameters()
        {
            Add("a", "1");
            Add("b", "2");
            Add("c", "3");
            // The name array lives on the stack and points at unmanaged strings that Dispose frees
            // later.
            ushort** names = stackalloc ushort*[2];
            names[0] = Text("a");
            names[1] = Text("c");

            Assert.Equal(0, Module1.ParameterListRemoveRange(list, names, 2));
            // A count of 0 removes nothing and still returns 0.
            Assert.Equal(0, Module1.ParameterListRemoveRange(list, names, 0));
            Assert.Equal("b", Lyric.GetKeyAt(0));
            Assert.Equal(1, Count());
        }

        [Fact]
        public void RangesAndItems()
        {
            ParameterList other = new ParameterList();
            other.Add(new Parameter("a", "1"));
            other.Add(new Parameter("b", "2"));
            Lyric.AddRange(other);

            ParameterList changes = new ParameterList();
            changes.Add(new Parameter("b", "20"));
            changes.Add(new Parameter("c", "30"));
            // Like Set, SetRange updates b but does not add c, so the count stays 2.
            Lyric.SetRange(changes);
            Assert.Equal(2, Lyric.GetCount());
            Assert.Equal("20", Lyric.GetValueAt(1));

            // GetRange returns only the names that exist, here just b.
            ParameterList range = Lyric.GetRange(new List<string> { "b", "c" });
            Assert.Equal(1, range.Count);
            Assert.Equal("20", range.Get("b").Value);

            Lyric.AddItem(new Parameter("d", "4"));
            Assert.Equal("4", Lyric.GetItem("d").Value);
            // Removing b leaves a and d, so d moves up to index 1.
            Lyric.RemoveRange(range);
            Assert.False(Lyric.Exists("b"));

            Assert.Equal("d", Lyric.GetKeyAt(1));
            // Indexes out of range give null instead of throwing.
            Assert.Null(Lyric.GetKeyAt(2));
            Assert.Null(Lyric.GetValueAt(-1));
        }

        [Fact]
        public void ParameterNameAndValueAreSetThroughTheGlue()
        {
            // The native parameter's managed object is reached the same way as the list's, through
            // Managed.
            NativeParameter* parameter = Module1.ParameterCreate(Text("name"), Text("value"));
            Module1.ParameterSetName(parameter, Text("renamed"));
            Module1.ParameterSetValue(parameter, Text("changed"));

            LyricParameter lyric = Managed<LyricParameter>(parameter);
            Assert.Equal("renamed", lyric.GetName());
            Assert.Equal("changed", lyric.GetValue());
            Module1.ParameterRelease(parameter);
        }
    }
}
