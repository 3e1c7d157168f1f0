/*
 * Sends an NF-e event carrying an acceptance indicator through Util.ev212120_transCredCBS and
 * returns the response XML, or an empty string on any stop. The steps run in a fixed order: the
 * argument checks (including indAceitacao), the license check, then certificate resolution from
 * the X509 store when no name is given. After that, the Util call fills the protocol, date, status
 * and messages. The response is saved to pathXMLRetEvento only when a protocol number is present.
 */
using NFeGarlerex.Ferramentas;
using System;

namespace NFeGarlerex.Servicos
{
    internal class NFeManifestaPedTransCredCBSEv
    {
        /// <summary>
        /// tpAmbcStatGravacao enters as the environment code and leaves as the save status (0, or
        /// -1 on a failed write). indAceitacao is the only string argument not trimmed, so it must
        /// be sent exactly as "0" or "1".
        /// </summary>
        internal string NFeManifestarPedTransCredCBSEv(
            string siglaWS,
            ref int tpAmbcStatGravacao,
            string nomeCertificado,
            string versao,
            int tpAutor,
            string CNPJCPFAutor,
            string cOrgaoAutor,
            string chaveNFe,
            string dhEvento,
            int nSeqEvento,
            string verAplic,
            string indAceitacao,
            string pathXMLRetEvento,
            out string msgResultGravacao,
            out string nProt,
            out string dProt,
            out string msgDados,
            out string msgRetWS,
            out int cStat,
            out string msgResult,
            string proxy,
            string usuario,
            string senha,
            string licenca)
        {
            // A null in any of these arguments throws NullReferenceException here, before
            // validation.
            siglaWS = siglaWS.Trim();
            nomeCertificado = nomeCertificado.Trim();
            versao = versao.Trim();
            verAplic = verAplic.Trim();
            chaveNFe = chaveNFe.Trim();
            dhEvento = dhEvento.Trim();
            proxy = proxy.Trim();
            usuario = usuario.Trim();
            senha = senha.Trim();
            licenca = licenca.Trim();

            CNPJCPFAutor = TrataDados.TratarCNPJCPF(CNPJCPFAutor);

            // Every out value is reset so that an early return leaves empty strings and cStat 0,
            // except what the license check or certificate lookup has already written.
            nProt = "";
            dProt = "";
            msgDados = "";
            msgRetWS = "";
            msgResult = "";
            msgResultGravacao = "";
            cStat = 0;

            string retorEnvEvento;

            // Validation runs before the license check, so argument errors are reported without
            // touching the license.
            if (this.ValidaManifestarPedTransCredCBSEv(
                                        ref msgResult,
                                        "NFeManifestarPedTransCredCBSEv:",
                                        siglaWS,
                                        versao,
                                        chaveNFe,
                                        tpAmbcStatGravacao,
                                        pathXMLRetEvento, 
                                        indAceitacao))
                return "";

            // On refusal, the license check's own cStat is kept, and its message is prefixed with
            // the method name.
            if (!ValidaLicenca.ValidarLicenca(licenca,
                                              tpAmbcStatGravacao,
                                              ValidaLicenca.Produto.NFeLibrary,
                                              out msgResult,
                                              out cStat, true, CNPJCPFAutor))
            {
                msgResult = "NFeManifestarPedTransCredCBSEv: " + msgResult;
                return "";
            }

            // When no certificate name is given, the Subject of the certificate found in the store
            // becomes the name. If nothing is found without the error code, the empty name is
            // passed through.
            if (String.IsNullOrEmpty(nomeCertificado))
            {
                System.Security.Cryptography.X509Certificates.X509Certificate2 cert = PegaCertRepositorX509Store.PegarCertRepositorX509Store(
                    out msgResult,
                    out cStat,
                    nomeCertificado);

                // Only this error stops the call. Other lookup results flow into Util through the
                // ref cStat and msgResult.
                if (cStat == (int)ErrosMessagens.CodigoErros.ErroBucandoCertificadoDigital) return "";

                if (cert != null) nomeCertificado = cert.Subject;
            }

            retorEnvEvento = new NFe_Util_2G.Util().ev212120_transCredCBS(
               siglaWS,
               tpAmbcStatGravacao,
               nomeCertificado,
               versao,
               tpAutor,
               CNPJCPFAutor,
               cOrgaoAutor,
               chaveNFe,
               dhEvento,
               nSeqEvento,
               verAplic,
               indAceitacao,
               ref nProt,
               ref dProt,
               ref msgDados,
               ref msgRetWS,
               ref cStat,
               ref msgResult,
               proxy,
               usuario,
               senha,
               licenca);

            // From here on, the ref no longer carries the environment; it reports whether the
            // response was saved.
            tpAmbcStatGravacao = 0;

            // No protocol means the call is treated as failed: the response is dropped and dProt
            // is cleared, while cStat and the messages from Util remain.
            if (retorEnvEvento == "" || nProt == "")
            {
                dProt = "";
                return "";//não retornou o XML
            }
            else
            {
                // The response is still returned when the write fails; only -1 and
                // msgResultGravacao show it.
                if (pathXMLRetEvento != "" &&
                    !ManipulaArquivos.GravarArquivo(out msgResultGravacao, retorEnvEvento, pathXMLRetEvento))
                    tpAmbcStatGravacao = -1;//Grava o retorno do ws em arquivo
            }

            return retorEnvEvento;
        }


        /// <summary>
        /// Returns true to make the caller stop, with msgResultado set to NOME_FUNCAO and the
        /// reason. The first failing check in order decides.
        /// </summary>
        private bool ValidaManifestarPedTransCredCBSEv(ref String msgResultado,
                                                       string NOME_FUNCAO,
                                                       string siglaWS,
                                                       string versao,
                                                       String chaveNFe,
                                                       int tipoAmbiente,
                                                       string pathXMLRetEvento,
                                                       string indAceitacao)
        {
            if (String.IsNullOrEmpty(siglaWS))
            {
                msgResultado = NOME_FUNCAO + " a sigla do WS (SP, SVRS, SCAN, SVAN, MG, etc) é obrigatória! " +
                                  "Note que a sigla do WS não é necessariamente a sigla da UF. Se a UF não tiver servidor próprio, por exemplo a sigla será SVAN ou SVRS.";
                return true;
            }

            if (String.IsNullOrEmpty(versao))
            {
                msgResultado = NOME_FUNCAO + " parâmetro 'versão' é obrigatório.";
                return true;
            }

            // The key was trimmed by the caller, so only its content length counts; for example,
            // 43 digits fail.
            if (chaveNFe.Length != 44)
            {
                msgResultado = NOME_FUNCAO + " a chave da NF-e está em branco, ou não possui 44 caracteres.";
                return true;
            }

            if (tipoAmbiente != 1 && tipoAmbiente != 2)
            {
                msgResultado = NOME_FUNCAO + " o código de tipo de ambiente não é válida.";
                return true;
            }

            // The comparison is exact: "1" passes, but " 1" or "01" fails.
            if (indAceitacao != "0" && indAceitacao != "1")
            {
                msgResultado = NOME_FUNCAO + " o indicador de concordância não é válida. Informe 0-Não aceite ou 1-Aceite.";
                return true;
            }
            if (String.IsNullOrEmpty(pathXMLRetEvento) || !(pathXMLRetEvento.ToUpper().EndsWith(".XML")))
            {
                msgResultado = NOME_FUNCAO + " local onde o arquivo XML será salvo não foi informado ou não é válido.";
                return false;
            }

            if (!System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(pathXMLRetEvento)))
            {
                msgResultado = NOME_FUNCAO + " o diretório '" + System.IO.Path.GetDirectoryName(pathXMLRetEvento) + "' informado não foi localizado.";
                return false;
            }
            return false;
        }
    }
}
