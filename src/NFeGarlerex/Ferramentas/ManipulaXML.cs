using System;
using System.Xml;
using System.Xml.Schema;
using System.IO;

namespace NFeGarlerex.Ferramentas
{
    /// <summary>
    /// Small XML helpers on XmlDocument; malformed XML throws from LoadXml.
    /// </summary>
    internal class ManipulaXML
    {
        /// <summary>
        /// Busca o conteúdo de uma tag cujo pai tenha o nome informado
        /// </summary>
        internal static string BuscaConteudoTag(string XML, string nomeTag, string nomePaiTag)
        {
            string paiTag = "";
            string conteudoTag = "";
            var doc = new XmlDocument();
            doc.PreserveWhitespace = true; // PARA PRESERVAR SEMPRE OS ESPAÇOS EM BRANCO AO SE MANIPULAR O DOCUMENTO

            doc.LoadXml(XML);

            XmlNodeList lista = doc.GetElementsByTagName(nomeTag);

            foreach (XmlNode nodo in lista)
            {
                paiTag = nodo.ParentNode.Name;
                // An empty element has no LastChild, so its content is "".
                conteudoTag = nodo.LastChild?.InnerText ?? "";
                if (nomeTag == nodo.Name && nomePaiTag == paiTag)
                    return conteudoTag;
            }
            return "";
        }

        /// <summary>
        /// Validates the XML string against a single schema file and namespace; the first error
        /// stops the load and is returned with its line and position.
        /// </summary>
        internal static bool ValidaXMLSchema(string pathSchemas, string namespaceXml, string Xml, out string msgRetorno, out int cStat)
        {
            msgRetorno = "XML válido!";
            cStat = 0;
            try
            {
                //Ler o XML
                XmlReaderSettings configLeitura = new XmlReaderSettings();

                //Namespace
                configLeitura.Schemas.Add(namespaceXml, pathSchemas);

                configLeitura.ValidationType = ValidationType.Schema;

                XmlSchemaSet schemaSet = new XmlSchemaSet();
                schemaSet.Add(namespaceXml, pathSchemas);

                // Validation happens while reading; the schema set added to xmldoc does not
                // trigger validation by itself.
                XmlReader leitorXml = XmlReader.Create(new StringReader(Xml), configLeitura);

                XmlDocument xmldoc = new XmlDocument();

                xmldoc.Schemas.Add(schemaSet);
                xmldoc.Load(leitorXml);


            }
            catch (XmlSchemaValidationException ex)
            {
                // Se o erro ocorreu durante o carregamento, LinePosition e LineNumber
                // retornam as coordenadas no documento xml carregado.

                // Usa as coordenadas do XMLSchemaException pra mostrar a posição e linha de erro
                msgRetorno = string.Format("{0} (linha {1} posição {2}).", ex.Message, ex.LineNumber, ex.LinePosition);
                cStat = (int)Ferramentas.ErrosMessagens.CodigoErros.ErroValidandoXML;
                return false;
            }
            catch (Exception ex)
            {
                msgRetorno = ex.Message;
                cStat = (int)Ferramentas.ErrosMessagens.CodigoErros.ErroValidandoXML;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the inner text of the last child of the first tagInicioXml element, or an empty
        /// string when the tag is absent or empty.
        /// </summary>
        internal static string RemoveEnvelope(string XML, string tagInicioXml)
        {
            var doc = new XmlDocument();
            doc.LoadXml(XML);
            XmlNodeList lista = doc.GetElementsByTagName(tagInicioXml);
            string resultado = "";
            if (lista.Count > 0)
            {
                resultado = lista.Item(0).LastChild?.InnerText ?? "";
            }
            return resultado;
        }

    }
}
