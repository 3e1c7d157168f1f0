using System;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Linq;
using NFe_Util_2G;
using NFeGarlerex.Ferramentas;

namespace Garlerex.Servicos.NFe
{
    class NFeImobilizaItemEv
    {
        /// <summary>
        /// Funçao que envia o evento de Ativo imobilizado em operação da Nota Fiscal Eletrônica (NF-e) para a SEFAZ.
        /// O Emitente poderá enviar tantos eventos quanto forem necessários para indicar os itens que serão tratados como
        /// imobilizado.
        /// </summary>
        /// <param name="siglaWS">(parâmetro entrada) Sigla do Webservice a ser utilizado.Necessário utilizar a sigla somente no momento em que o
        /// cliente utiliza a autenticação do certificado digital através do número serial do mesmo. Quando o cliente utiliza a opção do Repositório
        /// de Certificados o let identifica, a URL o serviço que o cliente esta tentando utilizar.Por que fazer isso? Para validar a autenticação do
        ///  certificado digital do cliente com a URL do Servidor do Cliente que dispara o Web Service; caso ocorra a divergência entre a autenticação
        ///  do certificado digital com  a URL do servidor do cliente, não irá permitir a consulta do serviço ao Web Service da SEFAZ.Os códigos dos
        ///  estados são: AM,BA,CE,GO,MG MS,MT,PE,PR,RJ,RR,RS,SP,SVAN,SVRS.</param>
        /// <param name="tpAmbcStatGravacao">(parâmetro entrada) 1-Produção; 2-Homologação</param>
        /// <param name="nomeCertificado">(parâmetro entrada) Propriedade REQUERIDA . Informa o nome (parcial ou completo) do certificado digital
        /// que será utilizado para conexão ao Web Service.Esse certificado digital deve-se encontrar no repositório de certificados digitais.
        /// Caso esteja em branco o serviço utilizará o certificado A1 (arquivo *.pfx). Para maiores informações veja a propriedade abaixo:
        /// Ferramentas Necessárias para o Desenvolvimento da Aplicação.</param>
        /// <param name="versao">(parâmetro entrada) versão do leiaute da mensagem XML. Exemplo: 1.0</param>
        /// <param name="tpAutor">(parâmetro entrada) identificador do autor do Evento</param>
        /// <param name="CNPJCPFAutor">(parâmetro entrada) CNPJ/CPF do autor do Evento 1-Empresa que emitiu a NF-e. </param>
        /// <param name="cOrgaoAutor">(parâmetro entrada) código do órgão do Autor do Evento. Para Emissão pelas empresas: cOrgAutor igual a 90 </param>
        /// <param name="chaveNFe">(parâmetro entrada) Chave de acesso da NF-e.</param>
        /// <param name="dhEvento">(parâmetro entrada) Data hora do evento no formato (AAAA-MM-DDTHH:MM:SSTZD UTC), 
        /// ou seja, hora local com TimeZone. Ex: -03:00. Ex: 2009-08-21T12:30:01-03:00 </param>
        /// <param name="nSeqEvento">(parâmetro entrada) Número sequencial do evento para o mesmo tipo de evento.
        /// Quando é igual a 1, identifica o primeiro registro na mesma declaração. Quando é maior que 1 identifica um novo 
        /// registro do mesmo evento no mesmo arquivo de edição. 
        /// Os valores possiveis de sequencial: 1, 3, ..., 19.</param>
        /// <param name="verAplic">(parâmetro entrada) Versão do Aplicativo que processou a mensagem Exemplo: "TAF v1.0"</param>
        /// <param name="gImobilizacao">(parâmetro entrada) string XML com o grupo de imobilização. Funçao para construir o grupo também contida nesta Component </param>
        /// <param name="pathXMLRetEvento">(parâmetro entrada) local (caminho completo, na forma de UNC, ou simplesmente o mapeamento de drive)  onde será gravado o arquivo XML retornado</param>
        /// <param name="msgResulGravacao">(parâmetro saída) String contendo uma mensagem referente a situação da gravação do XML. Ex: "Arquivo XML gravado com sucesso na pasta 'C:/let/NFE/'.</param>
        /// <param name="nProt">(parâmetro saída) retorno do número do protocolo</param>
        /// <param name="dProt">(parâmetro saída) retorno da data e hora do protocolo</param>
        /// <param name="msgDados">(parâmetro saída) retorno obtido com os pedidos de protocolo e mensagem de erro enviado com a retorno ao método invocado</param>
        /// <param name="msgRetWS">(parâmetro saída) retorno obtido pelo Web Service</param>
        /// <param name="cStat">(parâmetro saída) retorno pela rotina do código do Status da Mensagem enviado</param>
        /// <param name="msgResult">(parâmetro saída) mensagem com resultado geral da operação</param>
        /// <param name="proxy">(parâmetro entrada) string com o endereço do proxy, deve-se preencher no seguinte padrão: 203.0.113.1:8080.
        /// Passar vazio ("") para valor não descrito na propriedade.</param>
        /// <param name="usuario">(parâmetro entrada) string com o Usuário caso o proxy tenha autenticação.
        /// Passar vazio ("") para valor não descrito na propriedade</param>
        /// <param name="senha">(parâmetro entrada) string com a Senha caso o proxy tenha autenticação.
        /// Passar vazio ("") para valor não descrito na propriedade.</param>
        /// <param name="licenca">(parâmetro entrada) chave da licença do produto.
        /// Caso o parâmetro esteja vazio o Let NÃO irá alterar a chave da variável de ambiente LicencaGarlerexProdut.
        /// Caso o valor da propriedade chave da licença seja inválido o Let NÃO irá alterar a chave da variável de ambiente
        /// LicencaGarlerexProdut.</param>
        /// <returns>retorna o XML de resultado</returns> 
        internal string NFeImobilizarItemEv(string siglaWS, ref int tpAmbcStatGravacao, string nomeCertificado, string versao, int tpAutor,
                                                     string CNPJCPFAutor, string cOrgaoAutor, string chaveNFe, string dhEvento, int nSeqEvento, string verAplic, string gImobilizacao,
                                                    string pathXMLRetEvento, out string msgResulGravacao, out string nProt, out string dProt, out string msgDados, out string msgRetWS,
                                                    out int cStat, out string msgResult, string proxy, string usuario, string senha, string licenca)
        {

            // Trimming runs before validation, so null arguments throw rather than producing a
            // message.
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
            string retornoWSXML;

            // True stops the call. Path errors only set msgResult and the send goes on.
            if (ValidaNFeImobilizarItem(ref msgResult, "NFeImobilizarItemEv:", siglaWS, versao, chaveNFe, tpAmbcStatGravacao, pathXMLRetEvento)) return "";
            

            // tpAmbcStatGravacao holds the ambiente on entry; it is used here and in the send
            // before it is reused as the save status.
            if (!ValidaLicenca.ValidarLicenca(licenca, tpAmbcStatGravacao, ValidaLicenca.Produto.NFeLibrary,
                                               out msgResult, out cStat, true, CNPJCPFAutor))
            {
                msgResult = "NFeImobilizarItemEv: " + msgResult;
                return "";
            }

            // The store lookup runs only when the name is empty, and a certificate it finds
            // supplies its Subject as the name.
            if (string.IsNullOrEmpty(nomeCertificado))
            {
                X509Certificate2 cert = PegaCertRepositorX509Store.PegarCertRepositorX509Store(out msgResult, out cStat, nomeCertificado);
                if (cStat == (int)ErrosMessagens.CodigoErros.ErroBucandoCertificadoDigital) return "";
                if (cert != null) nomeCertificado = cert.Subject;
            }

            Util util = new Util();
            retornoWSXML = util.ev211130_imobilizaItem(siglaWS, tpAmbcStatGravacao, nomeCertificado, versao, tpAutor,
                                                                    CNPJCPFAutor, cOrgaoAutor, chaveNFe, dhEvento, nSeqEvento, verAplic, gImobilizacao,
                                                                    ref nProt, ref dProt, ref msgDados, ref msgRetWS, ref cStat, ref msgResult, proxy, usuario, senha, licenca);
            // From here on the ref parameter reports the save: 0 when the file is written or no
            // save is attempted, -1 when writing fails.
            tpAmbcStatGravacao = 0;
            // Without XML or without a protocol number, nothing is saved and "" is returned, even
            // if the service answered.
            if (retornoWSXML == "" || nProt == "")
            {
                dProt = "";
                return "";
            }

            if (pathXMLRetEvento != "" && !ManipulaArquivos.GravarArquivo(out msgResulGravacao, retornoWSXML, pathXMLRetEvento))
            {
                tpAmbcStatGravacao = -1;
            }

            return retornoWSXML;

        }



        /// <summary>
        /// True means invalid and stops the caller. The path checks set a message but return false.
        /// </summary>
        private bool ValidaNFeImobilizarItem(ref string msgResultado, string NOME_FUNCAO, string siglaWS, string versao, string chaveNFe,
                                                    int tipoAmbiente, string pathXMLRetEvento)
        {

            if (string.IsNullOrEmpty(siglaWS))
            {
                msgResultado = NOME_FUNCAO +
                                " a sigla do WS (SP, SVRS, SCAN, SVAN, MG, etc) é obrigatória! Note que a sigla do WS " +
                                "não é necessariamente a sigla da UF. Se a UF não tiver servidor próprio, por exemplo a sigla será SVAN ou SVRS.";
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
            if (string.IsNullOrEmpty(pathXMLRetEvento) || pathXMLRetEvento.ToUpper().EndsWith(".XML") == false)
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
        /// Funçao para gerar a string XML com o grupo do gImobilizacao utilizado no evento de NFeImobilizarItemEv.
        /// </summary>
        /// <param name="nItem">(parâmetro de entrada) Número do item da NF-e sujeito a um XML com os conteúdo do grupo de imobilização</param>
        /// <param name="vIBS">(parâmetro de entrada) Valor da parcela estadual do IBS da operação</param>
        /// <param name="vCBS">(parâmetro de entrada) Valor da CBS da operação</param>
        /// <param name="qImobilizado">(parâmetro de entrada) Quantidade que dará entrada no ativo</param>
        /// <param name="uImobilizado">(parâmetro de entrada) Unidade que esta como item imobilizado</param>
        /// <returns>String XML com o grupo de imobilizado que será informado no evento NFeImobilizarItemEv </returns>
        internal string NFeGerargImobilizacao(int nItem, double vIBS, double vCBS, double qImobilizado, string uImobilizado)
        {
            // The numbers are written with XElement's invariant formatting, for example 12.5
            // becomes "12.5" whatever the culture.
            XElement objDoc = new XElement("gImobilizacao",
                    new XElement("nItem", nItem),
                    new XElement("vIBS", vIBS),
                    new XElement("vCBS", vCBS),
                    new XElement("gControleEstoque",
                        new XElement("qImobilizado", qImobilizado),
                        new XElement("uImobilizado", uImobilizado)));

            return objDoc.ToString();
        }



    }
}
