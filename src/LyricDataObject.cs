/*
 * Wraps a configurable data source for a native plug-in host: it holds the source configuration,
 * builds a LyricDataEngine for it, opens and closes the engine's provider, and exposes provider,
 * filter and binding settings through string-named get and set calls. Assigning ConfigObj,
 * directly or through ConfigStr, Configure or SetProviderType, replaces the engine and reopens the
 * provider, and the other calls read the state that leaves in Sources and Engine. Open may block
 * on an AutoResetEvent until the provider's Ready or OpenFailure handler fires. Native targets are
 * kept as raw pointers with their names, and Execute runs commands now and can schedule repeats.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using System.Windows.Forms;

using Data = Renlerix.Enterprise.DataObject;
using Engine = Renlerix.Enterprise.DataObject.Engine;
using Persistence = Renlerix.Enterprise.DataObject.Persistence;
using Providers = Renlerix.Enterprise.DataObject.Providers;
using Presentation = Renlerix.Enterprise.DataObject.Presentation;

using Parameters  = Renlerix.Enterprise.DataObject.Providers.Parameters;

namespace Renlerix.Lyric.DataObject
{
    internal partial class LyricDataObject : System.IDisposable
    {
        // Public/native interface

        public string ConfigStr
        {
            get {
                // Serializes the current configuration with ToString; with no configuration the
                // result is an empty string, not null.
                return Sources != null ? Sources.ToString() : "";
            }
            set {
                // Parses the string into a new configuration and goes through the ConfigObj
                // setter, so the engine is rebuilt and the provider reopened just as for a direct
                // assignment.
                ConfigObj = new Persistence.DataSourceConfiguration(value);
            }
        }

        public Persistence.DataSourceConfiguration ConfigObj
        {
            get {
                return Sources;
            }
            set {
                // The previous engine's provider is closed and the engine disposed before they
                // are replaced.
                if (Engine != null)
                {
                    // Close runs before the old engine is disposed because Provider reads the
                    // provider through Engine, and Close must detach the Ready and OpenFailure
                    // handlers from that provider.
                    Close();
                    Engine.Dispose();
                }

                Sources = value;
                // Share parameter list with data source so it can update UI
                Parameters.ParameterDataProviderSettings s = value.Settings as Parameters.ParameterDataProviderSettings;
                // Only parameter-type settings receive the shared provider; other settings types
                // are left as they are. If SetParameterProvider was never called, null is assigned
                // here.
                if (s != null)
                {
                    s.ParameterListProvider = paramProvider;
                }

                // A new engine is built on every assignment.
                Engine = new LyricDataEngine(this);

                // The object listens for end-of-data and command completion on each engine it
                // builds.
                Engine.EndOfData += new EventHandler(OnEndOfData);
                Engine.CommandDone += new EventHandler<LyricCommandArgs>(OnCommandDone);

                // Enable and Open run on every assignment, so assigning a configuration can block
                // for up to the 30-second wait in Open.
                Enable();
                Open();
            }
        }

        /// <summary>
        /// Defaults to a LyricDataApplier over this object, created in the constructor; whatever
        /// applier is held at disposal is disposed if it implements IDisposable.
        /// </summary>
        public Engine.IDataApplier Applier
        {
            get
            {
                return applier;
            }

            set
            {
                applier = value;
            }
        }

        public Persistence.DataBoundColumnList Bindings
        {
            get {
                // Null while no configuration has been assigned.
                if (Sources != null)
                {
                    return Sources.Bindings;
                }
                return null;
            }
        }

        public bool IsOpen
        {
            get {
                return isOpen;
            }
            set {
                isOpen = value;
            }
        }

        /// <summary>
        /// The pointer is stored as given in Handler; the call always returns true.
        /// </summary>
        public unsafe bool SetEventHandler(IDataEventHandler* handler)
        {
            Handler = handler;

            return true;
        }

        // Reference to plug-in parameter lists

        public void SetParameterProvider(Renlerix.Enterprise.Infrastructure.Parameters.ParameterList app, Renlerix.Enterprise.Infrastructure.Parameters.ParameterList message)
        {
            // ConfigObj hands this provider to parameter settings and Configure hands it to the
            // parameter mediator, so call this first for those to see these lists.
            paramProvider = new LyricParameterProvider(app, message);
        }

        public static bool ShowParametersDialog(
            Renlerix.Enterprise.Infrastructure.Parameters.ParameterList app,
            Renlerix.Enterprise.Infrastructure.Parameters.ParameterList message)
		{
			// Builds its own LyricParameterProvider from the two lists, separate from any
			// instance's provider; the result is true whatever the user does in the dialog.
			Parameters.ParameterDataProviderSettingsMediator med = 
				new Parameters.ParameterDataProviderSettingsMediator(false, 
				new LyricParameterProvider(app, message));
			med.Edit(null);//does modal dialog
			return true;
		}

        // Required interfaces

        public virtual bool SetFrame(int frame)
        {
            // Without a timer nothing is driven and false is returned. A negative frame cleans the
            // timer up, while zero or any positive frame advances it by one tick.
            if (Timer != null)
            {
                if (frame < 0)
                {
                    Timer.Cleanup();
                }
                else
                {
                    Timer.Tick();
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Zero or a negative count both mean no updates are pending.
        /// </summary>
        public virtual bool UpdatesPending()
        {
            return Pending > 0;
        }

        /// <summary>
        /// Shows the modal aggregation form; only OK applies the edited configuration, through
        /// ConfigObj, which rebuilds the engine and reopens the provider. Cancel keeps the current
        /// configuration and returns false.
        /// </summary>
        public virtual bool Configure()
        {
            // Invoke the aggregation form

            Form = new Presentation.DataAggregationForm();

            // Source types

            Form.AddSource(new Providers.Text.TextDataProviderSettingsMediator());
            Form.AddSource(new Providers.Xml.XmlDataProviderSettingsMediator());
            Form.AddSource(new Providers.Rss.RssDataProviderSettingsMediator());
            Form.AddSource(new Providers.Web.WebDataProviderSettingsMediator());
            Form.AddSource(new Providers.Excel.ExcelDataProviderSettingsMediator());
            Form.AddSource(new Providers.Access.AccessDataProviderSettingsMediator());
            Form.AddSource(new Providers.Dsn.DsnDataProviderSettingsMediator());
            Form.AddSource(new Providers.APWebFeed.ApWebDataProviderSettingsMediator());
            Form.AddSource(new Providers.Directory.Images.ImageDataProviderSettingsMediator());
            Form.AddSource(new Providers.Directory.Movies.MovieDataProviderSettingsMediator());
            Form.AddSource(new Providers.Google.GoogleDataProviderSettingsMediator());
            Form.AddSource(new Providers.Parameters.ParameterDataProviderSettingsMediator(false, paramProvider));

            // OnFormShown fills in the binding targets and current configuration when the form
            // appears; it relies on the Form field being set above.
            Form.Shown += new System.EventHandler(OnFormShown);

            bool result = false;
            if (Form.ShowDialog() == DialogResult.OK)
            {
                ConfigObj = Form.Configuration;
                result = true;
            }

            // The form is disposed and the field cleared whether or not OK was chosen.
            Form.Dispose();
            Form = null;

            return result;
        }

        /// <summary>
        /// With no provider nothing is attempted and the current isOpen is returned. Handlers are
        /// attached and the event reset before Provider.Open, so a Ready or OpenFailure raised
        /// during that call still releases the wait below.
        /// </summary>
        public virtual bool Open()
        {
            if (Provider != null)
            {
                Provider.OpenFailure += new System.EventHandler(OnOpenFailure);
                Provider.Ready += new System.EventHandler(OnReady);
                Opened.Reset();

                // True means the provider opened at once; false means Open waits up to 30 seconds
                // (30 * 1000 ms) for OnReady or OnOpenFailure. After a timeout isOpen keeps its
                // earlier value.
                if (Provider.Open())
                {
                    isOpen = true;	// assume non-blocking
                    CreateFilter();
                }
                else
                {
                    Opened.WaitOne(30 * 1000);
                }
            }

            return isOpen;
        }

        /// <summary>
        /// Detaching with new delegate instances works because delegates compare equal by target
        /// and method. With no provider the result is false and isOpen is left alone.
        /// </summary>
        public virtual bool Close()
        {
            if (Provider != null)
            {
                Provider.OpenFailure -= new System.EventHandler(OnOpenFailure);
                Provider.Ready -= new System.EventHandler(OnReady);
                Provider.Close();
                isOpen = false;

                return true;
            }

            return false;
        }

        // Property read/write interface

        public virtual string GetProviderName()
        {
            // Empty when there is no configuration or no settings; otherwise whatever
            // GetValueString reports for the settings.
            return Sources != null && Sources.Settings != null ? Sources.Settings.GetValueString() : "";
        }

        public virtual bool SetProviderType(string typeName)
        {
            // An unknown name gives a null type and false, leaving the configuration unchanged.
            Type type = Persistence.TypeNameTable.GetType(typeName);

            if (type != null)
            {
                // A first configuration goes through ConfigObj, which also builds an engine and
                // tries to open it before any settings are chosen.
                if (Sources == null)
                {
                    ConfigObj = new Persistence.DataSourceConfiguration();
                }

                // The type needs a public parameterless constructor; if the instance is not
                // IDataProviderSettings the result is false, though a configuration created above
                // stays in place.
                Data.IDataProviderSettings value = System.Activator.CreateInstance(type) as Data.IDataProviderSettings;

                if (value != null)
                {
                    if (Sources != null)
                    {
                        // New settings go straight onto the configuration, not through ConfigObj.
                        Sources.Settings = value;
                    }

                    return true;
                }
            }

            return false;
        }

        protected virtual System.Reflection.PropertyInfo GetProviderInfo(string prop)
        {
            System.Reflection.PropertyInfo info = null;

            if (Sources != null)
            {
                // Looks up a public property by exact, case-sensitive name on the settings'
                // runtime type, so properties of the specific provider settings are reachable.
                info = Sources.Settings.GetType().GetProperty(prop);
            }

            return info;
        }

        public virtual object GetProviderProperty(string prop)
        {
            System.Reflection.PropertyInfo info = GetProviderInfo(prop);

            // Unknown or write-only properties give null, the same result as a readable property
            // whose value is null.
            if (info != null && info.CanRead)
            {
                return info.GetValue(Sources.Settings, null);
            }

            return null;
        }

        public virtual bool SetProviderProperty(string prop, object val)
        {
            // Quick hack so we can leverage the write-only select method
            if (prop == "Type")
            {
                // A non-string value throws InvalidCastException from this cast.
                return SetProviderType((string)val);
            }

            System.Reflection.PropertyInfo info = GetProviderInfo(prop);

            // Read-only or unknown properties give false.
            if (info != null && info.CanWrite)
            {
                info.SetValue(Sources.Settings, val, null);

                return true;
            }

            return false;
        }

        public virtual object GetFilterProperty(string prop)
        {
            // Only TableName and Type are readable; any other name, or no filter, gives null.
            if (Sources != null && Sources.Filter != null)
            {
                if (prop == "TableName")
                {
                    return Sources.Filter.TableName;
                }
                else if (prop == "Type")
                {
                    return Sources.Filter.Type;
                }
            }

            return null;
        }

        public virtual bool SetFilterProperty(string prop, object val)
        {
            if (Sources != null && Sources.Filter != null)
            {
                if (prop == "TableName")
                {
                    // Any value is stored through ToString, so the number 3 becomes the table name
                    // "3".
                    Sources.Filter.TableName = val.ToString();

                    return true;
                }
                else if (prop == "Type")
                {
                    // Ignored...
                }
            }

            // Type, unknown names and a missing filter all end here with false.
            return false;
        }

        public virtual object GetBindingProperty(string prop)
        {
            // Targets and TargetCount come from the native target map and need no configuration;
            // the other names need bindings.
            if (prop == "Targets")
            {
                if (Targets != null)
                {
                    // Names come out in the dictionary's enumeration order.
                    object[] targets = new object[Targets.Count];

                    int i = 0;

                    foreach (KeyValuePair<IntPtr, string> target in Targets)
                    {
                        targets[i++] = target.Value;
                    }

                    return targets;
                }
            }
            else if (prop == "TargetCount")
            {
                if (Targets != null)
                {
                    return Targets.Count;
                }
            }
            else if (Sources != null && Sources.Bindings != null)
            {
                if (prop == "ColumnCount")
                {
                    return Bindings.Count;
                }
                else if (prop == "Columns")
                {
                    // Copy to array so PlugIn can get to items easily
                    object[] columns = new object[Bindings.Count];

                    int i = 0;

                    foreach (Persistence.DataBoundColumn column in Bindings)
                    {
                        columns[i++] = column.ColumnName;
                    }

                    return columns;
                }
                else if (prop == "Bindings")
                {
                    // Each row holds a column name in slot 0 and its target name in slot 1; three
                    // bindings give a 3-by-2 array.
                    object[,] bindings = new object[Bindings.Count, 2];

                    int i = 0;

                    foreach (Persistence.DataBoundColumn binding in Bindings)
                    {
                        bindings[i, 0] = binding.ColumnName;
                        bindings[i, 1] = binding.TargetName;

                        ++i;
                    }

                    return bindings;
                }
            }

            return null;
        }

        public virtual bool SetBindingProperty(string prop, object val)
        {
            if (prop == "Bindings")
            {
                // A reference-type array such as string[] passes the object[] cast below through
                // array covariance; a value-type array such as int[] fails it and returns false.
                if (val.GetType().IsArray)
                {
                    if (Sources != null && Sources.Bindings != null)
                    {
                        object[] pairs = val as object[];

                        if (pairs != null)
                        {
                            int tot = pairs.Length;

                            // Targets are assigned by position up to the shorter list: with 3
                            // pairs and 5 bindings, bindings 0 to 2 get new targets and 3 to 4
                            // keep theirs; surplus pairs are ignored.
                            int max = tot < Bindings.Count ? tot : Bindings.Count;

                            for (int i = 0; i < max; ++i)
                            {
                                // Each element is converted with ToString, so a null element
                                // throws.
                                string target = pairs[i].ToString();

                                Sources.Bindings[i].TargetName = target;
                            }

                            return true;
                        }
                    }
                }
            }

            // False when no targets were assigned.
            return false;
        }

        // Timer clean up work

        public virtual void StopTimer()
        {
            // Same cleanup as SetFrame with a negative frame; does nothing without a timer.
            if (Timer != null)
            {
                Timer.Cleanup();
            }
        }

        // Data engine interface

        public virtual bool Execute(DataUnion cmds, int interval)
        {
            // The commands run once immediately; a positive interval also schedules them to
            // repeat, while zero or negative means this single run. The returned flag is the
            // immediate run's result.
            bool done = Engine.Execute(cmds);

            if (interval > 0)
            {
                Schedule(cmds, interval);
            }

            return done;
        }

        // Construction + assist

        public unsafe LyricDataObject()
        {
            // Engine, timer and configuration start empty; ConfigObj must be assigned before
            // Execute, which calls into Engine.
            Sources = null;
            Engine = null;
            Timer = null;
            paramProvider = null;
            applier = new LyricDataApplier(this);
            Targets = new Dictionary<IntPtr, string>();
            Handler = null;
            // Both delegates are created once and held in fields, so they live as long as this
            // object.
            UpdateDelegate = new TargetEventDelegate(OnUpdateTarget);
            ClearDelegate = new TargetEventDelegate(OnClearTarget);
            Pending = 0;
            // Starts unsignaled; Open resets it before each provider open and OnReady or
            // OnOpenFailure sets it.
            Opened = new AutoResetEvent(false);
            isOpen = false;
        }

        private void DisposeManaged()
        {
            // Targets are cleared first, before the configuration, engine, timer and other owned
            // objects are disposed.
            ClearTargets();

            if (Sources is System.IDisposable)
            {
                ((System.IDisposable)Sources).Dispose();
            }

            if (Engine != null)
            {
                Engine.Dispose();
            }

            if (Timer != null)
            {
                Timer.Dispose();
            }

            if (paramProvider != null)
            {
                paramProvider.Dispose();
            }

            if (applier is System.IDisposable)
            {
                ((System.IDisposable)applier).Dispose();
            }

            if (Opened != null)
            {
                Opened.Dispose();
            }

            if (Targets is System.IDisposable)
            {
                ((System.IDisposable)Targets).Dispose();
            }
        }

        private void ReleaseTargets()
        {
            ClearTargets();
        }

        protected virtual void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool canDispose)
        {
            // True, from Dispose(), releases every owned managed member; false only clears the
            // targets.
            if (canDispose)
            {
                DisposeManaged();
            }
            else
            {
                ReleaseTargets();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // After an explicit Dispose the finalizer, if there is one, is skipped.
            System.GC.SuppressFinalize(this);
        }

        private unsafe delegate void TargetEventDelegate(ILyricDataTarget* target, uint flags);

        /// <summary>
        /// Does nothing when a filter already exists, so a table chosen earlier survives a reopen.
        /// It is called only after a successful open, from Open or OnReady, because it reads the
        /// provider's table names. Always returns true.
        /// </summary>
        protected bool CreateFilter()
        {
            if (Filter == null)
            {
                // Assume filter permits all rows

                Filter = new Data::Filters.AllRowsFilter();

                // Configure to 1st table

                IEnumerator<string> it = Provider.TableNames.GetEnumerator();
                // With no tables the table name is left unset.
                if (it.MoveNext())
                {
                    // The first name the provider enumerates becomes the table: with tables A and
                    // B, A is chosen.
                    Sources.Filter.TableName = it.Current;
                }
            }

            return true;
        }

        /// <summary>
        /// Linear search returning the first target whose name matches exactly; null when none
        /// does.
        /// </summary>
        protected unsafe ILyricDataTarget* GetTargetByName(string name)
        {
            foreach (KeyValuePair<IntPtr, string> target in Targets)
            {
                if (target.Value == name)
                {
                    return (ILyricDataTarget*)target.Key.ToPointer();
                }
            }

            return null;
        }

        protected Data::IDataFilter Filter
        {
            get
            {
                if (Sources != null)
                {
                    return Sources.Filter;
                }

                return null;
            }
            set
            {
                // Without a configuration the assignment is dropped.
                if (Sources != null)
                {
                    Sources.Filter = value;
                }
            }
        }

        protected Data::IDataProviderSettings Settings
        {
            get
            {
                if (Sources != null)
                {
                    return Sources.Settings;
                }

                return null;
            }
            set {
                if (Sources != null)
                {
                    Sources.Settings = value;
                }
            }
        }

        protected Data::IDataProvider Provider
        {
            get
            {
                // Prefers the provider the engine holds; without an engine, or if it has none,
                // asks the settings for one.
                Data::IDataProvider provider = null;

                if (Engine != null)
                {
                    provider = Engine.Provider;
                }

                if (provider == null && Sources != null && Sources.Settings != null)
                {
                    provider = Sources.Settings.GetProvider();
                }

                return provider;
            }
        }

        protected void OnFormShown(object o, System.EventArgs e)
        {
            // Load binding targets

            List<Presentation.BindingTarget> bindingTargets = new List<Presentation.BindingTarget>();

            // Every registered native target becomes a selectable binding target, by name.
            foreach (KeyValuePair<IntPtr, string> mapping in Targets)
            {
                string key = mapping.Value;

                Presentation.BindingTarget target = new Presentation.BindingTarget();

                target.Name = key;

                bindingTargets.Add(target);
            }

            Form.BindingTargets = bindingTargets;

            // Load current configuration

            if (Sources != null)
            {
                // Without a configuration the form keeps its own defaults.
                Form.Configuration = Sources;
            }

            // Hard code to disabled.

            Form.AllowNowNextLater = false;
        }

        protected void OnReady(object o, System.EventArgs e)
        {
            // Called when the provider reports ready, also after an open that returned false;
            // signals the wait in Open.
            isOpen = true;
            // The filter is set up here the same way as on the immediate-success path in Open.
            CreateFilter();
            // Signalled last so the thread waiting in Open finds isOpen and the filter already in
            // place.
            Opened.Set();
        }

        protected void OnOpenFailure(object o, System.EventArgs e)
        {
            // Releases the wait in Open with isOpen false, so Open returns false.
            isOpen = false;
            Opened.Set();
        }

        /// <summary>
        /// The active configuration; null until ConfigObj is set, and most getters then return null
        /// or empty.
        /// </summary>
        private Persistence.DataSourceConfiguration Sources;
        private LyricDataEngine Engine;
        private LyricDataTimer Timer;
        /// <summary>
        /// Maps each native target's address to its name; GetTargetByName searches it by value.
        /// </summary>
        private Dictionary<IntPtr, string> Targets;
        private unsafe IDataEventHandler* Handler;
        private Engine::IDataApplier applier;
        private bool isOpen;
        private LyricDataObject.TargetEventDelegate UpdateDelegate;
        private LyricDataObject.TargetEventDelegate ClearDelegate;
        private Presentation.DataAggregationForm Form;
        /// <summary>
        /// Connects OnReady and OnOpenFailure to the wait in Open.
        /// </summary>
        private AutoResetEvent Opened;
        /// <summary>
        /// Counter read by UpdatesPending; a positive value means updates are outstanding.
        /// </summary>
        private int Pending;

        /// <summary>
        /// Null until SetParameterProvider is called.
        /// </summary>
        private LyricParameterProvider paramProvider;
    }
}
