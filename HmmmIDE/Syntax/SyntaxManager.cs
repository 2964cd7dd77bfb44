/*
 * Loads command metadata from an embedded XML resource into three static dictionaries keyed by
 * command name. Load must run before MethodManager or Simulator read CommandRegex. The reader
 * remembers the last element name and assigns each text node to the field of that name. A Syntax
 * text node commits the entry, so in each command Name, Description and Usage must come before
 * Syntax.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;

namespace HmmmIDE.Syntax
{
    public class SyntaxManager
    {
        public static Dictionary<string, string> CommandDescription;
        public static Dictionary<string, string> CommandUsage;
        public static Dictionary<string, string> CommandRegex;
        public static void Load()
        {
            CommandDescription=new Dictionary<string, string>();
            CommandUsage= new Dictionary<string, string>();
            CommandRegex=new Dictionary<string, string>();
            string name="";
            string description="";
            string usage="";
            string syntax="";
            string currentReadInfo="";
            using (Stream stream=Assembly.GetExecutingAssembly().GetManifestResourceStream("HmmmIDE.Syntax.Command.xml"))
            { 
                XmlTextReader xmlTextReader = new XmlTextReader(stream);
                // Leaving the resolver null stops the reader from resolving external entities or
                // DTDs.
                xmlTextReader.XmlResolver = null;
                while (xmlTextReader.Read())
                {
                    if (xmlTextReader.NodeType == XmlNodeType.Element)
                    {
                        currentReadInfo = xmlTextReader.Name;
                    }
                    else if (xmlTextReader.NodeType == XmlNodeType.Text)
                    {
                        // An empty element yields no text node, so its field keeps the previous
                        // command's value.
                        if (currentReadInfo == "Name")
                        {
                            name = xmlTextReader.Value;
                        }
                        else if (currentReadInfo == "Description")
                        {
                            description = xmlTextReader.Value;
                        }
                        else if (currentReadInfo == "Usage")
                        {
                            usage = xmlTextReader.Value;
                        }
                        else if (currentReadInfo == "Syntax")
                        {
                            syntax = xmlTextReader.Value;
                            // A duplicate command name makes Add throw ArgumentException.
                            CommandDescription.Add(name, description);
                            CommandUsage.Add(name, usage);
                            CommandRegex.Add(name, syntax);
                        }
                    }
                }
            }
           
           
        }
    }
}
