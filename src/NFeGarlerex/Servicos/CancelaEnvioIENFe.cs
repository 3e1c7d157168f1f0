/*
 * Sends a cancellation event for an earlier IE event tied to an NF-e and saves the returned
 * protocol XML to disk. CancelarEnvioIENFe first trims and normalizes its inputs and checks the
 * licence. It then validates the parameters through ValidarCancEnvioIENFE, looks up a certificate
 * name when none is given, and hands everything to NFe_Util_2G.Util.EnviaCancIENFe. The file is
 * written only when cStat is 135. The method returns false for licence, validation or certificate
 * failures and true once the web call has been made, so callers read cStat and retStatusGravacao
 * for the real outcome.
 */
using System;
using NFeGarlerex.Ferramentas;

namespace NFeGarlerex.Servicos
{
    class CancelaEnvioIENFe
    {
        internal bool CancelarEnvioIENFe(string siglaWS, int tpAmb, string nmCertificado, string versao, out string retMsgDados, out string retMsgRetWS, out int cStat, out string retMsgResultado, string CNPJCPFAutor, string chNFe, string dhEvento, int nSeqCancIENFe, string verAplic, string nrProtEventoIE, out string retNroProtocolo, out string dProtocolo, string pathArqXMLRetorno, out int retStatusGravacao, out string retMsgRetGravacao, out string retXMLProtocoloCancelamento, string proxy, string usuario, string senha, string licenca)
        {
            // Outputs are reset before any check, so every early return leaves them empty or zero
            // and the reason sits in retMsgResultado.
            retMsgDados = "";
            retMsgRetWS = "";
            retMsgResultado = "";
            retNroProtocolo = "";
            dProtocolo = "";
            retXMLProtocoloCancelamento = "";
            retMsgRetGravacao = "";
            retStatusGravacao = 0;
            cStat = 0;
            // Each string trimmed here must be non-null, since Trim throws on null; the length
            // checks in the validator count the trimmed values.
            pathArqXMLRetorno = pathArqXMLRetorno.Trim();
            dhEvento = dhEvento.Trim();
            verAplic = verAplic.Trim();
            nrProtEventoIE = nrProtEventoIE.Trim();
            // The processed CNPJ/CPF is used both by the licence check and by the 11-or-14 length
            // rule in ValidarCancEnvioIENFE.
            CNPJCPFAutor = TrataDados.TratarCNPJCPF(CNPJCPFAutor);

            if (!ValidaLicenca.ValidarLicenca(licenca, tpAmb, ValidaLicenca.Produto.NFeLibrary, out retMsgResultado, out cStat, true, CNPJCPFAutor))
            {
                // The prefix shows which service failed, because ValidarLicenca's own message is
                // passed on as it is.
                retMsgResultado = "NFeCancEnviaIE: " + retMsgResultado;
                return false;
            }

            // Unlike the other validators in these services, this one returns true when every
            // parameter passes and writes the message into retMsgResultado otherwise.
            if (!this.ValidarCancEnvioIENFE("NFeCancEnviaIE:",
                                   ref retMsgResultado, versao, tpAmb, siglaWS, chNFe,
                                   pathArqXMLRetorno, CNPJCPFAutor, nrProtEventoIE, nSeqCancIENFe))
                return false;

            NFe_Util_2G.Util util = new NFe_Util_2G.Util();

            // A certificate name is looked up only when none is passed; a code above 5402 ends the
            // call with its message in retMsgResultado, and that code is not copied into cStat.
            if (string.IsNullOrEmpty(nmCertificado))
                if (util.PegaNomeCertificado(ref nmCertificado, ref retMsgResultado) > 5402)
                    return false;

            // The returned string is the protocol XML, while cStat, the protocol number and its
            // date arrive through the ref arguments.
            retXMLProtocoloCancelamento = util.EnviaCancIENFe(siglaWS, tpAmb, nmCertificado, versao, ref retMsgDados, ref retMsgRetWS, ref cStat, ref retMsgResultado, CNPJCPFAutor, chNFe, dhEvento, nSeqCancIENFe, verAplic, nrProtEventoIE, ref retNroProtocolo, ref dProtocolo, proxy, usuario, senha, licenca);

            // A failed write only sets retStatusGravacao to -1, with the reason in
            // retMsgRetGravacao; the method still returns true because the event was already sent.
            if (cStat == 135)
                if (!ManipulaArquivo.gravarArquivo(out retMsgRetGravacao, retXMLProtocoloCancelamento, pathArqXMLRetorno))
                    retStatusGravacao = -1;

            return true;
        }

        /// <summary>
        /// Checks run in a fixed order and stop at the first failure, so only one message is ever
        /// reported.
        /// </summary>
        private bool ValidarCancEnvioIENFE(string nomeFuncao, ref string msgResultado, string versao, int tipoAmbiente, string siglaWS, string chaveNFe, string pathArqXMLRetorno, string CNPJCPFAutor, string ProtocoloEventoIe, int nSeqCancIENFe)
        {
            if (string.IsNullOrEmpty(versao))
            {
                msgResultado = nomeFuncao + " obrigatório informar a versão.";
                return false;
            }

            if (string.IsNullOrEmpty(siglaWS))
            {
                msgResultado = nomeFuncao + " obrigatório informar a sigla do Webservice (siglaWS).";
                return false;
            }
            if (string.IsNullOrEmpty(chaveNFe) || chaveNFe.Length != 44)
            {
                msgResultado = nomeFuncao + " obrigatório informar a chave da NF-e com 44 dígitos.";
                return false;
            }
            if (tipoAmbiente < 1 || tipoAmbiente > 2)
            {
                msgResultado = nomeFuncao + " o tipo de ambiente informado não é válido! Os valores possíveis são: 1-Produção ou 2-Homologação.";
                return false;
            }
            // Values from 1 through 999 pass; 0 or a negative number fails.
            if (nSeqCancIENFe <= 0 || nSeqCancIENFe > 999)
            {
                msgResultado = nomeFuncao + " obrigatório informar o número sequencial do evento \"nroCancNFe\" entre 1 e 99.";
                return false;
            }
            // The extension test ignores case through ToUpper, so "ret.xml" and "RET.XML" both
            // pass.
            if (string.IsNullOrEmpty(pathArqXMLRetorno) || !pathArqXMLRetorno.ToUpper().EndsWith(".XML"))
            {
                msgResultado = nomeFuncao + " local onde o arquivo XML será salvo não foi informado ou não é válido.";
                return false;
            }
            // Only the directory has to exist; the file itself need not exist before the call.
            if (!System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(pathArqXMLRetorno)))
            {
                msgResultado = nomeFuncao + " o diretório '" + System.IO.Path.GetDirectoryName(pathArqXMLRetorno) + "' informado não foi localizado.";
                return false;
            }
            // 11 characters fits a CPF and 14 a CNPJ; any other length, including an empty string,
            // fails.
            if (CNPJCPFAutor.Length != 14 && CNPJCPFAutor.Length != 11)
            {
                msgResultado = nomeFuncao + " o parâmetro \"sCNPJCPFAutor\" não é válido ou não foi informado.";
                return false;
            }
            if (ProtocoloEventoIe.Length != 15)
            {
                msgResultado = nomeFuncao + " o parâmetro \"snrProtEventoIE\" não é válido ou não foi informado. O protocolo dever ter 15 digitos.";
                return false;
            }

            return true;
        }
    }
}
