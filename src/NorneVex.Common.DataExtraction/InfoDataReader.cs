/*
 * Reads an XML element tree into named readers and leaf parameters. Each direct child carrying
 * both LogicName and VisibleName becomes a nested reader, built recursively; any other child
 * becomes a parameter with a name, optional unit and string value. Static helpers pick InfoData
 * descendants by xsi:type, and the result is then queried by parameter name or by sub-reader
 * LogicName.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Globalization;

namespace NorneVex.Common.DataExtraction
{
    public class InfoDataReader
    {
        public class InfoDataParameter
        {
            public string Name { get; private set; }
            public string Unit { get; private set; }
            public string Value { get; private set; }

            /// <summary>
            /// Parses with the invariant culture and NumberStyles.Any, so "1,234.5" gives 1234.5
            /// whatever the thread culture; an unparsable or null Value yields NaN instead of
            /// throwing.
            /// </summary>
            public double ValueAsDouble
            {
                get
                {
                    double output;
                    if (Double.TryParse(Value, NumberStyles.Any, 
                        CultureInfo.InvariantCulture, out output))
                    {
                        return output;
                    }
                    return Double.NaN;
                }
            }

            /// <summary>
            /// The name is the full element name, so a namespaced element reads as
            /// "{namespace}local". With a Unit attribute the Value attribute must also exist;
            /// otherwise the value is the element's text, including the text of any nested
            /// elements.
            /// </summary>
            public static InfoDataParameter CreateFromNode(XElement el)
            {
                var idp = new InfoDataParameter();
                idp.Name = el.Name.ToString();
                if (el.Attribute("Unit") != null)
                {
                    idp.Unit = el.Attribute("Unit").Value;
                    idp.Value = el.Attribute("Value").Value;
                }
                else
                {
                    idp.Value = el.Value;
                }
                return idp;
            }

            public override string ToString()
            {
                string output = (Name == null ? "[NO NAME]" : Name);
                output += ":";
                output += (Value == null ? "[No Value]" : Value);
                return output;
            }
        }

        public static InfoDataReader InitFromNode(XElement parent)
        {
            var idr = new InfoDataReader();
            idr.Init(parent);
            return idr;
        }

        public static IEnumerable<XElement> GetInfoDataChildrenOfType(XElement parent, string childName)
        {
            // Matches xsi:type to childName by exact string over InfoData descendants at any
            // depth; each of them must carry xsi:type, or Value throws when the query is
            // enumerated.
            XName xmlTypeName = XName.Get("type", "http://www.w3.org/2001/XMLSchema-instance");
            return from el in parent.Descendants("InfoData")
                   where el.Attribute(xmlTypeName).Value == childName
                   select el;
        }

        public static XElement GetSingleInfoDataChildOfType(XElement parent, string childName)
        {
            var it = GetInfoDataChildrenOfType(parent, childName);
            if (it.Count() == 0)
                return null;
            return it.First();
        }

        /// <summary>
        /// Wraps the first match in document order, or returns null when none match; the match
        /// needs CanInit's two attributes or Init throws.
        /// </summary>
        public static InfoDataReader InitFromChildNodeAndType(XElement parent, string childName)
        {
            var it = GetInfoDataChildrenOfType(parent, childName);
            if (it.Count() == 0)
                return null;
            return InfoDataReader.InitFromNode(it.First());
        }

        private XElement Parent { get; set; }
        public string LogicName { get; private set; }
        public string VisibleName { get; private set; }

        public IEnumerable<InfoDataParameter> Children { get; private set; }
        public IEnumerable<InfoDataReader> SubReaders { get; private set; }

        /// <summary>
        /// Returns the first parameter with that element name, or null when none has it.
        /// </summary>
        public InfoDataParameter Parameter(string parameterName)
        {
            return Children.FirstOrDefault(idp => idp.Name == parameterName);
        }

        public InfoDataReader SubNode(string parameterName)
        {
            return SubReaders.FirstOrDefault(idp => idp.LogicName == parameterName);
        }

        /// <summary>
        /// A missing parameter gives an empty string, the same as a parameter whose value is empty.
        /// </summary>
        public string ParameterAsString(string parameterName)
        {
            var param = this.Parameter(parameterName);
            if (param != null)
                return param.Value;
            return string.Empty;
        }

        /// <summary>
        /// Gives LogicName and the parameter names, e.g. "Drive(Speed, Torque)", without
        /// sub-readers; the null check covers an instance from the default constructor that was
        /// never initialised.
        /// </summary>
        public override string ToString()
        {
            string output = LogicName != null ? LogicName : "[no name]";
            output += "(";
            bool isFirst = true;
            if (Children != null)
            {
                foreach (var kvp in Children)
                {
                    output += (isFirst ? kvp.Name : ", " + kvp.Name);
                    isFirst = false;
                }
            }
            output += ")";
            return output;
        }

        public static bool CanInit(XElement parent)
        {
            if (parent == null)
                return false;

            if (parent.Attribute("LogicName") == null)
                return false;

            if (parent.Attribute("VisibleName") == null)
                return false;

            return true;
        }

        /// <summary>
        /// The lists are published through SubReaders and Children before being filled, so the
        /// properties expose the very lists the loop appends to. Both attributes are read
        /// unchecked, so the element must pass CanInit.
        /// </summary>
        protected void Init(XElement parent)
        {
            this.Parent = parent;

            var parameters = new List<InfoDataParameter>();
            var subReaders = new List<InfoDataReader>();

            this.SubReaders = subReaders;
            this.Children = parameters;
            this.LogicName = parent.Attribute("LogicName").Value;
            this.VisibleName = parent.Attribute("VisibleName").Value;

            foreach (var n in parent.Elements())
            {
                if (InfoDataReader.CanInit(n))
                {
                    subReaders.Add(InitFromNode(n));
                }
                else
                {
                    parameters.Add(InfoDataReader.InfoDataParameter.CreateFromNode(n));
                }
            }
        }
    }
}
