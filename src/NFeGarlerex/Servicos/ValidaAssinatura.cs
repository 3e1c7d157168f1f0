/*
 * Checks an XML signature through NFe_Util_2G and accepts either the XML text itself or a path
 * ending in .xml. A local check first confirms that the input is present and that a named file
 * exists. A path is then replaced by the file's contents, and the utility fills in the certificate
 * details and the status code.
 */
using System;
using System.IO;

namespace NFeGarlerex.Servicos
{
    internal class ValidaAssinatura
    {
        internal bool ValidarAssinatura(string XML, out string msgResultado, out string titular, out string CNPJ, out string nroSerie,
            out string emissor, out string inicioValidade, out string fimValidade, out int cStat)
        {
            // retirar espaços em branco.
            XML = XML.Trim();

            msgResultado = "";
            titular = "";
            CNPJ = "";
            nroSerie = "";
            emissor = "";
            inicioValidade = "";
            fimValidade = "";
            cStat = 0;

            // The local check returns true on failure, and ValidarAssinatura then returns false
            // with the error status.
            if (ValidarValidarAssinatura(ref msgResultado, XML, out cStat))
                return false;


            if (XML.ToUpper().EndsWith(".XML"))
            {
                //Carregar o XML de um caminho de arquivo.
                XML = File.ReadAllText(XML);
            }

            var util = new NFe_Util_2G.Util();
            cStat = util.ValidaAssinatura(XML, ref msgResultado, ref titular, ref CNPJ, ref nroSerie, ref emissor,
                ref inicioValidade, ref fimValidade);

            // True only means the utility was called; its verdict is in cStat and msgResultado.
            return true;
        }

        private bool ValidarValidarAssinatura(ref string msgResultado, string XML, out int cStat)
        {

            if (string.IsNullOrEmpty(XML))
            {
                msgResultado = "NFeValidaAssinatura: o parâmetro sXML não foi informado!";
                cStat = (int)Ferramentas.ErrosMessagens.CodigoErros.ErroValidandoXML;
                return true;
            }

            // The suffix test ignores case, so nota.XML and nota.xml are both treated as paths.
            if (XML.ToUpper().EndsWith(".XML"))
            {
                if (!File.Exists(XML))
                {
                    msgResultado = "NFeValidaAssinatura: o caminho '" + XML + "' informado não foi localizado. Verifique se o caminho é válido!";
                    cStat = (int)Ferramentas.ErrosMessagens.CodigoErros.ErroValidandoXML;
                    return true;
                }
            }
            cStat = 0;
            return false;
        }

    }//fim class
}//fim namespace
