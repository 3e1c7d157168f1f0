/*
 * Sends a recipient-manifestation event for one NF-e key through EnviaManDest2 of
 * NFe_Util_2G.Util. It can also save both the reply and the request XML. EnviarManDest trims the
 * inputs, normalizes the author's CNPJ/CPF and validates with ValidarEnviarManDest. It picks a
 * certificate when none is named, checks the license against the author document and sends the
 * event. The protocol number and timestamp come back in one string joined by '|'.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using NFe_Util_2G;
using NFeGarlerex.Ferramentas;
using static NFeGarlerex.Ferramentas.TrataDados;
using static NFeGarlerex.Ferramentas.ValidaLicenca;
using static NFeGarlerex.Ferramentas.ManipulaArquivos;

namespace NFeGarlerex.Servicos
{
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    internal class EnviaManDest
    {
        internal bool EnviarManDest(string siglaWS, int tpAmb, string nmCertif, out string msgDados, out string msgRetWS, out string msgResul, string chNFe, string CNPJAutor, string dhEvent, string tpEvent, string justific, out string numProtDhProt, out string XMLRet, out string msgRetGrav, out int statusGrav, out int cStat,string versao, string proxy, string usu, string pw, string lic,string arqXMLRet, string arqXMLPed, int seqEvent)
        {
            siglaWS = siglaWS.Trim();
            nmCertif = nmCertif.Trim();
            versao = versao.Trim();
            chNFe = chNFe.Trim();
            arqXMLRet = arqXMLRet.Trim();
            arqXMLPed = arqXMLPed.Trim();
            CNPJAutor = TratarCNPJCPF(CNPJAutor);
            dhEvent = dhEvent.Trim();
            tpEvent = tpEvent.Trim();
            justific = justific.Trim();
            proxy = proxy.Trim();
            usu = usu.Trim();
            pw = pw.Trim();
            lic = lic.Trim();

            cStat = 0;
            msgDados = "";
            msgRetWS = "";
            msgResul = "";
            msgRetGrav = "";
            statusGrav = 0;
            XMLRet = "";
            numProtDhProt = "";
            string numProt = "";
            string dataHoraProt = "";
            Util Biblioteca = new Util();

            // True means a check failed; cStat then holds the validator's code.
            if (ValidarEnviarManDest("NFeEnviaManDest:", ref msgResul, siglaWS, versao, tpAmb, chNFe, CNPJAutor, tpEvent, justific, arqXMLRet, arqXMLPed, out cStat, seqEvent))
                return false;

            if (string.IsNullOrEmpty(nmCertif))
            {
                // With no certificate name the library selects one. Its return code stays in
                // cStat, and a value above 5402 ends the call with the library's message.
                cStat = Biblioteca.PegaNomeCertificado(ref nmCertif, ref msgResul);
                if (cStat > 5402)
                    return false;
            }

            // The license call overwrites cStat and msgResul, so a certificate code of 5402 or
            // less does not survive this point.
            if (!ValidaLicenca.ValidarLicenca(lic, tpAmb, Produto.NFeLibrary, out msgResul, out cStat, exibirErro: true, CNPJAutor))
            {
                msgResul = "NFeEnviaManDest: " + msgResul;
                return false;
            }

            // Validation limited tpEvent to the strings '0' to '3', so int.Parse always succeeds
            // here and the library receives the event type as a number.
            XMLRet = Biblioteca.EnviaManDest2(siglaWS, tpAmb, nmCertif, versao, ref msgDados, ref msgRetWS, ref cStat, ref msgResul, chNFe, CNPJAutor, dhEvent, int.Parse(tpEvent), seqEvent, justific, ref numProt, ref dataHoraProt, proxy, usu, pw, lic);
            // Both parts are joined even when empty, so an empty protocol and empty time give just
            // '|'.
            numProtDhProt = numProt + "|" + dataHoraProt;

            // Files are written only for status 135 or 136; any other code leaves both files
            // untouched.
            if (cStat == 135 || cStat == 136)
            {
                // An empty path skips that file. A failed reply write sets -12, replaces
                // GravarArquivo's message with a fixed one and returns before the request is
                // written.
                if (arqXMLRet != "" && !GravarArquivo(out msgRetGrav, XMLRet, arqXMLRet))
                {
                    statusGrav = -12;
                    msgRetGrav = "Erro ao carregar dados do retorno.";
                    return true;
                }
                // The request saved is msgDados as returned by the library. A failed write sets
                // -14 and also replaces the message.
                if (arqXMLPed != "" && !GravarArquivo(out msgRetGrav, msgDados, arqXMLPed))
                {
                    statusGrav = -14;
                    msgRetGrav = "Erro ao gravar XML com os dados da solicitação.";
                    return true;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns true with msgResultado set at the first failed check. Order: siglaWS (-3),
        /// version (0), environment 1 or 2 (-4), key of 44 characters (-5), author document (-6),
        /// event type '0' to '3' (-8), justification of at least 15 characters for type '3' (-9).
        /// Then the existing directory of each non-empty output path, and a sequence of 1 or 2 (all
        /// 0).
        /// </summary>
        private bool ValidarEnviarManDest(string NOME_FUNCAO, ref string msgResultado, string siglaWS, string versao, int tipoAmbiente, string chaveNFe, string CNPJAutor, string tpEvento, string justificativa, string arquivoXMLRet, string arquivoXMLPedido, out int cStat, int seqEvento)
        {
            cStat = 0;
            if (string.IsNullOrEmpty(siglaWS))
            {
                msgResultado = NOME_FUNCAO + " a sigla do WS (SP, SVRS, SCAN, SVAN, MG, etc) é obrigatória! Note que a sigla do WS não é necessariamente a sigla da UF. Se a UF não tiver servidor próprio, por exemplo a sigla será SVAN ou SVRS.";
                cStat = -3;
                return true;
            }
            if (string.IsNullOrEmpty(versao))
            {
                msgResultado = NOME_FUNCAO + " parâmetro 'versão' é obrigatório.";
                return true;
            }
            if (tipoAmbiente != 1 && tipoAmbiente != 2)
            {
                msgResultado = NOME_FUNCAO + " o código de tipo de ambiente não é válida.";
                cStat = -4;
                return true;
            }
            if (chaveNFe.Length != 44)
            {
                msgResultado = NOME_FUNCAO + " a chave da NF-e está em branco, ou não possui 44 caracteres.";
                cStat = -5;
                return true;
            }
            if (string.IsNullOrEmpty(CNPJAutor))
            {
                msgResultado = NOME_FUNCAO + " o CNPJ/CPF é inválido, ou está em branco.";
                cStat = -6;
                return true;
            }
            if (tpEvento != "0" && tpEvento != "1" && tpEvento != "2" && tpEvento != "3")
            {
                msgResultado = NOME_FUNCAO + " o tipo do evento deve ser 0, 1, 2 ou 3.";
                cStat = -8;
                return true;
            }
            // Only event type '3' needs a justification; for the other types it may be empty.
            if (tpEvento == "3" && justificativa.Length < 15)
            {
                msgResultado = NOME_FUNCAO + " a justific está em branco, ou não possui ao menos 15 caracteres.";
                cStat = -9;
                return true;
            }
            // Both output paths are optional. The directory is checked only when a path is given,
            // which matches the caller skipping writes for empty paths.
            if (!String.IsNullOrEmpty(arquivoXMLRet) && !Directory.Exists(Path.GetDirectoryName(arquivoXMLRet)))
            {
                msgResultado = NOME_FUNCAO + " local informado no parâmetro sArquivoXML não é válido.";
                cStat = 0;
                return true;
            }
            if (!String.IsNullOrEmpty(arquivoXMLPedido) && !Directory.Exists(Path.GetDirectoryName(arquivoXMLPedido)))
            {
                msgResultado = NOME_FUNCAO + " local informado no parâmetro sArquivoXMLPedido não é válido.";
                cStat = 0;
                return true;
            }
            if (seqEvento != 1 && seqEvento != 2)
            {
                msgResultado = NOME_FUNCAO + " a sequencia do evento é inválida.";
                cStat = 0;
                return true;
            }
            return false;
        }
    }
}
