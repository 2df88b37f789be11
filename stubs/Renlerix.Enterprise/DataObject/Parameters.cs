// Stand-in for the maker's framework library (Renlerix.Enterprise): the source that reads the
// host's parameter lists, and the dialog that edits them.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using Renlerix.Enterprise.Infrastructure;
using Renlerix.Enterprise.Infrastructure.Parameters;
using Renlerix.Enterprise.DataObject.Presentation;

namespace Renlerix.Enterprise.DataObject.Providers.Parameters
{
    public interface IParameterListProvider
    {
        List<string> SupportedParameterListNames { get; }

        ParameterList Provide(string parameterListName);
    }

    public class ParameterDataProviderSettings : DataProviderSettings
    {
        /// <summary>The lists read at each open; not written to the configuration's text.</summary>
        [Browsable(false)]
        public IParameterListProvider ParameterListProvider { get; set; }

        /// <summary>A table per list name, one row, a column per parameter; no lists, no open.</summary>
        protected override DataSet Load()
        {
            IParameterListProvider lists = ParameterListProvider;
            if (lists == null)
                return null;
            DataSet data = new DataSet();
            foreach (string name in lists.SupportedParameterListNames)
            {
                ParameterList list = lists.Provide(name);
                data.Tables.Add(Tables.Create(name, list.Select(p => p.Name), new[] { list.Select(p => p.Value).ToList() }));
            }
            return data;
        }
    }

    public class ParameterDataProviderSettingsMediator : DataProviderSettingsMediator<ParameterDataProviderSettings>
    {
        private readonly bool readOnly;
        private readonly IParameterListProvider provider;

        public ParameterDataProviderSettingsMediator(bool readOnly, IParameterListProvider provider)
        {
            this.readOnly = readOnly;
            this.provider = provider;
        }

        public override IDataProviderSettings CreateSettings()
        {
            return new ParameterDataProviderSettings { ParameterListProvider = provider };
        }

        /// <summary>
        /// A modal dialog of the list names and a grid of Name and Value of the chosen list; OK
        /// writes the values back into the lists and gives true.
        /// </summary>
        public bool Edit(IWin32Window owner)
        {
            Dictionary<string, DataTable> tables = new Dictionary<string, DataTable>();
            using (Form form = new Form { Name = "ParametersForm", Text = "Parameters", ClientSize = new System.Drawing.Size(520, 320), StartPosition = FormStartPosition.CenterScreen })
            {
                DataGridView values = new DataGridView { Name = "Values", Dock = DockStyle.Fill, ReadOnly = readOnly, AllowUserToAddRows = false, AllowUserToDeleteRows = false, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill };
                ListBox lists = new ListBox { Name = "Lists", Dock = DockStyle.Left, Width = 140, IntegralHeight = false };
                foreach (string name in provider.SupportedParameterListNames)
                {
                    DataTable table = Tables.Create(name, new[] { "Name", "Value" }, provider.Provide(name).Select(p => new[] { p.Name, p.Value }));
                    table.Columns["Name"].ReadOnly = true;
                    tables[name] = table;
                    lists.Items.Add(name);
                }
                lists.SelectedIndexChanged += (sender, e) => values.DataSource = tables[(string)lists.SelectedItem];
                form.Controls.Add(values);
                form.Controls.Add(lists);
                form.Controls.Add(DialogButtons.Create(form));
                if (lists.Items.Count > 0)
                    lists.SelectedIndex = 0;
                if (form.ShowDialog(owner) != DialogResult.OK || readOnly)
                    return false;
                values.EndEdit();
            }
            foreach (KeyValuePair<string, DataTable> entry in tables)
            {
                ParameterList list = provider.Provide(entry.Key);
                foreach (DataRow row in entry.Value.Rows)
                    list.Set((string)row["Name"], Convert.ToString(row["Value"]));
            }
            return true;
        }
    }
}
