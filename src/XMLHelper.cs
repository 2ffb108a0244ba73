/*
 * Reads the Renascencecaradia module's rc_items XML and collects the id attribute of every Item
 * and CraftedItem element, for the shop to match market items against. The list is built once for
 * each XMLHelper instance, in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using TaleWorlds.Library;
using TaleWorlds.ModuleManager;

namespace RestoreLordTroops
{
    public class XMLHelper
    {
        public List<string> ItemIdList;

        public XMLHelper()
        {
            ItemIdList = ExtractItemIds(ModuleHelper.GetXmlPath("Renascencecaradia","rc_items"));
        }

        private static List<string> ExtractItemIds(string filePath)
        {
            List<string> itemIds = new List<string>();

            try
            {
                XmlDocument doc = new XmlDocument();
                // A file that is missing or isn't valid XML throws here; the catch then shows the
                // message, and the empty list is returned.
                doc.Load(filePath);

                itemIds.AddRange(GetIdsFromElements(doc, "Item"));
                itemIds.AddRange(GetIdsFromElements(doc, "CraftedItem"));
            }
            catch (Exception e)
            {
                InformationManager.DisplayMessage(new InformationMessage($"Error reading XML file: {e.Message}"));
            }

            return itemIds;
        }

        private static IEnumerable<string> GetIdsFromElements(XmlDocument doc, string elementName)
        {
            List<string> ids = new List<string>();

            // The // XPath matches elements at any depth, not only under the root; elements
            // without an id are skipped and duplicate ids are kept.
            XmlNodeList nodeList = doc.DocumentElement.SelectNodes($"//{elementName}");
            foreach (XmlNode node in nodeList)
            {
                XmlAttribute idAttr = node.Attributes["id"];
                if (idAttr != null)
                {
                    ids.Add(idAttr.Value);
                }
            }

            return ids;
        }
    }
}
