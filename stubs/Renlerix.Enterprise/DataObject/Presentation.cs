// Stand-in for the maker's framework library (Renlerix.Enterprise): the dialog that chooses a data
// source, its settings and the column bindings, with Mono's Windows Forms.
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Renlerix.Enterprise.DataObject.Filters;
using Renlerix.Enterprise.DataObject.Persistence;
using Renlerix.Enterprise.Infrastructure.Objects;

namespace Renlerix.Enterprise.DataObject.Presentation
{
    /// <summary>A source type for the dialogs: its name and the settings it makes.</summary>
    public abstract class DataProviderSettingsMediator
    {
        public abstract string Name { get; }

        public abstract IDataProviderSettings CreateSettings();
    }

    public class DataProviderSettingsMediator<TSettings> : DataProviderSettingsMediator where TSettings : IDataProviderSettings, new()
    {
        public override string Name
        {
            get { return TypeNameTable.GetName(typeof(TSettings)); }
        }

        public override IDataProviderSettings CreateSettings()
        {
            return new TSettings();
        }
    }

    public class BindingTarget
    {
        public string Name { get; set; }
    }

    /// <summary>The OK and Cancel row at the foot of a dialog.</summary>
    public static class DialogButtons
    {
        public static Control Create(Form form)
        {
            FlowLayoutPanel panel = new FlowLayoutPanel { Name = "Buttons", Dock = DockStyle.Bottom, Height = 36, FlowDirection = FlowDirection.RightToLeft };
            Button cancel = new Button { Name = "Cancel", Text = "Cancel", DialogResult = DialogResult.Cancel };
            Button ok = new Button { Name = "OK", Text = "OK", DialogResult = DialogResult.OK };
            panel.Controls.Add(cancel);
            panel.Controls.Add(ok);
            form.AcceptButton = ok;
            form.CancelButton = cancel;
            return panel;
        }
    }

    /// <summary>
    /// Shows the source types, the chosen source's settings, its columns and the target each is
    /// bound to. It edits its own settings objects, so Cancel leaves the caller's configuration
    /// as it was.
    /// </summary>
    public class DataAggregationForm : Form
    {
        private readonly List<DataProviderSettingsMediator> mediators = new List<DataProviderSettingsMediator>();
        private readonly List<IDataProviderSettings> settings = new List<IDataProviderSettings>();
        private readonly ListBox sources = new ListBox { Name = "Sources", Dock = DockStyle.Left, Width = 120, IntegralHeight = false };
        private readonly PropertyGrid properties = new PropertyGrid { Name = "Settings", Dock = DockStyle.Left, Width = 300, ToolbarVisible = false };
        private readonly DataGridView bindings = new DataGridView { Name = "Bindings", Dock = DockStyle.Fill, AllowUserToAddRows = false, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill };
        private readonly DataGridViewComboBoxColumn targets = new DataGridViewComboBoxColumn { Name = "Target", HeaderText = "Target" };
        private readonly Label status = new Label { Name = "Status", Dock = DockStyle.Bottom, Height = 20 };
        private List<BindingTarget> bindingTargets = new List<BindingTarget>();
        private string tableName;

        public DataAggregationForm()
        {
            Name = "DataAggregationForm";
            Text = "Data Source";
            ClientSize = new Size(820, 400);
            StartPosition = FormStartPosition.CenterScreen;
            bindings.Columns.Add(new DataGridViewTextBoxColumn { Name = "Column", HeaderText = "Column", ReadOnly = true });
            bindings.Columns.Add(targets);
            targets.Items.Add("");
            Button columns = new Button { Name = "ListColumns", Text = "List columns", Dock = DockStyle.Top };
            columns.Click += (sender, e) => ListColumns();
            Panel right = new Panel { Dock = DockStyle.Fill };
            right.Controls.Add(bindings);
            right.Controls.Add(columns);
            Controls.Add(right);
            Controls.Add(properties);
            Controls.Add(sources);
            Controls.Add(status);
            Controls.Add(DialogButtons.Create(this));
            sources.SelectedIndexChanged += (sender, e) => ShowSource();
        }

        public bool AllowNowNextLater { get; set; }

        public void AddSource(DataProviderSettingsMediator mediator)
        {
            mediators.Add(mediator);
            settings.Add(mediator.CreateSettings());
            sources.Items.Add(mediator.Name);
        }

        /// <summary>The targets a column can be bound to; a column may also be bound to none.</summary>
        public List<BindingTarget> BindingTargets
        {
            get { return bindingTargets; }
            set
            {
                bindingTargets = value;
                targets.Items.Clear();
                targets.Items.Add("");
                foreach (BindingTarget target in value)
                    targets.Items.Add(target.Name);
            }
        }

        private IDataProviderSettings Selected
        {
            get { return sources.SelectedIndex >= 0 ? settings[sources.SelectedIndex] : null; }
        }

        /// <summary>The chosen settings with one binding per listed column.</summary>
        public DataSourceConfiguration Configuration
        {
            get
            {
                DataSourceConfiguration configuration = new DataSourceConfiguration { Settings = Selected };
                if (tableName != null)
                    configuration.Filter = new AllRowsFilter { TableName = tableName };
                foreach (DataGridViewRow row in bindings.Rows)
                    configuration.Bindings.Add(new DataBoundColumn { ColumnName = (string)row.Cells["Column"].Value, TargetName = (string)row.Cells["Target"].Value ?? "" });
                return configuration;
            }
            set
            {
                int index = value.Settings == null ? -1 : mediators.FindIndex(m => m.Name == value.Settings.GetValueString());
                if (index < 0)
                    return;
                ObjectProperties.Write(settings[index], ObjectProperties.Read(value.Settings));
                sources.SelectedIndex = index;
                ShowSource();
                tableName = value.Filter != null ? value.Filter.TableName : null;
                foreach (DataBoundColumn binding in value.Bindings)
                    bindings.Rows.Add(binding.ColumnName, targets.Items.Contains(binding.TargetName ?? "") ? binding.TargetName ?? "" : "");
            }
        }

        private void ShowSource()
        {
            properties.SelectedObject = Selected;
            bindings.Rows.Clear();
            tableName = null;
            status.Text = "";
        }

        /// <summary>Opens the chosen source and lists its first table's columns, bound to no target.</summary>
        private void ListColumns()
        {
            IDataProvider provider = Selected != null ? Selected.GetProvider() : null;
            bindings.Rows.Clear();
            if (provider == null || !provider.Open())
            {
                status.Text = "The source cannot be opened.";
                return;
            }
            tableName = provider.TableNames.FirstOrDefault();
            DataTable table = provider.GetTable(tableName);
            if (table != null)
                foreach (DataColumn column in table.Columns)
                    bindings.Rows.Add(column.ColumnName, "");
            status.Text = "Table: " + tableName;
        }
    }
}
