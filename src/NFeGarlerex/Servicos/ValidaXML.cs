/*
 * Validates an XML file through NFe_Util_2G. The path is checked locally, the file is read, and
 * its text and the XML type code go to the utility, whose result becomes cStat and whose error
 * list and count fill the outputs. A false return means the local check failed and the utility was
 * never called.
 */
using System;
using System.IO;

namespace NFeGarlerex.Servicos
{
    internal class ValidaXML
    {
        internal bool ValidarXML(int tipoXML, string arquivoPath, out string msgResultado, out int cStat, out string errosXML,
            out int qtdeErros)
        {
            arquivoPath = arquivoPath.Trim();

            msgResultado = "";
            errosXML = "";
            qtdeErros = 0;
            cStat = 0;
            if (!ValidarValidarXML(ref msgResultado, arquivoPath))
                return false;

            string conteudoXML = File.ReadAllText(arquivoPath);

            var util = new NFe_Util_2G.Util();
            cStat = util.ValidaXML(conteudoXML, tipoXML, ref msgResultado, ref qtdeErros, ref errosXML);
            return true;
        }

        /// <summary>
        /// Rejects a missing directory, a missing .XML suffix, or a file that does not exist (an
        /// empty path included).
        /// </summary>
        private bool ValidarValidarXML(ref string msgResultado, string arquivoPath)
        {
            // An empty path skips these checks and fails at the existence test below. A bare name
            // such as nota.xml has an empty directory part, and Directory.Exists of an empty
            // string is false, so such a name is rejected.
            if (!string.IsNullOrEmpty(arquivoPath))
            {
                if (!Directory.Exists(Path.GetDirectoryName(arquivoPath)))
                {
                    msgResultado = "NFeValidaXML: local informado no parâmetro sXMLNFeAssinado não é válido (" + arquivoPath + ").";
                    return false;
                }

                if (!arquivoPath.ToUpper().EndsWith(".XML"))
                {
                    msgResultado = "NFeValidaXML: local informado no parâmetro sXMLNFeAssinado não é válido (" + arquivoPath + ").";
                    return false;
                }
            }
            if (!File.Exists(arquivoPath))
            {
                msgResultado = "NFeValidaXML: arquivo '" + arquivoPath + "' não localizado!";
                return false;
            }
            return true;
        }
    }//fim class
}//fim namespace
