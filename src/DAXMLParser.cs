using System;
using System.IO;
using System.Xml;

namespace DAModder
{
    /// <summary>
    /// Reads a mod's details from a Manifest.xml, or from the game's Settings\AddIns.xml or
    /// DAModder.xml list: Manifest[Type] > AddInsList > AddInItem[UID] > Title, Description, URL,
    /// Publisher (DefaultText attributes) and Version (element text).
    /// </summary>
    class DAXMLParser
    {
        /// <summary>
        /// With an empty mod.UID the first AddInItem is taken and its UID kept; otherwise only the
        /// AddInItem whose UID equals mod.UID is read. Errors are reported through mod.HasError.
        /// </summary>
        public void ReadModDetails(String sFile, DAModDetails mod)
        {
            DALog.TraceIn("DAXMLParser.ReadModDetails", "File=" + sFile + ", UID=" + mod.UID);
            XmlDocument doc = new XmlDocument();
            try
            {
                doc.Load(sFile);
            }
            catch (Exception e) when (e is IOException || e is XmlException)
            {
                mod.HasError = true;
                mod.Error = "Could not read mod details from " + sFile + ": " + e.Message;
                DALog.TraceOut("DAXMLParser.ReadModDetails", mod.Error);
                return;
            }

            XmlElement root = doc.DocumentElement;
            if (root.Name == "Manifest" && root.HasAttribute("Type"))
                mod.ModType = root.GetAttribute("Type");

            foreach (XmlElement item in root.GetElementsByTagName("AddInItem"))
            {
                String sUID = item.Attributes.Count > 0 ? item.Attributes[0].Value : "";
                if (mod.UID != "" && sUID != mod.UID)
                    continue;

                mod.UID = sUID;
                foreach (XmlNode node in item.ChildNodes)
                {
                    XmlElement child = node as XmlElement;
                    if (child == null)
                        continue;
                    switch (child.Name)
                    {
                        case "Title": mod.Name = child.GetAttribute("DefaultText"); break;
                        case "Description": mod.Description = child.GetAttribute("DefaultText"); break;
                        case "URL": mod.URL = child.GetAttribute("DefaultText"); break;
                        case "Publisher": mod.Publisher = child.GetAttribute("DefaultText"); break;
                        case "Version": mod.Version = child.InnerText; break;
                    }
                }
                break;
            }
            DALog.TraceOut("DAXMLParser.ReadModDetails", "UID=" + mod.UID);
        }
    }
}
