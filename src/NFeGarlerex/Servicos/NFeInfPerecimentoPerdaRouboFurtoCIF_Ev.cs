/*
 * Sends an NF-e event through Util.ev112130_perdaCIF and returns the response XML, or an empty
 * string when a step stops it. The event method trims its inputs, clears the out values, runs the
 * argument checks and then the license check, takes a certificate from the store when no name is
 * given, and calls Util. It saves the response to pathXMLRetEvento only when a protocol number
 * came back. NFeGerargPerecimentoCIF builds a gPerecimento string that a caller can pass in as the
 * event group.
 */
using NFeGarlerex.Ferramentas;
using System;
using System.Xml.Linq;

namespace NFeGarlerex.Servicos
{
    internal class NFeInfPerecimentoPerdaRouboFurtoCIF_Ev
    {
        /// <summary>
        /// One Util instance per object, shared by every event call made on it.
        /// </summary>
        private NFe_Util_2G.Util util = new NFe_Util_2G.Util();
        /// <summary>
        /// tpAmbcStatGravacao does two jobs. On entry it is the environment code, and only 1 or 2
        /// pass. On exit it is the save status: 0 after the Util call, or -1 when writing the
        /// response failed. A null in any string argument trimmed below throws before any check
        /// runs.
        /// </summary>
        internal string NFeInfPerecimentoPerdaRouboFurtoCIFEv(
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
            string gPerecimento,            
            string pathXMLRetEvento,
            out string msgResulGravacao,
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

            // Defaults are set first so each early return leaves empty strings and cStat 0, apart
            // from what a later step has already written.
            nProt = "";
            dProt = "";
            msgDados = "";
            msgRetWS = "";
            msgResult = "";
            msgResulGravacao = "";
            cStat = 0;

            string retorEnvEvento;

            if (this.ValidaInfPerecimentoPerdaRouboFurtoCIFEv(ref msgResult, "NFeInfPerecimentoPerdaRouboFurtoCIFEv:", siglaWS, versao, chaveNFe, tpAmbcStatGravacao,
                                       pathXMLRetEvento))
                return "";

            // On failure, msgResult and cStat come from the license check, and the prefix names
            // the event method that refused.
            if (!ValidaLicenca.ValidarLicenca(licenca, tpAmbcStatGravacao, ValidaLicenca.Produto.NFeLibrary, out msgResult, out cStat,true, CNPJCPFAutor))
            {
                msgResult = "NFeInfPerecimentoPerdaRouboFurtoCIFEv: " + msgResult;
                return "";
            }

            // With no name given, the Subject of a certificate found in the X509 store is used. If
            // none is found and the error code is not set, the empty name goes on to Util.
            if (String.IsNullOrEmpty(nomeCertificado))
            {
                System.Security.Cryptography.X509Certificates.X509Certificate2 cert = PegaCertRepositorX509Store.PegarCertRepositorX509Store(out msgResult, out cStat, nomeCertificado);

                // Only this code aborts. Other cStat values and messages from the lookup reach
                // Util, which takes both by ref.
                if (cStat == (int)ErrosMessagens.CodigoErros.ErroBucandoCertificadoDigital) return "";

                if (cert != null) nomeCertificado = cert.Subject;
            }

            retorEnvEvento = util.ev112130_perdaCIF(siglaWS, tpAmbcStatGravacao, nomeCertificado, versao, tpAutor,
                                        CNPJCPFAutor, cOrgaoAutor, chaveNFe, dhEvento, nSeqEvento, verAplic, 
                                        gPerecimento, ref nProt, ref dProt, ref msgDados, ref msgRetWS, ref cStat, ref msgResult,
                                        proxy, usuario, senha, licenca);

            // Reset after the environment value has been used, so from here the ref reports the
            // save outcome.
            tpAmbcStatGravacao = 0;

            // A response without a protocol number counts as failure: the XML is dropped and dProt
            // is cleared, while cStat and the messages from Util stay for the caller.
            if (retorEnvEvento == "" || nProt == "")
            {
                dProt = "";
                return "";//não retornou o XML
            }
            else
            {
                // A failed write still returns the response; the failure shows only as -1 and in
                // msgResulGravacao.
                if (pathXMLRetEvento != "" &&
                    !ManipulaArquivos.GravarArquivo(out msgResulGravacao, retorEnvEvento, pathXMLRetEvento))
                    tpAmbcStatGravacao = -1;//Grava o retorno do ws em arquivo
            }

            return retorEnvEvento;
        }


        /// <summary>
        /// Returns true when the caller must stop, with msgResultado set to NOME_FUNCAO plus the
        /// reason. The checks run in order, and the first failing one decides.
        /// </summary>
        private bool ValidaInfPerecimentoPerdaRouboFurtoCIFEv(ref String msgResultado, string NOME_FUNCAO, string siglaWS, string versao, String chaveNFe,
                   int tipoAmbiente, string pathXMLRetEvento)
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
        /// <summary>
        /// Builds the gPerecimento fragment for a CIF event: nItem and the group's own vIBS/vCBS
        /// pair, then gControleEstoque with qPerecimento, uPerecimento and the second pair.
        /// </summary>
        internal string NFeGerargPerecimentoCIF(int nItem, double vIBSgPerecimento , double vCBSgPerecimento,double qPerecimento,string uPerecimento,double vIBS,double vCBS)
        {
            // XElement writes doubles in culture-invariant form, so a qPerecimento of 2.5 gives
            // <qPerecimento>2.5</qPerecimento> and never 2,5.
            var root = new XElement("gPerecimento",
                             new XElement("nItem", nItem),
                             new XElement("vIBS", vIBSgPerecimento),
                             new XElement("vCBS", vCBSgPerecimento),
                             new XElement("gControleEstoque",
                                 new XElement("qPerecimento", qPerecimento), // Quantidade perdida
                                 new XElement("uPerecimento", uPerecimento), // unidade quantidade perdida
                            new XElement("vIBS", vIBS),
                            new XElement("vCBS", vCBS)
                         )
                     );
            // ToString gives indented text with no XML declaration, so the result can be embedded
            // as a fragment.
            return root.ToString();
        }




    }
}
