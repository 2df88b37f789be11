/*
 * Supplies two parameter lists by name to the data object layer. Any name other than "Application"
 * gets the scene list. The provider keeps the lists it was constructed with.
 */
using System;
using System.Collections.Generic;

using Renlerix.Enterprise.DataObject.Providers.Parameters;
using Renlerix.Enterprise.Infrastructure.Parameters;

namespace Renlerix.Lyric.DataObject
{
    internal class LyricParameterProvider : IParameterListProvider, IDisposable
    {
        // Member variables
        ParameterList sceneList;
        ParameterList applicationList;
        List<String> m_ParameterListNames;
        
        #region IParameterListProvider Members

        // IParameterProvider member property defines our parameter list names.
        public virtual List<String> SupportedParameterListNames
        {
            get { return this.m_ParameterListNames; }
        }

        // IParameterProvider member method defines our parameter list provision method.
        public virtual Renlerix.Enterprise.Infrastructure.Parameters.ParameterList Provide(string parameterListName)
        {
            // The comparison is case-sensitive, so "application" returns the scene list, and a
            // null name throws NullReferenceException.
            if (parameterListName.Equals("Application"))
                return applicationList;
            return sceneList;
        }

        #endregion

        // Constructor
        public LyricParameterProvider(ParameterList app, ParameterList message)
        {
            // The lists are stored as passed in and are not copied, so later changes to them are
            // visible through Provide.
            m_ParameterListNames = new List<string>();
            m_ParameterListNames.Add("Application");
            m_ParameterListNames.Add("Scene");
            applicationList = app;
            sceneList = message;
        }

        // Dispose method
        protected virtual void Dispose(bool disposing)
        {
        }

        // Public dispose method
        public void Dispose()
        {
            // Dispose(bool) is empty, so neither the application nor the scene list is disposed by
            // this provider.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

    }
}
