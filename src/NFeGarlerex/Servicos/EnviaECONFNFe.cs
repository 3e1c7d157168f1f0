/*
 * Sends an ECONF event for one NF-e key through NFe_Util_2G.Util and saves the XML that comes
 * back. EnviarECONFNFe sets every out parameter to empty or zero, so callers get defined values on
 * any early return. It then trims the inputs, checks the license and runs ValidarEnviarECONFNFe.
 * If no certificate was named, it asks the library to choose one before calling EnviaECONF. A true
 * result only means EnviaECONF was called; the service outcome is in cStat.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using NFeGarlerex.Ferramentas;
using static NFeGarlerex.Ferramentas.ValidaLicenca;

namespace NFeGarlerex.Servicos
{
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    internal class EnviaECONFNFe
    {
        internal bool EnviarECONFNFe(string siglaWS, int tpAmb, string nmCertificado, string versao, out string retMsgDados, out string retMsgRetWS, out int cStat, out string retMsgResultado, string chNFe, string detPag, string dhEvento, int nSeqECONF, string verAplic, out string nProtocolo, out string dProtocolo, string pathArqXMLRetorno, out int cStatGravacao, out string retMsgRetGravacao, out string retXML, string proxy, string usuario, string senha, string licenca)
        {
            retMsgDados = "";
            retMsgRetWS = "";
            retMsgResultado = "";
            nProtocolo = "";
            dProtocolo = "";
            retXML = "";
            retMsgRetGravacao = "";
            cStatGravacao = 0;
            cStat = 0;

            siglaWS = siglaWS.Trim();
            nmCertificado = nmCertificado.Trim();
            chNFe = chNFe.Trim();
            detPag = detPag.Trim();
            dhEvento = dhEvento.Trim();
            verAplic = verAplic.Trim();
            pathArqXMLRetorno = pathArqXMLRetorno.Trim();
            usuario = usuario.Trim();

            // Takes 14 characters starting at index 6 of the key and passes them to the license
            // check. For a 44-character key that covers positions 7 to 20. A key shorter than 20
            // characters gives an empty string instead of throwing from Substring.
            string CNPJIssuerSubstring = chNFe.Length >= 20 ? chNFe.Substring(6, 14) : "";


            // The license is checked before the parameters, so a license failure is reported even
            // when other inputs are also wrong. cStat and the message come from ValidarLicenca,
            // with the function name added in front.
            if (!ValidaLicenca.ValidarLicenca(licenca, tpAmb, Produto.NFeLibrary, out retMsgResultado, out cStat, exibirErro: true, CNPJIssuerSubstring))
            {
                retMsgResultado = "NFeEnviaECONF: " + retMsgResultado;
                return false;
            }

            //Validações básicas
            if (!ValidarEnviarECONFNFe("NFeEnviaECONF:", ref retMsgResultado, versao, tpAmb, siglaWS, chNFe, pathArqXMLRetorno, detPag, nSeqECONF))
                return false;

            NFe_Util_2G.Util Biblioteca = new NFe_Util_2G.Util();

            // Because of short-circuit evaluation, a supplied certificate name skips the lookup.
            // Otherwise the library picks a certificate, and a return code above 5402 ends the
            // call with the library's message in retMsgResultado.
            if (string.IsNullOrEmpty(nmCertificado) && Biblioteca.PegaNomeCertificado(ref nmCertificado, ref retMsgResultado) > 5402) //Se não informou certificado e falhou ao obter um certificado
                return false;

            //Envia o ECONF
            retXML = Biblioteca.EnviaECONF(siglaWS, tpAmb, nmCertificado, versao, ref retMsgDados, ref retMsgRetWS, ref cStat, ref retMsgResultado, chNFe, detPag, dhEvento, nSeqECONF, verAplic, ref nProtocolo, ref dProtocolo, proxy, usuario, senha, licenca);

            // A protocol date without a protocol number is cleared, so dProtocolo is never set
            // while nProtocolo is empty.
            if (nProtocolo == "" && dProtocolo != "")
                dProtocolo = "";

            // Only status 135 saves retXML to pathArqXMLRetorno. A failed write sets cStatGravacao
            // to -1 and fills retMsgRetGravacao, but the method still returns true.
            if (cStat == 135 && !ManipulaArquivo.gravarArquivo(out retMsgRetGravacao, retXML, pathArqXMLRetorno))
                cStatGravacao = -1;

            return true;
        }

        /// <summary>
        /// Returns false at the first failed check, with msgResultado prefixed by nomeFuncao. The
        /// checks run in this order: version, siglaWS, key of exactly 44 characters, environment 1
        /// or 2, sequence 1 to 999, path ending in .XML, existing directory, non-empty detPag. This
        /// method never sets cStat.
        /// </summary>
        private bool ValidarEnviarECONFNFe(string nomeFuncao, ref string msgResultado, string versao, int tipoAmbiente, string siglaWS, string chaveNFe, string pathArqXMLRetorno, string detPag, int nSeqECONF)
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

            if (nSeqECONF <= 0 || nSeqECONF > 999)
            {
                msgResultado = nomeFuncao + " obrigatório informar o número sequencial do evento \"nroCancNFe\" entre 1 e 99.";
                return false;
            }

            // ToUpper makes the extension test case-insensitive, so 'ret.xml' passes as well as
            // 'RET.XML'. A path like 'ret.xml.bak' fails.
            if (string.IsNullOrEmpty(pathArqXMLRetorno) || !pathArqXMLRetorno.ToUpper().EndsWith(".XML"))
            {
                msgResultado = nomeFuncao + " local onde o arquivo XML será salvo não foi informado ou não é válido.";
                return false;
            }

            // Only the directory must exist. The file itself is created later, and only when the
            // service answers 135.
            if (!Directory.Exists(Path.GetDirectoryName(pathArqXMLRetorno)))
            {
                msgResultado = nomeFuncao + " o diretório '" + Path.GetDirectoryName(pathArqXMLRetorno) + "' informado não foi localizado.";
                return false;
            }

            if (string.IsNullOrEmpty(detPag))
            {
                msgResultado = nomeFuncao + " obrigatório informar o detalhe do pagamento.";
                return false;
            }

            return true;
        }
    }
}
