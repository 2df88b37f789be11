using System;
using System.Collections.Generic;
using Renlerix.Enterprise.DataObject;
using Renlerix.Enterprise.DataObject.Engine;
using Renlerix.Enterprise.Infrastructure.Objects;
using Renlerix.Enterprise.DataObject.Persistence;
using Renlerix.Enterprise.Infrastructure;

namespace Renlerix.Lyric.DataObject
{
    /// <summary>
    /// Wraps a DataEngine built from the owner's configuration. It handles Clear, StopRepeat,
    /// Display and Update itself and hands every other command to the inner engine.
    /// </summary>
    internal class LyricDataEngine : IDataEngine
    {
        // The data object which owns this engine
        protected LyricDataObject Data;

        // The internal data engine
        protected DataEngine Engine;

        // ---------------------------------------- constructor
        public LyricDataEngine(LyricDataObject o)
        {
            // The owner must not be null, because its ConfigObj is read straight away to build the
            // inner engine.
            this.Data = o;

            // Instantiate the internal engine object and initialize
            // the engine properties.
            this.Engine = new DataEngine(this.Data.ConfigObj);
            // The configuration used by the engine is by default 
            // the same as the data object.

            // Bind event handlers to the engine events so
            // that they will signal the data object.
            this.Engine.EndOfData += new EventHandler(this.OnEndOfData);
            // The inner engine's events are raised again with this engine as the sender, so
            // listeners never see the inner engine.
            this.Engine.EngineReady += new EventHandler(this.OnEngineReady);
        }

        // Execute a command
        public virtual void Execute(DataEngineCommand command)
        {
            // Take the specified command and execute the requested operation.
            IDictionary<String, String> finalValues;
            LyricCommandArgs args;
            DataBoundColumnList bindings;
            EventHandler<LyricCommandArgs> handler;

            // DataEngineCommand is cast by number. Any value that is not one of the four handled
            // cases, including the Move commands, Refresh and NoCommand, goes to the inner engine.
            switch ((LyricCommandId)command)
            {
                case LyricCommandId.Clear:
                    // Clear the data-bound objects but do not call 
                    // Appy method.
                    bindings = this.Data.Bindings;
                    foreach (DataBoundColumn column in bindings)
                    {
                        this.Data.Clear(column.TargetName);
                    }
                    if (bindings.Count > 0)
                        return;
                    break;

                case LyricCommandId.StopRepeat:
                    // Stop the internal timer which controls automatic sequencing.
                    this.Data.StopTimer();
                    break;

                case LyricCommandId.Display:
                    // Display the calling data object and its data-bound objects.
                    this.Data.Display();
                    break;

                case LyricCommandId.Update:
                    // Use the accessor GetObjectValues to retrieve all of the
                    // data-bound object texts as defined in the binding
                    // collection Bindings.
                    finalValues = this.GetObjectValues();
                    this.Applier.Apply(finalValues);
                    if (finalValues.Count > 0)
                        return;
                    break;

                // Let any command which is unsupported be passed on to the
                // underlying data engine.
                default:
                    // Navigation and refresh are done entirely by the inner engine. This engine
                    // only signals CommandDone afterwards.
                    Engine.Execute(command);
                    break;
            }

            // Signal that the command has been executed.
            args = new LyricCommandArgs(command);
            // Copy the delegate first so that a handler removed between the null check and the
            // call cannot cause a null invocation.
            handler = CommandDone;
            if (handler != null)
                handler(this, args);
        }

        // Execute the packed commands in slot order up to the first
        // NoCommand; true when at least one ran.
        public virtual bool Execute(DataUnion commands)
        {
            bool done = false;

            for (int slot = 0; slot < DataUnion.Slots && commands[slot] != LyricCommandId.NoCommand; ++slot)
            {
                Execute((DataEngineCommand)commands[slot]);
                done = true;
            }

            return done;
        }

        // Get the specified value for the field as determined
        // by the column name.
        public virtual string GetColumnValue(String columnName)
        {
            // Both overloads forward unchanged, so the inner engine's handling of an unknown name
            // or an index out of range applies here.
            return Engine.GetColumnValue(columnName);
        }

        // Get the specified value for the field as determined
        // by the column index.
        public virtual string GetColumnValue(int index)
        {
            return Engine.GetColumnValue(index);
        }

        // Get all of the data values for the current record as a dictionary
        // associating the column name with the raw data values. This method
        // should NOT be called until the GetRowValues method has been called
        // and completed.
        public virtual IDictionary<String, String> GetColumnValues()
        {
            return Engine.GetColumnValues();
        }

        // Get the concatenated value of the value list defined for
        // the column name. This method is used by the data-bound target
        // control as part of the primary display procedure.
        public virtual string GetObjectValue(String objectName)
        {
            return Engine.GetObjectValue(objectName);
        }

        // For each target control and associated list of columns, scan 
        // through the list of column attributes and appent them to the
        // target control's text buffer according to the selected column
        // format.
        public virtual IDictionary<String, String> GetObjectValues()
        {
            return Engine.GetObjectValues();
        }

        // Return the bof flag
        public virtual bool BOF
        {
            get { return Engine.BOF; }
        }

        // Return the eof flag
        public virtual bool EOF
        {
            get { return Engine.EOF; }
        }

        // Set or get the wrap mode
        public virtual bool Wrap
        {
	        set { Engine.Wrap = value; }
            get 
            {
                return Engine.Wrap;
            }
        }

        // Get a reference to the internal provider
        public virtual IDataProvider Provider
        {
            get { return Engine.Provider; }
        }

        // Signaled when the internal engine has reached the end of the data
        public virtual event EventHandler EndOfData;

        // Signaled when the internal engine is ready
        public virtual event EventHandler EngineReady;

        // Signaled when a command has been executed
        public event EventHandler<LyricCommandArgs> CommandDone;

        // Open
        public bool Open()
        {
            return Engine.Open();
        }

        // The EndOfData event is signaled by the internal data engine when
        // we have completed the current iteration of data. It is passed on
        // to the listeners of this engine.
        protected void OnEndOfData(object o, EventArgs e)
        {
            // The event is forwarded with this engine as the sender; the inner engine's sender
            // argument is ignored.
            EventHandler handler = this.EndOfData;
            if (handler != null)
                handler(this, e);
        }

        // The ready event of the internal data engine is passed on
        // to the listeners of this engine.
        protected void OnEngineReady(object o, EventArgs e)
        {
            EventHandler handler = this.EngineReady;
            if (handler != null)
                handler(this, e);
        }

        // Return an instance of the applier
        protected IDataApplier Applier
        {
            get
            {
                // Returns null when there is no owning data object.
                LyricDataObject data = Data;

                if (data != null)
                    return data.Applier;
                else
                    return null;
            }
        }

        // Release resources
        protected virtual void Dispose(bool disposing)
        {
            // Only the inner engine is released. The owning data object is not disposed here,
            // because it owns this engine and not the other way round.
            if (disposing)
            {
                IDisposable engineObj = Engine;

                if (engineObj != null)
                    engineObj.Dispose();
            }
        }

        // Public dispose method
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
