/*
 * Adapts the engine's applier interface to a LyricDataObject: each key/value pair given to Apply
 * is forwarded to the object's own Apply. The class holds no resources to release.
 */
using System.Collections.Generic;

namespace Renlerix.Lyric.DataObject
{
    internal class LyricDataApplier : Renlerix.Enterprise.DataObject.Engine.IDataApplier, System.IDisposable
    {
        LyricDataObject Data;

        public LyricDataApplier(LyricDataObject obj)
        {
            Data = obj;
        }

        #region IDataApplier Members

        /// <summary>
        /// Pairs are forwarded one call each, in the dictionary's enumeration order; an empty
        /// dictionary makes no calls.
        /// </summary>
        public virtual void Apply(IDictionary<string, string> values)
        {
            // Let general object do it.

            foreach (KeyValuePair<string, string> mapping in values)
            {
                Data.Apply(mapping.Key, mapping.Value);
            }
        }

        #endregion

        #region IDisposable Members

        protected virtual void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool canDispose)
        {
            // No unmanaged resources referenced.
        }

        public void Dispose()
        {
            // Dispose(true) does nothing here; a subclass may override it to release its own
            // resources.
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        #endregion
    }
}
