/*
 * Sends an acceptance event for one NF-e, with indAceitacao 0 or 1, through
 * Util.ev211128_aceiteDebito, taking plain arguments instead of an XML parameter string.
 * NFeAceitarDebitoEv trims the inputs, validates them and checks the license. It then looks up a
 * certificate subject when no name is given, calls the service and saves the reply to
 * pathXMLRetEvento. The result is the reply XML, or an empty string on failure, and protocol data,
 * messages and status come back through out and ref parameters.
 */
namespace NFeGarlerex.Servicos
{
    using NFe_Util_2G;
    using NFeGarlerex.Ferramentas;
    using System;
    using System.IO;
    using System.Security.Cryptography.X509Certificates;

    internal class NFeAceitaDebitoEv
    {
        /// <summary>
        /// tpAmbcStatGravacao carries two values. On entry it is the environment code (1 or 2) used
        /// for validation, the license check and the send. After the send it is reset to 0 and
        /// becomes -1 if saving the reply fails, while early returns leave it unchanged. The ten
        /// strings trimmed below must be non-null.
        /// </summary>
        internal string NFeAceitarDebitoEv(string siglaWS, ref int tpAmbcStatGravacao, string nomeCertificado, string versao, int tpAutor, string CNPJCPFAutor, string cOrgaoAutor, string chaveNFe,
                                            string dhEvento, int nSeqEvento, string verAplic, string indAceitacao, string pathXMLRetEvento, out string msgResulGravacao, out string nProt, out string dProt, out string msgDados, out string msgRetWS, out int cStat, out string msgResult, string proxy, string usuario, string senha, string licenca)
        {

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

            nProt = "";
            dProt = "";
            msgDados = "";
            msgRetWS = "";
            msgResult = "";
            msgResulGravacao = "";
            cStat = 0;
            string XmlRetorno;


            // A validation failure returns before the license check with cStat still 0, so only
            // msgResult explains it.
            if (ValidaAceitarDebito(ref msgResult, "NFeAceitarDebitoEv:", siglaWS, versao, chaveNFe, tpAmbcStatGravacao, pathXMLRetEvento, indAceitacao))
                return "";
            // The function-name prefix is added after ValidarLicenca writes msgResult; cStat keeps
            // the license check's code.
            if (!ValidaLicenca.ValidarLicenca(licenca, tpAmbcStatGravacao, ValidaLicenca.Produto.NFeLibrary, out msgResult, out cStat, true, CNPJCPFAutor))
            {
                msgResult = "NFeAceitarDebitoEv: " + msgResult;
                return "";
            }

            if (string.IsNullOrEmpty(nomeCertificado))
            {
                // With no name given, the store is searched with the empty name. A search error
                // ends the call; otherwise a found certificate's Subject becomes the name, and if
                // none is found the send goes ahead with the empty name.
                X509Certificate2 cert = PegaCertRepositorX509Store.PegarCertRepositorX509Store(out msgResult, out cStat, nomeCertificado);
                if (cStat == (int)ErrosMessagens.CodigoErros.ErroBucandoCertificadoDigital)
                    return "";
                if (cert != null)
                {
                    nomeCertificado = cert.Subject;
                }
            }

            Util util = new Util();
            XmlRetorno = util.ev211128_aceiteDebito(siglaWS, tpAmbcStatGravacao, nomeCertificado, versao, tpAutor, CNPJCPFAutor, cOrgaoAutor,
                                                    chaveNFe, dhEvento, nSeqEvento, verAplic, indAceitacao, ref nProt, ref dProt,
                                                    ref msgDados, ref msgRetWS, ref cStat, ref msgResult, proxy, usuario, senha, licenca);

            // From here on this reports the save: 0, or -1 after a failed write.
            tpAmbcStatGravacao = 0;
            // A reply without a protocol number counts as failure: the XML is dropped and dProt
            // cleared, while cStat and msgResult keep the service's values.
            if (XmlRetorno == "" || nProt == "")
            {
                dProt = "";
                return "";
            }

            //Grava o arquivo XML na pasta correta
            if (pathXMLRetEvento != "" && !ManipulaArquivos.GravarArquivo(out msgResulGravacao, XmlRetorno, pathXMLRetEvento))
                tpAmbcStatGravacao = -1;


            return XmlRetorno;

        }
        /// <summary>
        /// Returns true on the first failed rule; chaveNFe must be non-null, since its Length is
        /// read directly.
        /// </summary>
        private Boolean ValidaAceitarDebito(ref string msgResultado, string NOME_FUNCAO,
                                              string siglaWS, string versao, string chaveNFe, Int32 tipoAmbiente, string pathXMLRetEvento, string indAceitacao)
        {
            if (string.IsNullOrEmpty(siglaWS))
            {
                msgResultado = NOME_FUNCAO + " a sigla do WS (SP, SVRS, SCAN, SVAN, MG, etc) é obrigatória! Note que a sigla do WS não é necessariamente a sigla da UF. Se a UF não tiver servidor próprio, por exemplo a sigla será SVAN ou SVRS.";
                return true;
            }
            if (string.IsNullOrEmpty(versao))
            {
                msgResultado = NOME_FUNCAO + " parâmetro 'versão' é obrigatório.";
                return true;
            }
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

            if (indAceitacao != "0" && indAceitacao != "1")
            {
                msgResultado = NOME_FUNCAO + " o indicador de concordância não é válida. Informe 0-Não aceite ou 1-Aceite.";
                return true;
            }
            //if caminhoArquivo vazio
            if (string.IsNullOrEmpty(pathXMLRetEvento) || !pathXMLRetEvento.ToUpper().EndsWith(".XML"))
            {
                msgResultado = NOME_FUNCAO + " local onde o arquivo XML será salvo não foi informado ou não é válido.";
                return false;
            }
            //if caminho não existe
            if (!Directory.Exists(Path.GetDirectoryName(pathXMLRetEvento)))
            {
                msgResultado = NOME_FUNCAO + " o diretório '" + Path.GetDirectoryName(pathXMLRetEvento) + "' informado não foi localizado.";
                return false;
            }

            return false;
        }

    }
}
