/*
 * Sends the cancellation of a delivery-proof event. Inputs are trimmed and checked, a certificate
 * name is looked up when none is given, and NFe_Util_2G.Util.EnviaCancCENFe is called. On status
 * 135 the returned XML is saved to pathArqXMLRetorno and returned. Every failure returns an empty
 * string, with the reason in msgResultado and the service status in cStat.
 */
using NFeGarlerex.Servicos;
using System;

namespace NFeGarlerex.Servicos
{
    internal class NFeEnviaCancCENFe
    {
        internal string NFeEnviarCancCENFE(string siglaWS, int tipoAmbiente, string nomeCertificado, string versao, out string msgDados, out string msgRetWS
            , out int cStat, out string msgResultado, string chaveNFe, string dhEvento, int nroCENFe, string verAplic, string nProtEvento, out string nroProtocolo
            , out string dhProtocolo, string proxy, string usuario, string senha, string licenca, string pathArqXMLRetorno)
        {
            // Outputs are cleared first so that early returns leave empty strings and a cStat of
            // 0. The Trim calls throw on a null argument; usuario, senha, nProtEvento and
            // pathArqXMLRetorno are used as given.
            msgDados = "";
            msgRetWS = "";
            msgResultado = "";
            nroProtocolo = "";
            dhProtocolo = "";
            cStat = 0;
            siglaWS = siglaWS.Trim();
            nomeCertificado = nomeCertificado.Trim();
            versao = versao.Trim();
            chaveNFe = chaveNFe.Trim();
            dhEvento = dhEvento.Trim();
            verAplic = verAplic.Trim();
            proxy = proxy.Trim();
            licenca = licenca.Trim();

            if (!ValidarNFeEnviarCancCENFE(ref msgResultado, versao, tipoAmbiente, siglaWS, chaveNFe, nroCENFe, pathArqXMLRetorno))
            {
                return "";
            }

            NFe_Util_2G.Util util = new NFe_Util_2G.Util();

            // The lookup runs only when the name is empty, and a result above 5402 ends the call
            // with the message it set.
            if(String.IsNullOrEmpty(nomeCertificado) && util.PegaNomeCertificado(ref nomeCertificado, ref msgResultado) > 5402)
            {
                return "";
            }

            string vProc = util.EnviaCancCENFe(siglaWS, tipoAmbiente, nomeCertificado, versao, ref msgDados, ref msgRetWS
                , ref cStat, ref msgResultado, chaveNFe, dhEvento, nroCENFe, verAplic, nProtEvento, ref nroProtocolo
                , ref dhProtocolo, proxy, usuario, senha, licenca);

            // Any other status returns empty without writing a file.
            if (cStat != 135)
            {
                return "";
            }

            if (!NFeGarlerex.Ferramentas.ManipulaArquivo.gravarArquivo(out string msgResGravacao, vProc, pathArqXMLRetorno))
            {
                // The write error is appended after a | separator, keeping the service message in
                // front.
                msgResultado = String.Join("|", msgResultado, msgResGravacao);
                return "";
            }

            return vProc;
        }

        /// <summary>
        /// Same checks, in the same order, as the send validation; the first failing one sets
        /// msgResultado and returns false. Only a zero nroCancCE is rejected, and a path with no
        /// directory part fails the existence check.
        /// </summary>
        private bool ValidarNFeEnviarCancCENFE(ref string msgResultado, string versao, int tipoAmbiente, string siglaWS, string chaveNFe
            , int nroCancCE, string pathArqXMLRetorno)
        {
            if (String.IsNullOrEmpty(versao))
            {
                msgResultado = "NFeEnviaCanCEe: obrigatório informar a versão.";
                return false;
            }

            if (String.IsNullOrEmpty(siglaWS))
            {
                msgResultado = "NFeEnviaCanCEe: obrigatório informar a sigla do Webservice (siglaWS).";
                return false;
            }

            if (String.IsNullOrEmpty(chaveNFe) || chaveNFe.Length != 44)
            {
                msgResultado = "NFeEnviaCanCEe: obrigatório informar a chave da NF-e com 44 dígitos.";
                return false;
            }

            if (tipoAmbiente < 1 || tipoAmbiente > 2)
            {
                msgResultado = "NFeEnviaCanCEe: o tipo de ambiente informado não é válido! Os valores possíveis são: 1-Produção ou 2-Homologação.";
                return false;
            }

            if (nroCancCE == 0)
            {
                msgResultado = "NFeEnviaCanCEe: obrigatório informar o número sequencial do evento nroCanCENFe.";
                return false;
            }
            if(String.IsNullOrEmpty(pathArqXMLRetorno))
            {
                msgResultado = "NFeEnviaCanCEe: local onde o arquivo XML será salvo não foi informado.";
                return false;
            }

            if(!System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(pathArqXMLRetorno)))
            {
                msgResultado = "NFeEnviaCanCEe: o diretório '" + System.IO.Path.GetDirectoryName(pathArqXMLRetorno) + "' informado não foi localizado.";
                return false;
            }

            return true;

        }



    }
}
