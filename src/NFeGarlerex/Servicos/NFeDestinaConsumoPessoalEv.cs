using System;
using System.Xml.Linq;
using NFeGarlerex.Ferramentas;
using NFe_Util_2G;
using System.Security.Cryptography.X509Certificates;

namespace NFeGarlerex.Servicos
{
    /// <summary>
    /// Classe que implementa o serviço de Destinação para Consumo Pessoal
    /// </summary>
    class NFeDestinaConsumoPessoalEv
    {
        /// <summary>
        /// Enviar evento de destinação da NF-e para consumo pessoal.
        /// </summary>
        /// <param name="siglaWS">Sigla da WS, Ex. SCAN, SP, SVAN, SVRS, etc</param>
        /// <param name="tpAmbcStatGravacao">Tipo: 1-Produção, 2-Homologação. Retorna -1 se houve falha na gravação do XML</param>
        /// <param name="nomeCertificado">Nome do certificado a ser utilizado</param>
        /// <param name="versao">Passar "1.00" ou "2.00"</param>
        /// <param name="tpAutor">Passar 1 = EMISSÃO PRÓPRIA ou 2 = EMISSÃO DE TERCEIROS</param>
        /// <param name="CNPJCPFAutor">CNPJ do autor do evento</param>
        /// <param name="cOrgaoAutor">Código do órgão do autor do evento</param>
        /// <param name="chaveNFe">Chave da NF-e</param>
        /// <param name="dhEvento">Data/Hora do evento yyyy-MM-ddTHH:mm:ssTZD. Ex. 2009-08-10T13:00:10-03:00</param>
        /// <param name="nSeqEvento">Código sequencial referente ao evento (incrementar em caso de multiplos eventos)</param>
        /// <param name="verAplic">Versão do aplicativo emissor da NF-e</param>
        /// <param name="gConsumo">Grupo de campos para informação do consumo</param>
        /// <param name="pathXMLRetEvento">
        /// Onde se deseja salvar o XML retornado pelo WebService
        /// Passar em branco("") para não ser gerado
        /// </param>
        /// <param name="msgResulGravacao">Mensagem de resultado da gravação do XML.</param>
        /// <param name="nProt">Retorna o número do Protocolo</param>
        /// <param name="dProt">Retorna a Data/Hora do protocolo</param>
        /// <param name="msgDados">Mensagem de dados passada para o WebService</param>
        /// <param name="msgRetWS">Mensagem de dados retornada pelo WebService</param>
        /// <param name="cStat">cStat</param>
        /// <param name="msgResult">Resultado descritivo do processamento do evento</param>
        /// <param name="proxy">Proxy</param>
        /// <param name="usuario">Usuário do proxy</param>
        /// <param name="senha">Senha do proxy</param>
        /// <param name="licenca">Licença CNPJ E Chave</param>
        /// <returns>string XML retornado pelo webservice</returns>
        internal string NFeDestinarConsumoPessoalEv(string siglaWS, ref int tpAmbcStatGravacao, string nomeCertificado, string versao,
           int tpAutor, string CNPJCPFAutor, string cOrgaoAutor, string chaveNFe, string dhEvento, int nSeqEvento,
           string verAplic, string gConsumo, string pathXMLRetEvento, out string msgResulGravacao,
           out string nProt, out string dProt, out string msgDados, out string msgRetWS, out int cStat, out string msgResult,
           string proxy, string usuario, string senha, string licenca)
        {
            #region Valida parâmetros

            // Every string parameter is trimmed first, so a null argument throws before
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
            // The treated author document is the one seen by the licence check and the service.
            CNPJCPFAutor = TrataDados.TratarCNPJCPF(CNPJCPFAutor);

            nProt = "";
            dProt = "";
            msgDados = "";
            msgRetWS = "";
            msgResult = "";
            msgResulGravacao = "";
            // cStat is a separate out here, so tpAutor can go to the service unchanged.
            cStat = 0;
            string retornoWSXML;

            // This validator returns true on error, and its message is left in msgResult.
            if (ValidaDestinarConsumoPessoalEv(ref msgResult, "NFeDestinarConsumoPessoalEv:", siglaWS, versao, chaveNFe, tpAmbcStatGravacao, pathXMLRetEvento))
                return "";

            // A licence failure prefixes the method name to the message and returns empty; cStat
            // holds the licence outcome.
            if (!ValidaLicenca.ValidarLicenca(licenca, tpAmbcStatGravacao, ValidaLicenca.Produto.NFeLibrary, out msgResult, out cStat, true, CNPJCPFAutor))
            {
                msgResult = "NFeDestinarConsumoPessoalEv: " + msgResult;
                return "";
            }

            // 2017.06.14 - Obtém o certificado se nome não tiver sido passado
            if (string.IsNullOrEmpty(nomeCertificado))
            {
                // With no certificate name given, one is read from the store. A cStat of -1
                // aborts. A null cert without -1 leaves the name empty.
                X509Certificate2 cert = PegaCertRepositorX509Store.PegarCertRepositorX509Store(out msgResult, out cStat, nomeCertificado);
                if (cStat == (int)ErrosMessagens.CodigoErros.ErroBucandoCertificadoDigital)
                    return "";

                if (cert != null)
                    nomeCertificado = cert.Subject;
            }

            #endregion

            Util util = new Util();
            // gConsumo is passed as the XML text built by NFeGerargConsumo or by the caller.
            retornoWSXML = util.ev211120_destConsumo(siglaWS, tpAmbcStatGravacao, nomeCertificado, versao, tpAutor, CNPJCPFAutor, cOrgaoAutor, chaveNFe, dhEvento, nSeqEvento, verAplic, gConsumo,
                ref nProt, ref dProt, ref msgDados, ref msgRetWS, ref cStat, ref msgResult, proxy, usuario, senha, licenca);
            // From here tpAmbcStatGravacao reports the save: 0 means not attempted or written, and
            // -1 means the write failed.
            tpAmbcStatGravacao = 0;

            // An empty protocol means the event was not registered. dProt is cleared and no file
            // is written.
            if (retornoWSXML == "" || nProt == "")
            {
                dProt = "";
                return "";
            }

            // The file is written only when a path was given.
            if (pathXMLRetEvento != "")
            {
                if (!ManipulaArquivos.GravarArquivo(out msgResulGravacao, retornoWSXML, pathXMLRetEvento))
                    tpAmbcStatGravacao = -1;
            }

            return retornoWSXML;
        }

        /// <summary>
        /// Validação dos campos de entrada do método DestinarConsumoPessoalEv.
        /// </summary>
        /// <returns>Se ocorreu erro na validação retorna true</returns>
        private bool ValidaDestinarConsumoPessoalEv(ref string msgResultado, string NOME_FUNCAO, string siglaWS, string versao, string chaveNFe, int tipoAmbiente, string pathXMLRetEvento)
        {
            #region Validação dos Campos
            // 210210-revisada
            //Valida sigla UF WebService
            if (string.IsNullOrEmpty(siglaWS))
            {
                msgResultado = NOME_FUNCAO + " a sigla do WS (SP, SVRS, SCAN, SVAN, MG, etc) é obrigatória! Note que a sigla do WS não é necessariamente a sigla da UF. Se a UF não tiver servidor próprio, por exemplo a sigla será SVAN ou SVRS.";
                return true;
            }

            //Valida versão do layout da NFe
            if (string.IsNullOrEmpty(versao))
            {
                msgResultado = NOME_FUNCAO + " parâmetro 'versão' é obrigatório.";
                return true;
            }

            //Valida chave da NFe
            if (chaveNFe.Length != 44)
            {
                msgResultado = NOME_FUNCAO + " a chave da NF-e está em branco, ou não possui 44 caracteres.";
                return true;
            }

            //Valida o tipo de ambiente
            if ((tipoAmbiente != 1) && (tipoAmbiente != 2))
            {
                msgResultado = NOME_FUNCAO + " o código de tipo de ambiente não é válida.";
                return true;
            }

            if ((string.IsNullOrEmpty(pathXMLRetEvento)) || (!pathXMLRetEvento.ToUpper().EndsWith(".XML")))
            {
                msgResultado = NOME_FUNCAO + " local onde o arquivo XML será salvo não foi informado ou não é válido.";
                return false;
            }
            else
            {
                if (!System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(pathXMLRetEvento)))
                {
                    msgResultado = NOME_FUNCAO + " o diretório '" + System.IO.Path.GetDirectoryName(pathXMLRetEvento) + "' informado não foi localizado.";
                    return false;
                }
            }

            #endregion

            return false;
        }

        /// <summary>
        /// Gera o XML do grupo de informação do consumo (gConsumo)
        /// </summary>
        /// <param name="nItem">Número do item</param>
        /// <param name="vIBS">Valor do IBS</param>
        /// <param name="vCBS">Valor da CBS</param>
        /// <param name="qConsumo">Quantidade consumida</param>
        /// <param name="uConsumo">Unidade do consumo</param>
        /// <param name="refNF">Referência da nota fiscal</param>
        /// <param name="nItemRefNFe">Número do item na NF-e referenciada</param>
        /// <returns>String com o grupo</returns>
        internal string NFeGerargConsumo(int nItem, double vIBS, double vCBS, double qConsumo, string uConsumo, string refNF, int nItemRefNFe)
        {
            // XElement writes doubles with invariant formatting and no fixed decimals, so vIBS
            // 10.5 becomes "10.5" and 3.0 becomes "3". The returned text is indented, not on a
            // single line.
            return new XElement("gConsumo",
                                                    new XElement("nItem", nItem),
                                                    new XElement("vIBS", vIBS),
                                                    new XElement("vCBS", vCBS),
                                                    new XElement("gControleEstoque",
                                                        new XElement("qConsumo", qConsumo),
                                                        new XElement("uConsumo", uConsumo)),
                                                    new XElement("refNF", refNF),
                                                    new XElement("nItemRefNFe", nItemRefNFe)
                                                           ).ToString();
        }
    }
}
