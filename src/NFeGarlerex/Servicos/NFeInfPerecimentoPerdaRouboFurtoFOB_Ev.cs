/*
 * Sends an NF-e event through Util.ev211124_perdaFOB and returns the response XML, or an empty
 * string when a step stops it. The flow runs in a fixed order: trim inputs, reset outputs, check
 * arguments, check the license, resolve a certificate, call Util, then save the response when a
 * protocol number came back. NFeGerargPerecimentoFOB builds a gPerecimento string that a caller
 * can pass in, with only one vIBS/vCBS pair.
 */
using NFeGarlerex.Ferramentas;
using System;
using System.Xml.Linq;

namespace NFeGarlerex.Servicos
{
    internal class NFeInfPerecimentoPerdaRouboFurtoFOB_Ev
    {
        /// <summary>
        /// The ref tpAmbcStatGravacao is read as the environment code (1 or 2) and overwritten with
        /// the save status: 0, or -1 when the file write fails. Null strings among the trimmed
        /// arguments throw at once.
        /// </summary>
        internal string NFeInfPerecimentoPerdaRouboFurtoFOBEv(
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
            // Trimming comes before validation, so a 44-character key padded with spaces still
            // passes the length check.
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

            // The value from TratarCNPJCPF replaces the author document before both the license
            // check and the Util call.
            CNPJCPFAutor = TrataDados.TratarCNPJCPF(CNPJCPFAutor);

            // Every out value starts empty or 0, which is what the caller sees after an early
            // return unless a later step wrote over it.
            nProt = "";
            dProt = "";
            msgDados = "";
            msgRetWS = "";
            msgResult = "";
            msgResulGravacao = "";
            cStat = 0;

            string retorEnvEvento;

            if (this.ValidaInfPerecimentoPerdaRouboFurtoFOBEv(ref msgResult, "NFeInfPerecimentoPerdaRouboFurtoFOBEv:", siglaWS, versao, chaveNFe, tpAmbcStatGravacao,
                                       pathXMLRetEvento))
                return "";

            if (!ValidaLicenca.ValidarLicenca(licenca, tpAmbcStatGravacao, ValidaLicenca.Produto.NFeLibrary, out msgResult, out cStat,true, CNPJCPFAutor))
            {
                msgResult = "NFeInfPerecimentoPerdaRouboFurtoFOBEv: " + msgResult;
                return "";
            }

            // An empty name makes the method take a certificate from the X509 store and send its
            // Subject to Util as the name.
            if (String.IsNullOrEmpty(nomeCertificado))
            {
                System.Security.Cryptography.X509Certificates.X509Certificate2 cert = PegaCertRepositorX509Store.PegarCertRepositorX509Store(out msgResult, out cStat, nomeCertificado);

                // Any other outcome of the lookup continues, and its cStat and msgResult are
                // handed to Util by ref.
                if (cStat == (int)ErrosMessagens.CodigoErros.ErroBucandoCertificadoDigital) return "";

                if (cert != null) nomeCertificado = cert.Subject;
            }

            // A new Util is created for each call, so no Util state carries over between events.
            retorEnvEvento = new NFe_Util_2G.Util().ev211124_perdaFOB(siglaWS, tpAmbcStatGravacao, nomeCertificado, versao, tpAutor,
                                        CNPJCPFAutor, cOrgaoAutor, chaveNFe, dhEvento, nSeqEvento, verAplic,
                                        gPerecimento, ref nProt, ref dProt, ref msgDados, ref msgRetWS, ref cStat, ref msgResult,
                                        proxy, usuario, senha, licenca);

            tpAmbcStatGravacao = 0;

            // Without a protocol number, the XML is discarded and dProt is cleared even if Util
            // filled it, while cStat and the messages stay.
            if (retorEnvEvento == "" || nProt == "")
            {
                dProt = "";
                return "";//não retornou o XML
            }
            else
            {
                // An empty path skips saving. A write failure does not change the return value and
                // is signalled only by -1 and msgResulGravacao.
                if (pathXMLRetEvento != "" &&
                    !ManipulaArquivos.GravarArquivo(out msgResulGravacao, retorEnvEvento, pathXMLRetEvento))
                    tpAmbcStatGravacao = -1;//Grava o retorno do ws em arquivo
            }

            return retorEnvEvento;
        }


        /// <summary>
        /// A true result means stop. msgResultado then holds the first failing check's reason,
        /// prefixed with NOME_FUNCAO.
        /// </summary>
        private bool ValidaInfPerecimentoPerdaRouboFurtoFOBEv(ref String msgResultado, string NOME_FUNCAO, string siglaWS, string versao, String chaveNFe,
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
        internal string NFeGerargPerecimentoFOB(int nItem, double vIBS, double vCBS,
                                      double qPerecimento, string uPerecimento)
        {
            // Unlike the CIF builder, gControleEstoque holds only quantity and unit, and vIBS and
            // vCBS appear once, at group level. Doubles are written culture-invariantly, for
            // example 0.75 stays 0.75.
            var root = new XElement("gPerecimento",
                            new XElement("nItem", nItem),
                            new XElement("vIBS", vIBS),
                            new XElement("vCBS", vCBS),  
                            new XElement("gControleEstoque",
                                new XElement("qPerecimento",qPerecimento), // Quantidade perdida
                                new XElement("uPerecimento",uPerecimento) // unidade quantidade perdida
                            )
                    );
            // The result is indented XML text with no declaration.
            return root.ToString();
        }


    }
}
