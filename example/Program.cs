/*
 * Builds an inventory whose stock is an XML-serializable dictionary, writes it to a temporary file
 * with tab indentation, prints the raw XML, reads the file back into a new object, prints its
 * warehouse and every stock entry, then deletes the file.
 */
using System;
using System.IO;
using Aldario.Common.XmlUtilities;

namespace Example
{
    public class Inventory
    {
        public string Warehouse;
        public XmlDictionary<string, int> Stock;
    }

    public static class Program
    {
        public static void Main()
        {
            var inventory = new Inventory
            {
                Warehouse = "North",
                Stock = new XmlDictionary<string, int> { { "bolt", 120 }, { "nut", 75 } }
            };

            // One path serves the write, the read and the delete, so the read sees exactly what
            // was just written.
            string path = Path.Combine(Path.GetTempPath(), "inventory.xml");
            XmlDeSerializer.XMLSerializeToFileUsingTabsForIndentation(path, inventory);
            Console.WriteLine(File.ReadAllText(path));

            Inventory readBack = XmlDeSerializer.XMLDeserializeFile<Inventory>(path);
            Console.WriteLine("Warehouse: " + readBack.Warehouse);
            foreach (var item in readBack.Stock)
                Console.WriteLine(item.Key + ": " + item.Value);
            File.Delete(path);
        }
    }
}
