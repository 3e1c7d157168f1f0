/*
 * Turns a JSON object string into XML text. The top-level object becomes a Root element, each
 * property becomes a child element named after it, each array entry becomes an Item child, and
 * each scalar becomes the text of its element, all built by one recursive method.
 */
using Newtonsoft.Json.Linq;
using System.Xml.Linq;

namespace NFeGarlerex.Ferramentas
{
    internal class ConverteJsonParaXml
    {
        public static string ConverterJsonParaXml(string json)
        {
           
            return JsonToXml(JObject.Parse(json), "Root").ToString();
        }

        private static XElement JsonToXml(object token, string name)
        {
            if (token is JObject)
            {
                XElement element = new XElement(name);
                foreach (JProperty property in ((JObject)token).Properties())
                {
                    // A property name that is not a valid XML name makes the XElement constructor
                    // throw.
                    element.Add(JsonToXml(property.Value, property.Name));
                }
                return element;
            }
            else if (token is JArray)
            {
                XElement element = new XElement(name);
                foreach (JToken childToken in (JArray)token)
                {
                    element.Add(JsonToXml(childToken, "Item"));
                }
                return element;
            }
            else
            {
                // Any other token is written through ToString as the element's text.
                return new XElement(name, token.ToString());
            }
        }

    }
}
