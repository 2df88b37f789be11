/*
 * Runs the configuration dialog and the parameters dialog through their native entry points, which
 * do not return while the form is shown. A timer started before each call finds the visible form
 * by its Name and performs the user's selections, edits and clicks. The test then checks the
 * return code and the resulting state.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Host;
using Renlerix.Enterprise.DataObject.Providers.Text;
using Xunit;

namespace Renlerix.Lyric.DataObject.Tests
{
    /// <summary>Drives the two dialogs as a user would, under Xvfb.</summary>
    public unsafe class DialogTests : NativeTest
    {
        /// <summary>Once a form with that name shows, a Windows Forms timer hands it to the user's steps.</summary>
        private static void WhenShown(string name, Action<Form> steps)
        {
            // A Windows Forms timer ticks on the thread's message loop, so it fires while the
            // entry point is showing the form and the steps can touch controls directly. Polling
            // every 200 ms covers the delay before the form becomes visible.
            Timer timer = new Timer { Interval = 200 };
            timer.Tick += (sender, e) =>
            {
                Form form = Application.OpenForms.Cast<Form>().FirstOrDefault(open => open.Visible && open.Name == name);
                if (form != null)
                {
                    // Disposing the timer before running the steps stops further ticks, so the
                    // steps run only once.
                    timer.Dispose();
                    steps(form);
                }
            };
            timer.Start();
        }

        private static T Find<T>(Form form, string name) where T : Control
        {
            // Searches nested containers too. Single throws unless exactly one control has that
            // name.
            return (T)form.Controls.Find(name, true).Single();
        }

        private static void Choose(Form form, string list, string item)
        {
            ListBox box = Find<ListBox>(form, list);
            // IndexOf returns -1 for an item that is not in the list.
            box.SelectedIndex = box.Items.IndexOf(item);
        }

        [Fact]
        public void ConfigureChoosesATextSourceAndBindsAColumn()
        {
            HostTarget title = AddTarget("Title");
            string songs = SongsFile();
            WhenShown("DataAggregationForm", form =>
            {
                Choose(form, "Sources", "Text");
                ((TextDataProviderSettings)Find<PropertyGrid>(form, "Settings").SelectedObject).FileName = songs;
                Find<Button>(form, "ListColumns").PerformClick();
                Find<DataGridView>(form, "Bindings").Rows[0].Cells["Target"].Value = "Title";
                Find<Button>(form, "OK").PerformClick();
            });

            // OK makes Configure return 0 and apply the choice: the object opens the file with
            // songs as its table.
            Assert.Equal(0, Module1.DataObjectConfigure(Data));
            Assert.True(Lyric.IsOpen);
            Assert.Equal("songs", Lyric.GetFilterProperty("TableName"));
            Execute(0, LyricCommandId.MoveFirst, LyricCommandId.Update);
            Assert.Equal("Alpha", title.Text);
        }

        [Fact]
        public void CancelLeavesThePreviousConfiguration()
        {
            SetConfig(Config(SongsFile()));
            string before = Lyric.ConfigStr;
            string shown = null;
            int rows = 0;
            WhenShown("DataAggregationForm", form =>
            {
                shown = (string)Find<ListBox>(form, "Sources").SelectedItem;
                rows = Find<DataGridView>(form, "Bindings").Rows.Count;
                Choose(form, "Sources", "Xml");
                Find<Button>(form, "Cancel").PerformClick();
            });

            // Cancel makes Configure return 1. The dialog had shown the current Text source with
            // its two bindings, and choosing Xml before cancelling leaves the configuration text
            // unchanged.
            Assert.Equal(1, Module1.DataObjectConfigure(Data));
            Assert.Equal("Text", shown);
            Assert.Equal(2, rows);
            Assert.Equal(before, Lyric.ConfigStr);
        }

        [Fact]
        public void TheParametersDialogWritesAnEditedValueIntoTheHostsList()
        {
            NativeParameterList* app = Module1.ParameterListCreate();
            NativeParameterList* scene = Module1.ParameterListCreate();
            Module1.ParameterListAdd(app, Text("Version"), Text("1"));
            Module1.ParameterListAdd(scene, Text("Headline"), Text("old"));
            WhenShown("ParametersForm", form =>
            {
                Choose(form, "Lists", "Scene");
                Find<DataGridView>(form, "Values").Rows[0].Cells["Value"].Value = "new";
                Find<Button>(form, "OK").PerformClick();
            });

            // Only the Scene list was edited, so the application list keeps Version 1.
            Assert.Equal(0, Module1.DataObjectShowParametersDialog(app, scene));
            Assert.Equal("new", Managed<LyricParameterList>(scene).GetParameter("Headline"));
            Assert.Equal("1", Managed<LyricParameterList>(app).GetParameter("Version"));
            Module1.ParameterListRelease(app);
            Module1.ParameterListRelease(scene);
        }
    }
}
