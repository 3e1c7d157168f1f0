/*
 * Queries the GNRE configuration for a UF and revenue code. It checks the licence without a
 * licensee CNPJ, runs the validator (true means valid) and resolves a certificate name when blank.
 * It then runs the query through Util, whose returned text becomes msgRetWS, and can save that
 * text to a given .xml file. After the licence and validation pass, the method returns true
 * regardless of cStat.
 */
using System;
using NFe_Util_2G;
using NFeGarlerex.Ferramentas;
using System.IO;

namespace NFeGarlerex.Servicos
{
    class ConsultaConfigGNRE
    {
        /// <summary>
        /// The optional last argument defaults to "", which disables saving the reply. Unlike the
        /// sibling services, the inputs here are not trimmed.
        /// </summary>
        internal bool ConsultarConfigGNRE(int tipoAmbiente, string nomeCertificado, string versao, string licenca, out string msgDados, out string msgRetWS, string UF, string CodReceita, out int cStat, out string msgResultado, string proxy, string usuario, string senha, string nomeCompletoArqRetornoXML = "")
        {
            msgDados = "";
            msgResultado = "";
            msgRetWS = "";
            cStat = 0;

            // There is no licensee CNPJ here: environment 2 passes, any other is refused.
            if (!ValidaLicenca.ValidarLicenca(licenca, tipoAmbiente, ValidaLicenca.Produto.NFeLibrary, out msgResultado, out cStat, true, ""))
            {
                return false;
            }

            // The licence message is kept only if validation passes; a validation failure
            // overwrites msgResultado with its own reason.
            if (!this.ValidarConsultarConfigGNRE(ref msgResultado, versao, tipoAmbiente, UF, CodReceita, nomeCompletoArqRetornoXML))
            {
                return false;
            }

            Util util = new Util();
            if (String.IsNullOrEmpty(nomeCertificado))
            {
                if (util.PegaNomeCertificado(ref nomeCertificado, ref msgResultado) > 5402)
                {
                    return false;
                }
            }

            // The reply text returned by Util is both the msgRetWS output and the content saved to
            // disk below.
            msgRetWS = util.ConsultaConfigGNRE(tipoAmbiente, nomeCertificado, versao, ref msgDados, UF, CodReceita, ref cStat, ref msgResultado, proxy, usuario, senha);

            if (nomeCompletoArqRetornoXML != "")
            {
                string msgRetorno = "";
                if (!ManipulaArquivos.GravarArquivo(out msgRetorno, msgRetWS, nomeCompletoArqRetornoXML))
                {
                    // A failed save is appended after a "|" and does not change the return value.
                    msgResultado = msgResultado.Trim() + "|" + msgRetorno;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns false on the first failed check with msgResultado set, and true when all pass.
        /// CodReceita is not checked.
        /// </summary>
        private bool ValidarConsultarConfigGNRE(ref string msgResultado, string versao, int tipoAmbiente, string UF, string CodReceita, string nomeCompletoArqRetornoXML)
        {

            if (String.IsNullOrEmpty(versao))
            {
                msgResultado = "ConsultarConfigGNRE: obrigatório informar a versão.";
                return false;
            }


            if (tipoAmbiente < 1 || tipoAmbiente > 2)
            {
                msgResultado = "ConsultarConfigGNRE: o tipo de ambiente informado não é válido! Os valores possíveis são:\n1-Produção ou 2-Homologação.";
                return false;
            }

            if (String.IsNullOrEmpty(UF))
            {
                msgResultado = "ConsultarConfigGNRE: obrigatório informar a UF.";
                return false;
            }

            if (!String.IsNullOrEmpty(nomeCompletoArqRetornoXML))
            {
                // The comparison ignores case, so "ret.XML" is accepted as well as "ret.xml".
                if(!nomeCompletoArqRetornoXML.EndsWith(".xml", StringComparison.CurrentCultureIgnoreCase))
                {
                    msgResultado = "BuscarGNRE: o nome do arquivo informado não é válido (" + nomeCompletoArqRetornoXML + ")! Deve se informado o caminho completo utilizando a terminação \".xml\".";
                    return false;
                }

                // Only the folder part of the file name must already exist; the file itself is
                // created later.
                if (!Directory.Exists(Path.GetDirectoryName(nomeCompletoArqRetornoXML)))
                {
                    msgResultado = "BuscarGNRE: o diretório informado não é válido!";
                    return false;
                }
            }

            return true;
        }

    }
}
