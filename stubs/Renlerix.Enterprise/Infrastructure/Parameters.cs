// Stand-in for the maker's framework library (Renlerix.Enterprise): named parameters and their
// lists, with their XML text.
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Renlerix.Enterprise.Infrastructure.GenericDictionary;

namespace Renlerix.Enterprise.Infrastructure.Parameters
{
    public class Parameter
    {
        public Parameter()
        {
        }

        public Parameter(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; set; }

        public string Value { get; set; }
    }

    /// <summary>An ordered list of parameters whose names are unique and case-sensitive.</summary>
    public class ParameterList : KeyedList<string, Parameter>
    {
        public ParameterList() : base(parameter => parameter.Name)
        {
        }

        /// <summary>Adds the parameter, or replaces the value of the one of that name.</summary>
        public void Add(Parameter parameter)
        {
            Parameter existing = Get(parameter.Name);
            if (existing != null)
                existing.Value = parameter.Value;
            else
                Append(parameter);
        }

        public void Set(string name, string value)
        {
            Parameter existing = Get(name);
            if (existing != null)
                existing.Value = value;
        }

        public void AddRange(ParameterList list)
        {
            foreach (Parameter parameter in list)
                Add(new Parameter(parameter.Name, parameter.Value));
        }

        /// <summary>Sets the values of the names this list has; other names are ignored.</summary>
        public void SetRange(ParameterList list)
        {
            foreach (Parameter parameter in list)
                Set(parameter.Name, parameter.Value);
        }

        public void RemoveRange(List<string> names)
        {
            foreach (string name in names)
                Remove(name);
        }

        public void RemoveRange(ParameterList list)
        {
            RemoveRange(list.Select(parameter => parameter.Name).ToList());
        }

        /// <summary>A new list holding copies of the named parameters that this list has.</summary>
        public ParameterList GetRange(List<string> names)
        {
            ParameterList range = new ParameterList();
            foreach (string name in names)
            {
                Parameter parameter = Get(name);
                if (parameter != null)
                    range.Add(new Parameter(parameter.Name, parameter.Value));
            }
            return range;
        }

        /// <summary>Sets the values of the given parameters that this list has and returns their XML.</summary>
        public string ExecuteXml(string xml)
        {
            ParameterList given = FromXmlString(xml);
            ParameterList done = new ParameterList();
            if (given != null)
            {
                SetRange(given);
                done = GetRange(given.Select(parameter => parameter.Name).ToList());
            }
            return ToXmlString(done);
        }

        public static string ToXmlString(ParameterList list)
        {
            return new XElement("Parameters", list.Select(parameter => new XElement("Parameter",
                new XAttribute("Name", parameter.Name ?? ""), new XAttribute("Value", parameter.Value ?? "")))).ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>Null for another root element; text that is not XML throws XmlException.</summary>
        public static ParameterList FromXmlString(string xml)
        {
            XElement root = XElement.Parse(xml);
            if (root.Name != "Parameters")
                return null;
            ParameterList list = new ParameterList();
            foreach (XElement element in root.Elements("Parameter"))
                list.Add(new Parameter((string)element.Attribute("Name"), (string)element.Attribute("Value") ?? ""));
            return list;
        }
    }
}
