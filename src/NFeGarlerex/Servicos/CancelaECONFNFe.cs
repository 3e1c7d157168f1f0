/*
 * Cancels a previously sent ECONF event for an NF-e. The public method resets its outputs and
 * trims its inputs. It then checks the licence against the emitter CNPJ taken from the access key,
 * runs the private validator and, if no certificate name is given, resolves one. Next it sends the
 * request through Util and, only when the reply status is 135, writes the returned XML to the
 * given file. On an early return the protocol and XML outputs stay empty, and retMsgResultado
 * carries the reason.
 */
using System;
using NFe_Util_2G;
using NFeGarlerex.Ferramentas;
using System.IO;

namespace NFeGarlerex.Servicos
{
    class CancelaECONFNFe
    {
        internal bool CancelarECONFNFe(string siglaWS, int tpAmb, string nmCertificado, string versao, out string retMsgDados, out string retMsgRetWS, out int cStat, out string retMsgResultado, string chNFe, string nProtECONF, string dhEvento, int nSeqCancelaECONF, string verAplic, out string nProtocolo, out string dProtocolo, string pathArqXMLRetorno, out int cStatGravacao, out string retMsgRetGravacao, out string retXML, string proxy, string usuario, string senha, string licenca)
        {
            retMsgDados = "";
            retMsgRetWS = "";
            retMsgResultado = "";
            retMsgRetGravacao = "";
            nProtocolo = "";
            dProtocolo = "";
            retXML = "";

            cStat = 0;
            cStatGravacao = 0;

            // Trimming happens before any validation, so a null in any of these arguments throws a
            // NullReferenceException instead of producing a message.
            siglaWS = siglaWS.Trim();
            nmCertificado = nmCertificado.Trim();
            chNFe = chNFe.Trim();
            dhEvento = dhEvento.Trim();
            verAplic = verAplic.Trim();
            pathArqXMLRetorno = pathArqXMLRetorno.Trim();
            usuario = usuario.Trim();
            nProtECONF = nProtECONF.Trim();

            // Valida Licença com base no CNPJ do emitente
            string UFCNPJ;
            // Takes the 14 characters starting at index 6 of the key, after the 2-digit UF and the
            // 4-digit year-month. This runs before the 44-character check, so a key shorter than
            // 20 characters throws ArgumentOutOfRangeException here.
            UFCNPJ = chNFe.Substring(6, 14); // 14 CNPJ do emitente
            if (!ValidaLicenca.ValidarLicenca(licenca, tpAmb, ValidaLicenca.Produto.NFeLibrary, out retMsgResultado, out cStat, true, UFCNPJ))
            {
                // Only the licence message gets this prefix; the validator adds its own prefix
                // through nomeFuncao.
                retMsgResultado = "NFeCancelaECONF: " + retMsgResultado;
                return false;
            }

            // The validator returns false on the first failed check and has already written the
            // reason into retMsgResultado.
            if (!this.ValidarCancelarECONFNFe("NFeCancelaECONF:", ref retMsgResultado, versao, tpAmb, siglaWS, chNFe, pathArqXMLRetorno, nProtECONF, nSeqCancelaECONF))
            {
                return false;
            }

            Util util = new Util();
            if (string.IsNullOrEmpty(nmCertificado))
            {
                // Runs only when no certificate name was passed. A result above 5402 aborts;
                // otherwise nmCertificado comes back filled in by reference.
                if (util.PegaNomeCertificado(ref nmCertificado, ref retMsgResultado) > 5402)
                {
                    return false;
                }
            }

            //Envia solicitação de cancelamento do evento ECONF 
            retXML = util.EnviaCancECONF(siglaWS, tpAmb, nmCertificado, versao, ref retMsgDados, ref retMsgRetWS, ref cStat, ref retMsgResultado, chNFe, nProtECONF, dhEvento, nSeqCancelaECONF, verAplic, ref nProtocolo, ref dProtocolo, proxy, usuario, senha, licenca);

            // Only status 135 saves the file, but every status reaches the return true below. True
            // therefore means the request was sent, and the caller must read cStat for the
            // outcome.
            if (cStat == 135) // Evento cancelado
            {
                if (!ManipulaArquivo.gravarArquivo(out retMsgRetGravacao, retXML, pathArqXMLRetorno))
                {
                    // A failed write does not change the return value; it is reported only through
                    // cStatGravacao -1 and retMsgRetGravacao.
                    cStatGravacao = -1;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns true when every check passes. The first failing check writes nomeFuncao plus its
        /// reason and returns false, so the order of the checks decides which message the caller
        /// sees.
        /// </summary>
        private bool ValidarCancelarECONFNFe(string nomeFuncao, ref string msgResultado, string versao, int tipoAmbiente, string siglaWS, string chaveNFe, string pathArqXMLRetorno, string nProtECONF, int nSeqCancelarECONF)
        {
            // Valida dados do Pedido de Cancelar do evento ECONF
            if (string.IsNullOrEmpty(versao))
            {
                msgResultado = (nomeFuncao + " obrigatório informar a versão.");
                return false;
            }

            if (string.IsNullOrEmpty(siglaWS))
            {
                msgResultado = (nomeFuncao + " obrigatório informar a sigla do Webservice (siglaWS).");
                return false;
            }

            if ((string.IsNullOrEmpty(chaveNFe)) || (chaveNFe.Length != 44))
            {
                msgResultado = (nomeFuncao + " obrigatório informar a chave da NF-e com 44 dígitos.");
                return false;
            }

            if (tipoAmbiente < 1 || tipoAmbiente > 2)
            {
                msgResultado = (nomeFuncao + " o tipo de ambiente informado não é válido! Os valores possíveis são: 1-Produção ou 2-Homologação.");
                return false;
            }

            // Accepts sequence numbers from 1 to 20 inclusive; 0 and 21 are both rejected.
            if (nSeqCancelarECONF <= 0 || nSeqCancelarECONF > 20)
            {
                msgResultado = (nomeFuncao + " obrigatório informar o número sequencial do evento \"nroCancelarECONF\" entre 1 e 20.");
                return false;
            }

            // The extension is compared after ToUpper, so "C:\ret\evento.xml" and
            // "C:\ret\EVENTO.XML" both pass, while "C:\ret\evento.txt" fails.
            if (string.IsNullOrEmpty(pathArqXMLRetorno) || !pathArqXMLRetorno.ToUpper().EndsWith(".XML"))
            {
                msgResultado = (nomeFuncao + " local onde o arquivo XML será salvo não foi informado.");
                return false;
            }
            else
            {
                // Only the folder part must exist. A bare file name gives an empty directory,
                // which Directory.Exists treats as missing, so such a path is rejected.
                if (!Directory.Exists(Path.GetDirectoryName(pathArqXMLRetorno)))
                {
                    msgResultado = (nomeFuncao + " o diretório '" + Path.GetDirectoryName(pathArqXMLRetorno) + "' informado não foi localizado.");
                    return false;
                }
            }

            // Only the length of the protocol is checked, not whether it is all digits.
            if (string.IsNullOrEmpty(nProtECONF) || nProtECONF.Length != 15)
            {
                msgResultado = (nomeFuncao + " obrigatório informar o número do protocolo do evento EnviaECONFNFe com 15 dígitos.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Takes no arguments and keeps no state, so one instance can serve any number of calls.
        /// </summary>
        public CancelaECONFNFe()
        { }
    }
}
