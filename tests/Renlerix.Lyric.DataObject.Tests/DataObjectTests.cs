/*
 * Exercises the data object through the same Module1 entry points a host calls, checking each
 * return code and then looking at the managed LyricDataObject behind the handle to confirm the
 * state change. Each test gets a fresh native object from the base class and usually configures it
 * with the three-record songs file, so the order Alpha, Beta, Gamma decides the expected texts.
 * Commands are sent as a list of LyricCommandId together with a repeat interval. Repeated commands
 * only advance when SetFrame is called.
 */
using Host;
using Renlerix.Enterprise.DataObject;
using Renlerix.Enterprise.DataObject.Engine;
using Xunit;

namespace Renlerix.Lyric.DataObject.Tests
{
    public unsafe class DataObjectTests : NativeTest
    {
        /// <summary>
        /// Expected non-zero return codes of the entry points, next to 0 for success.
        /// </summary>
        private const int E_FAIL = -2147467259;
        private const int E_INVALIDARG = -2147024809;

        /// <summary>
        /// Reads a binding property into a zeroed VARIANT and converts it back to a managed object,
        /// so array properties come back as object[] or object[,]. It asserts that the getter
        /// returned 0.
        /// </summary>
        private object Binding(string prop)
        {
            tagVARIANT* value = Variant();
            Assert.Equal(0, Module1.DataObjectGetBindingProperty(Data, Text(prop), value));
            return Read(value);
        }

        [Fact]
        public void ConfigurationTextOpensTheSource()
        {
            // A fresh object starts with an empty configuration string.
            Assert.Equal("", Lyric.ConfigStr);
            Assert.Equal(0, SetConfig(Config(SongsFile())));
            Assert.True(Lyric.IsOpen);
            string text = Lyric.ConfigStr;
            IDataProvider first = Lyric.ConfigObj.Settings.GetProvider();

            // An empty configuration returns 1 and keeps the stored text instead of clearing it.
            Assert.Equal(1, SetConfig(""));
            Assert.Equal(text, Lyric.ConfigStr);

            // A configuration naming a missing file is rejected and closes the object. The
            // provider taken from the earlier configuration is left with no tables, and reopening
            // it does not reopen the data object.
            Assert.Equal(E_INVALIDARG, SetConfig(Config(TempPath("missing.csv"))));
            Assert.False(Lyric.IsOpen);
            Assert.Empty(first.TableNames);
            first.Open();
            Assert.False(Lyric.IsOpen);
            // Text that is not a configuration at all is also an invalid argument.
            Assert.Equal(E_INVALIDARG, SetConfig("not a configuration"));
        }

        [Fact]
        public void ProviderTypeAndPropertiesGoThroughVariants()
        {
            // Provider type and properties go in as wide strings and VARIANTs. FileName reads back
            // exactly as it was given.
            Assert.Equal(0, Module1.DataObjectSetProviderType(Data, Text("Text")));
            Assert.Equal(0, Module1.DataObjectSetProviderProperty(Data, Text("FileName"), Variant("songs.csv")));
            Assert.Equal(0, Module1.DataObjectSetProviderProperty(Data, Text("Delimiter"), Variant(";")));
            tagVARIANT* value = Variant();
            Assert.Equal(0, Module1.DataObjectGetProviderProperty(Data, Text("FileName"), value));
            Assert.Equal("songs.csv", Read(value));
            Assert.Equal("Text", Lyric.GetProviderName());

            // Setting a property named Type switches the provider, just as SetProviderType does.
            Assert.Equal(0, Module1.DataObjectSetProviderProperty(Data, Text("Type"), Variant("Xml")));
            Assert.Equal("Xml", Lyric.GetProviderName());
            // An unknown provider type fails with E_FAIL. Unknown property names and an empty
            // VARIANT value are invalid arguments.
            Assert.Equal(E_FAIL, Module1.DataObjectSetProviderType(Data, Text("Paper")));
            Assert.Equal(E_INVALIDARG, Module1.DataObjectGetProviderProperty(Data, Text("Colour"), value));
            Assert.Equal(E_INVALIDARG, Module1.DataObjectSetProviderProperty(Data, Text("Colour"), Variant("red")));
            Assert.Equal(E_INVALIDARG, Module1.DataObjectSetProviderProperty(Data, Text("FileName"), Variant()));
        }

        [Fact]
        public void OpenChoosesTheFirstTableAndCloseClosesIt()
        {
            // Close fails when nothing has been opened.
            Assert.Equal(E_FAIL, Module1.DataObjectClose(Data));
            Module1.DataObjectSetProviderType(Data, Text("Text"));
            Module1.DataObjectSetProviderProperty(Data, Text("FileName"), Variant(TempPath("missing.csv")));
            // Open on a missing file fails and leaves the object closed. Filter properties are
            // then unavailable and report an invalid argument.
            Assert.Equal(E_FAIL, Module1.DataObjectOpen(Data));
            Assert.False(Lyric.IsOpen);
            tagVARIANT* value = Variant();
            Assert.Equal(E_INVALIDARG, Module1.DataObjectGetFilterProperty(Data, Text("TableName"), value));

            Module1.DataObjectSetProviderProperty(Data, Text("FileName"), Variant(SongsFile()));
            // With the real file, Open selects the first table, named songs after the file, and
            // the filter type reads back as AllRows.
            Assert.Equal(0, Module1.DataObjectOpen(Data));
            Assert.Equal(0, Module1.DataObjectGetFilterProperty(Data, Text("TableName"), value));
            Assert.Equal("songs", Read(value));
            Assert.Equal(0, Module1.DataObjectGetFilterProperty(Data, Text("Type"), value));
            Assert.Equal((int)DataFilterType.AllRows, System.Convert.ToInt32(Read(value)));
            // TableName can be set through the filter setter, but Type is refused there.
            Assert.Equal(0, Module1.DataObjectSetFilterProperty(Data, Text("TableName"), Variant("other")));
            Assert.Equal(E_INVALIDARG, Module1.DataObjectSetFilterProperty(Data, Text("Type"), Variant(1)));

            Assert.Equal(0, Module1.DataObjectClose(Data));
            Assert.False(Lyric.IsOpen);
        }

        [Fact]
        public void TheManagedObjectIsDisposedOnlyAtTheLastRelease()
        {
            // Uses its own native object instead of Data so the reference count can reach zero
            // inside the test. The local lyric reference keeps the managed object reachable for
            // the checks.
            NativeDataObject* data = Module1.DataObjectCreate();
            LyricDataObject lyric = Managed<LyricDataObject>(data);
            HostTarget target = Own(new HostTarget("Title", null));
            Module1.DataObjectAddTarget(data, target.Pointer);

            // After one AddRef and one Release the target is still there. Only the second Release,
            // which matches the create, clears the targets.
            Module1.DataObjectAddRef(data);
            Module1.DataObjectRelease(data);
            Assert.Equal(1, lyric.GetBindingProperty("TargetCount"));
            Module1.DataObjectRelease(data);
            Assert.Equal(0, lyric.GetBindingProperty("TargetCount"));
        }

        [Fact]
        public void TargetsAndBindings()
        {
            // A null target is an invalid argument. A target without a name fails.
            Assert.Equal(E_INVALIDARG, Module1.DataObjectAddTarget(Data, null));
            Assert.Equal(E_FAIL, Module1.DataObjectAddTarget(Data, Own(new HostTarget(null, null)).Pointer));
            AddTarget("Title");
            AddTarget("Artist");
            // These bindings have no Target attribute, so the Bindings property below assigns the
            // targets.
            SetConfig(Config(SongsFile(), "<Binding Column=\"Title\" /><Binding Column=\"Artist\" />"));

            // The array is matched by position to the configured columns: column Title gets target
            // Artist, column Artist gets target Title, and the extra third entry is ignored.
            Module1.DataObjectSetBindingProperty(Data, Text("Bindings"), Variant(new object[] { "Artist", "Title", "Extra" }));
            Assert.Equal(new object[] { "Title", "Artist" }, Binding("Targets"));
            Assert.Equal(2, Binding("TargetCount"));
            Assert.Equal(2, Binding("ColumnCount"));
            Assert.Equal(new object[] { "Title", "Artist" }, Binding("Columns"));
            // Bindings reads back as a two-dimensional array with one row of column and target per
            // binding.
            Assert.Equal(new object[,] { { "Title", "Artist" }, { "Artist", "Title" } }, Binding("Bindings"));
            Assert.Equal(E_INVALIDARG, Module1.DataObjectGetBindingProperty(Data, Text("Colour"), Variant()));

            // ClearTargets removes every target, so the count drops to zero.
            Assert.Equal(0, Module1.DataObjectClearTargets(Data));
            Assert.Equal(0, Binding("TargetCount"));
        }

        [Fact]
        public void CommandsPutRecordsIntoTheTargets()
        {
            HostTarget title = AddTarget("Title");
            HostTarget artist = AddTarget("Artist");
            HostEventHandler handler = AddHandler();
            // Two columns bound to one target are joined with a space, so the first record shows
            // "Alpha Ann" in Title and "Ann" in Artist.
            SetConfig(Config(SongsFile(), "<Binding Column=\"Title\" Target=\"Title\" /><Binding Column=\"Artist\" Target=\"Title\" /><Binding Column=\"Artist\" Target=\"Artist\" />"));

            Assert.Equal(0, Execute(0, LyricCommandId.MoveFirst, LyricCommandId.Update));
            Assert.Equal("Alpha Ann", title.Text);
            Assert.Equal("Ann", artist.Text);
            // Update writes into the targets but leaves changes pending. Display then updates each
            // target once, even after two Updates, and clears the pending flag.
            Assert.True(Module1.DataObjectUpdatesPending(Data));

            Execute(0, LyricCommandId.MoveNext, LyricCommandId.Update);
            Assert.Equal("Beta Bob", title.Text);

            Execute(0, LyricCommandId.Display);
            Assert.Equal(1, title.Updates);
            Assert.Equal(1, artist.Updates);
            Assert.False(Module1.DataObjectUpdatesPending(Data));

            // Clear empties the targets and makes updates pending again.
            Execute(0, LyricCommandId.Clear);
            Assert.Equal("", title.Text);
            Assert.Equal("", artist.Text);
            Assert.True(Module1.DataObjectUpdatesPending(Data));

            // From Beta, two MoveNext steps pass Gamma and reach the end, raising one end-of-data
            // event. An Update there writes empty text.
            Execute(0, LyricCommandId.MoveNext, LyricCommandId.MoveNext);
            Assert.Equal(1, handler.EndsOfData);
            Execute(0, LyricCommandId.Update);
            Assert.Equal("", title.Text);
            // A command id of -1 makes the whole Execute call fail.
            Assert.Equal(E_FAIL, Module1.DataObjectExecute(Data, new DataUnion(-1), 0));
        }

        [Fact]
        public void CommandDoneReachesTheHandlerWithTheCommandsNumber()
        {
            HostEventHandler handler = AddHandler();
            SetConfig(Config(SongsFile()));

            // The handler receives the number of each command as it completes, so the last value
            // seen belongs to the command just run.
            Execute(0, LyricCommandId.MoveLast);
            Assert.Equal((int)LyricCommandId.MoveLast, handler.LastCommand);
            Execute(0, LyricCommandId.Display);
            Assert.Equal((int)LyricCommandId.Display, handler.LastCommand);
        }

        [Fact]
        public void TheEngineMovesWithinTheRowsAndWrapsWhenAsked()
        {
            SetConfig(Config(SongsFile()));
            // Builds an engine straight on the configured object to test cursor moves without
            // targets. Before any move it sits at BOF, a column reads as empty text, and there are
            // no values.
            LyricDataEngine engine = new LyricDataEngine(Lyric);
            int ends = 0;
            engine.EndOfData += (sender, e) => ends++;
            Assert.True(engine.BOF);
            Assert.Equal("", engine.GetColumnValue("Title"));
            Assert.Empty(engine.GetObjectValues());

            // MoveLast reaches Gamma. An unknown column name, or index 5 past the two columns,
            // gives null instead of throwing.
            engine.Execute(DataEngineCommand.MoveLast);
            Assert.Equal("Gamma", engine.GetColumnValue(0));
            Assert.Null(engine.GetColumnValue("Colour"));
            Assert.Null(engine.GetColumnValue(5));
            // Without Wrap, MoveNext past the last record raises EndOfData once and leaves the
            // cursor at EOF.
            engine.Execute(DataEngineCommand.MoveNext);
            Assert.Equal(1, ends);
            Assert.True(engine.EOF);

            // With Wrap set, MoveNext from EOF goes to the first record and MovePrevious from
            // there goes to the last. The event count reaches two over these moves.
            engine.Wrap = true;
            engine.Execute(DataEngineCommand.MoveNext);
            Assert.Equal("Alpha", engine.GetColumnValue("Title"));
            engine.Execute(DataEngineCommand.MovePrevious);
            Assert.Equal("Gamma", engine.GetColumnValues()["Title"]);
            Assert.Equal(2, ends);

            // Without Wrap, MovePrevious from the first record stops at BOF. MoveEnd and MoveHome
            // jump straight to EOF and BOF.
            engine.Wrap = false;
            engine.Execute(DataEngineCommand.MoveFirst);
            engine.Execute(DataEngineCommand.MovePrevious);
            Assert.True(engine.BOF);
            engine.Execute(DataEngineCommand.MoveEnd);
            Assert.True(engine.EOF);
            engine.Execute(DataEngineCommand.MoveHome);
            Assert.True(engine.BOF);
        }

        [Fact]
        public void RepeatsRunOnEverySecondFrameUntilStopped()
        {
            Assert.False(Lyric.SetFrame(1));
            HostTarget title = AddTarget("Title");
            SetConfig(Config(SongsFile()));

            Execute(0, LyricCommandId.MoveFirst, LyricCommandId.Update);
            // With interval 2 the commands run at once, moving to Beta, and then repeat. Frame 1
            // changes nothing and frame 2 moves to Gamma.
            Execute(2, LyricCommandId.MoveNext, LyricCommandId.Update);
            Assert.Equal("Beta", title.Text);
            Module1.DataObjectSetFrame(Data, 1);
            Assert.Equal("Beta", title.Text);
            Module1.DataObjectSetFrame(Data, 2);
            Assert.Equal("Gamma", title.Text);

            // After frame -1 the text stays Gamma through frames 3 and 4. A MoveNext and Update
            // there would have passed the end and written empty text.
            Module1.DataObjectSetFrame(Data, -1);
            Module1.DataObjectSetFrame(Data, 3);
            Module1.DataObjectSetFrame(Data, 4);
            Assert.Equal("Gamma", title.Text);

            // Interval 1 schedules MoveNext and Update, and StopRepeat cancels them, so frame 5
            // still shows Beta from the immediate run.
            Execute(0, LyricCommandId.MoveFirst, LyricCommandId.Update);
            Execute(1, LyricCommandId.MoveNext, LyricCommandId.Update);
            Execute(0, LyricCommandId.StopRepeat);
            Module1.DataObjectSetFrame(Data, 5);
            Assert.Equal("Beta", title.Text);
        }

        [Fact]
        public void ANewConfigurationDropsTheRepeatsOfTheEngineItReplaced()
        {
            HostTarget title = AddTarget("Title");
            SetConfig(Config(SongsFile()));
            // The repeat scheduled here belongs to the first configuration's engine. If it
            // survived reconfiguring, frame 1 would move on to Beta, so Alpha shows it was
            // dropped.
            Execute(1, LyricCommandId.MoveNext, LyricCommandId.Update);

            SetConfig(Config(SongsFile()));
            Module1.DataObjectSetFrame(Data, 1);
            Assert.Equal("Alpha", title.Text);
        }

        [Fact]
        public void AParameterSourceShowsTheHostsChangedValuesAfterRefresh()
        {
            // The parameter provider needs both the application list and the scene list; a null
            // scene list is an invalid argument.
            NativeParameterList* app = Module1.ParameterListCreate();
            NativeParameterList* scene = Module1.ParameterListCreate();
            Module1.ParameterListAdd(scene, Text("Headline"), Text("first"));
            Assert.Equal(E_INVALIDARG, Module1.DataObjectSetParameterProvider(Data, app, null));
            Assert.Equal(0, Module1.DataObjectSetParameterProvider(Data, app, scene));
            HostTarget target = AddTarget("Headline");

            // A Parameters source with table Scene reads the scene list's values as one record.
            Assert.Equal(0, SetConfig("<DataSource Type=\"Parameters\"><Settings /><Filter TableName=\"Scene\" /><Binding Column=\"Headline\" Target=\"Headline\" /></DataSource>"));
            Execute(0, LyricCommandId.MoveFirst, LyricCommandId.Update);
            Assert.Equal("first", target.Text);

            // A change in the host's list is not seen by Update alone. Refresh rereads the source
            // before the Update.
            Module1.ParameterListSet(scene, Text("Headline"), Text("second"));
            Execute(0, LyricCommandId.Update);
            Assert.Equal("first", target.Text);
            Execute(0, LyricCommandId.Refresh, LyricCommandId.Update);
            Assert.Equal("second", target.Text);

            // The lists were created by this test, so it releases them itself.
            Module1.ParameterListRelease(app);
            Module1.ParameterListRelease(scene);
        }
    }
}
