/*
 * Sends an event through NFe_Util_2G.Util.ev112120_ImpALCZFM and saves the returned XML to
 * pathXMLRetEvento. Before the call it trims the inputs, normalizes CNPJCPFAutor, checks the
 * parameters and the licence, and resolves a certificate name. tpAmbcStatGravacao carries the
 * environment type in and a write status out. NFeGerargConsumoZFM builds a gConsumo XML fragment
 * from item values.
 */
using NFeGarlerex.Servicos;
using System;
using System.Xml;

namespace NFeGarlerex.Servicos
{
    class NFeImportaALC_ZFMNaoConvertidaIsencaoEv
    {
        /// <summary>
        /// tpAmbcStatGravacao comes in as the environment type, 1 or 2. After the service call it
        /// is reset to 0, or set to -1 when the file write fails; an earlier return leaves its
        /// input value. The return is the service XML, and it is empty when validation, the
        /// licence, the certificate or the service fails.
        /// </summary>
        internal string NFeImportarALC_ZFMNaoConvertidaIsencaoEv(
           string siglaWS, ref int tpAmbcStatGravacao, string nomeCertificado, string versao, int tpAutor, string CNPJCPFAutor, string cOrgaoAutor,         //Entrada
           string chaveNFe, string dhEvento, int nSeqEvento, string verAplic, string gConsumoZFM, string pathXMLRetEvento,                                //Entrada
           out string msgResulGravacao, out string nProt, out string dProt, out string msgDados, out string msgRetWS, out int cStat, out string msgResult,          //Saída
           string proxy, string usuario, string senha, string licenca)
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
            // The author document is normalized once and then used both in the licence check and
            // in the event itself.
            CNPJCPFAutor = NFeGarlerex.Ferramentas.TrataDados.TratarCNPJCPF(CNPJCPFAutor);

            nProt = "";
            dProt = "";
            msgDados = "";
            msgRetWS = "";
            msgResult = "";
            msgResulGravacao = "";
            cStat = 0;

            string retornoWSXML;

            // A true result means one of the siglaWS, versao, key or environment checks failed,
            // and its message is already in msgResult.
            if (ValidaImportarALC_ZFMNaoConvertidaIsencaoEv(
                ref msgResult,
                "NFeImportarALC_ZFMNaoConvertidaIsencaoEv:",
                siglaWS, versao, chaveNFe, tpAmbcStatGravacao, pathXMLRetEvento))
            {
                return "";
            }

            //Valida licença
            if (!Ferramentas.ValidaLicenca.ValidarLicenca(licenca, tpAmbcStatGravacao, Ferramentas.ValidaLicenca.Produto.NFeLibrary, out msgResult, out cStat, true, CNPJCPFAutor))
            {
                // The licence check overwrites msgResult and cStat, and its message gets the
                // function name in front.
                msgResult = "NFeImportarALC_ZFMNaoConvertidaIsencaoEv: " + msgResult;
                return "";
            }

            if (string.IsNullOrEmpty(nomeCertificado))
            {
                // The search is made with an empty name. When it reports the certificate search
                // error, the call ends with that msgResult and cStat. Otherwise the Subject of a
                // returned certificate becomes the name, and a null result leaves the name empty.
                System.Security.Cryptography.X509Certificates.X509Certificate2 oCertif = NFeGarlerex.Ferramentas.PegaCertRepositorX509Store.PegarCertRepositorX509Store(out msgResult, out cStat, nomeCertificado);

                if (cStat == (int)Ferramentas.ErrosMessagens.CodigoErros.ErroBucandoCertificadoDigital)
                {
                    //Se retornou erro sai da função.
                    return "";
                }
                else if(oCertif != null)
                {
                nomeCertificado = oCertif.Subject;
                }
            }

            NFe_Util_2G.Util util = new NFe_Util_2G.Util();


            retornoWSXML = util.ev112120_ImpALCZFM(siglaWS, tpAmbcStatGravacao, nomeCertificado, versao, tpAutor, CNPJCPFAutor, cOrgaoAutor, chaveNFe,
                                            dhEvento, nSeqEvento, verAplic, gConsumoZFM, ref nProt, ref dProt, ref msgDados, ref msgRetWS,
                                            ref cStat, ref msgResult, proxy, usuario, senha, licenca);

            // From here on, tpAmbcStatGravacao reports the write outcome: 0 unless the save below
            // fails.
            tpAmbcStatGravacao = 0;

            // An empty response or a missing protocol number counts as failure, and dProt is
            // cleared so no date is reported without a protocol.
            if (retornoWSXML == "" || nProt == "")
            {
                dProt = "";
                return "";
            }

            // An empty path skips the save. A failed save still returns the XML, with -1 in
            // tpAmbcStatGravacao and the reason in msgResulGravacao.
            if (pathXMLRetEvento != "" && !NFeGarlerex.Ferramentas.ManipulaArquivos.GravarArquivo(out msgResulGravacao, retornoWSXML, pathXMLRetEvento))
            {
                tpAmbcStatGravacao = -1;
            }

            return retornoWSXML;
        }

        /// <summary>
        /// The siglaWS, versao, key and environment checks stop at the first failure, set a message
        /// prefixed with NOME_FUNCAO and return true. chaveNFe must not be null here; the caller
        /// has already trimmed it.
        /// </summary>
        private bool ValidaImportarALC_ZFMNaoConvertidaIsencaoEv(ref string msgResultado, string NOME_FUNCAO, string siglaWS,
            string versao, string chaveNFe, int tipoAmbiente, string pathXMLRetEvento)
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

            //Verifica se o diretório de retorno foi informado e se existe.
            if (string.IsNullOrEmpty(pathXMLRetEvento) || !pathXMLRetEvento.ToUpper().EndsWith(".XML"))
            {
                // Reached for an empty path or one whose ending is not .xml in any letter case:
                // ret.txt lands here, while ret.XML passes.
                msgResultado = NOME_FUNCAO + " local onde o arquivo XML será salvo não foi informado ou não é válido.";
                return false;
            }

            // A path with no directory part, such as ret.xml, has an empty directory name and
            // fails this check.
            if (!System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(pathXMLRetEvento)))
            {
                msgResultado = NOME_FUNCAO + " o diretório '" + System.IO.Path.GetDirectoryName(pathXMLRetEvento) + "' informado não foi localizado.";
                return false;
            }


            return false;
        }

        /// <summary>
        /// Builds one gConsumo element holding nItem, vIBS, vCBS and a nested gControleEstoque with
        /// qtde and unidade. Numbers go through XmlConvert, so 12.5 is written as "12.5" in any
        /// culture, and a null unidade yields an empty element. The string has no XML declaration.
        /// </summary>
        internal string NFeGerargConsumoZFM(int nItem,          //Entrada
                                            double vIBS,             //Entrada
                                            double vCBS,             //Entrada
                                            double qtde,             //Entrada
                                            string unidade           //Entrada
                                            )
        {
            return new System.Xml.Linq.XElement("gConsumo",
                            new System.Xml.Linq.XElement("nItem", nItem),
                            new System.Xml.Linq.XElement("vIBS", vIBS),
                            new System.Xml.Linq.XElement("vCBS", vCBS),
                            new System.Xml.Linq.XElement("gControleEstoque",
                                new System.Xml.Linq.XElement("qtde", qtde),
                                new System.Xml.Linq.XElement("unidade", unidade)
                            )
                    ).ToString();
        }

    }
}
