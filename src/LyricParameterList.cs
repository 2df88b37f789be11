/*
 * Wraps a ParameterList of key/value parameters behind methods that return bools, strings or
 * counts, and marshals each bool result as a single byte for unmanaged callers. LyricParameter
 * does the same for a single Parameter. The whole list can be replaced from XML text or a file, or
 * with SetParameterList. Each of these swaps in the new list first and then disposes the old one
 * if it is disposable. ToXML and WriteXMLToFile write the list back out. Key lookups return "" for
 * a missing key, while index lookups return null when the entry is null.
 */
using System;
using System.Runtime.InteropServices;
using Renlerix.Enterprise.Infrastructure.Parameters;
using Renlerix.Enterprise.Infrastructure.GenericDictionary;

namespace Renlerix.Lyric.DataObject {
	
	internal class LyricParameterList : IDisposable
	{
		#region member variables
		private ParameterList parameters;
		#endregion

		#region Constructors
		public LyricParameterList()
		{
			this.parameters	= new ParameterList();
		}
		
		#endregion	

		#region public
		
		/// <summary>
		/// Always returns true, and it adds the new parameter without checking whether the key is
		/// already present, unlike SetParameter.
		/// </summary>
		[return : MarshalAs(UnmanagedType.U1)]
		public bool AddParameter(String key, String value)
		{
			this.parameters.Add(new Parameter(key,value));
			return true;
		}

		/// <summary>
		/// Every key is kept and only its value becomes the empty string, so GetCount returns the
		/// same number afterwards.
		/// </summary>
		[return : MarshalAs(UnmanagedType.U1)]
		public bool ClearListValues()
		{
			for(var i = 0;i<parameters.Count;i++)
			{
				this.parameters[i].Value="";
			}
			return true;
		}
		
		/// <summary>
		/// Returns true whatever Remove did, so a caller cannot tell from the result whether the
		/// key existed.
		/// </summary>
		[return : MarshalAs(UnmanagedType.U1)]
		public bool DeleteParameter(String key)
		{
			this.parameters.Remove(key);
			return true;
		}

		/// <summary>
		/// When FromXmlString returns null, the current list is left in place.
		/// </summary>
		public void FromXML(String XML)
		{
			ParameterList parameterList = ParameterList.FromXmlString(XML);
			if(parameterList != null)
			{
				ParameterList	oldparameters = this.parameters;
				this.parameters		  = parameterList;

				IDisposable oldObj = oldparameters as IDisposable;
				if(oldObj != null)
					oldObj.Dispose();
			}
		}
		/// <summary>
		/// Returns the held list itself, so changes made through it also change this wrapper, and
		/// the list is disposed when this wrapper is disposed.
		/// </summary>
		public ParameterList GetParameterList()
		{
			return this.parameters;
		}

		/// <summary>
		/// Returns true once the file was read and FromXML returned, even if the XML produced no
		/// list and the old parameters were kept. Any exception returns false.
		/// </summary>
		[return : MarshalAs(UnmanagedType.U1)]
		public bool ReadXMLFile(string xmlFile) 
		{
			try 
			{
				using (System.IO.StreamReader sr = new System.IO.StreamReader(xmlFile, System.Text.Encoding.UTF8))
				{
					// Read the stream to a string and load the parameters from it.
					String xml = sr.ReadToEnd();
					FromXML(xml);
					return true;
				}
			}
			catch (System.IO.IOException e) 
			{
				e.ToString();
			}
			catch 
			{
			}
			return false;
		}
		
		/// <summary>
		/// The false argument replaces an existing file instead of appending to it.
		/// </summary>
		[return : MarshalAs(UnmanagedType.U1)]
		public bool WriteXMLToFile(string xmlFile)
		{
			try
			{
				// The list is written as UTF-8, the encoding ReadXMLFile reads.
				using (System.IO.StreamWriter sw = new System.IO.StreamWriter(xmlFile, false, System.Text.Encoding.UTF8))
				{
					sw.Write(ToXML());
					return true;
				}
			}
			catch
			{
			}
			// A path that cannot be written or a list that cannot be turned into XML ends here.
			return false;
		}

		public String ToXML()
		{
			return ParameterList.ToXmlString(this.parameters);
		}
		
		// ------------------------------
		// IParameterList methods
		// ------------------------------
		public int GetCount()
		{
			return this.parameters.Count;
		}

		[return : MarshalAs(UnmanagedType.U1)]
		public bool Exists(String key)
		{
			return this.parameters.Contains(key);
		}

		/// <summary>
		/// A missing key and a key whose value is empty both return "", so use Exists to tell them
		/// apart.
		/// </summary>
		public String GetParameter(String key)
		{
			Parameter parameter = this.parameters.Get(key);
			if(parameter != null)
				return parameter.Value;
			return "";
		}

		/// <summary>
		/// Only existing keys are updated; for example, SetParameter("x","1") on a list without "x"
		/// returns false and adds nothing.
		/// </summary>
		[return : MarshalAs(UnmanagedType.U1)]
		public bool SetParameter(String key, String value)
		{
			if(this.parameters.Contains(key))
			{
				this.parameters.Set(key,value);
				return true;
			}
			return false;
		}

		public String GetKeyAt(int i)
		{
			Parameter p = this.parameters[i];
			if(p != null)
				return p.Name;

			return null;
		}

		public String GetValueAt(int i)
		{
			Parameter p = this.parameters[i];
			if(p != null)
				return p.Value;

			return null;
		}
		public String ExecuteXML(String xml)
		{
			return this.parameters.ExecuteXml(xml );
		}
		// ------------------------------
		// CSParameterList methods
		// ------------------------------
		public Parameter GetItem(String name)
		{
			return this.parameters.Get(name);
		}

		public void AddItem(Parameter item)
		{
			this.parameters.Add(item);
		}
		
		public void AddRange(ParameterList list)
		{
			this.parameters.AddRange(list);
		}

		public void SetRange(ParameterList list)
		{
			this.parameters.SetRange(list);
		}
        public void RemoveRange(System.Collections.Generic.List<String> strarray)
        {
            this.parameters.RemoveRange(strarray);
        }

		public void RemoveRange(ParameterList list)
		{
			this.parameters.RemoveRange(list);
		}

		public ParameterList GetRange(System.Collections.Generic.List<String> strarray)
		{
			return this.parameters.GetRange(strarray);
		}
		
		/// <summary>
		/// The passed list is kept as given, and the old list is disposed if it is disposable, so
		/// any reference still held to the old list then points to a disposed object.
		/// </summary>
		public void SetParameterList(ParameterList parameters)
		{
			ParameterList	oldpars  = this.parameters;
			this.parameters	= parameters;

			IDisposable oldObj = oldpars as IDisposable;
			if(oldObj != null)
				oldObj.Dispose();
		}

		#endregion
		
		
		#region IDisposable implementation
        /// <summary>
        /// Disposes whichever list is held at that moment, including one passed in through
        /// SetParameterList.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Release procedure
                // Dispose of any dependent objects
                IDisposable parameterListObj = this.parameters as IDisposable;

                if (parameterListObj != null)
                    parameterListObj.Dispose();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

		#endregion
	}

	/// <summary>
	/// Holds one Parameter, and its name and value accessors read and write that Parameter
	/// directly.
	/// </summary>
	internal class LyricParameter : IDisposable
	{
		#region member variables
		private Parameter lParameter;
		#endregion
		#region constructors
		public LyricParameter(String name, String value)
		{
			this.lParameter = new Parameter(name,value);
		}
		public LyricParameter()
		{
			this.lParameter = new Parameter();
		}
		#endregion
		#region IParameter implementation public
		public String GetName()
		{
			return this.lParameter.Name;
		}
		public void SetName(String name)
		{
			this.lParameter.Name = name;
		}
		public String GetValue()
		{
			return this.lParameter.Value;
		}
		public void SetValue(String value)
		{
			this.lParameter.Value = value;
		}
		#endregion

		// ------------------------------
		// CSParameter methods
		// ------------------------------
		public Parameter GetItem()
		{
			return this.lParameter;
		}
		/// <summary>
		/// Swaps in the new Parameter and then disposes the previous one if it is disposable.
		/// </summary>
		public void SetItem(Parameter parameter)
		{
			Parameter	oldParameter = this.lParameter;
			this.lParameter	= parameter;

			IDisposable oldObj = oldParameter as IDisposable;
			if(oldObj != null)
				oldObj.Dispose();
		}

		#region IDisposable implementation

		/// <summary>
		/// Does nothing, so the held Parameter is not disposed along with this wrapper.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		#endregion
	}
}
