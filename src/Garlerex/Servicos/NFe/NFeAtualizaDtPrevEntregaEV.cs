using System;
using System.Security.Cryptography.X509Certificates;
using NFe_Util_2G;
using NFeGarlerex.Ferramentas;

namespace Garlerex.Servicos.NFe
{
    /// <summary>
    /// Classe que invoca o WebService NFERecepcaoEvento
    /// </summary>
    class NFeAtualizaDtPrevEntregaEV
    {
        /// <summary>
        /// Funçao que envia o evento de atualizar a data de previsão da entrega da nota fiscal eletrônica NF-e.
        /// O evento Atualizar a Data de Previsão de Entrega da NF-e é utilizado para fins de informar alterações na data estipulada
        /// para entrega da mercadoria. Pode ocorrer mais de um evento em uma NF.
        /// O Autor do Evento é o próprio Emitente.
        /// 
        /// Obs: 1-Devido aos evento de cancelamento,carta de correção e manifestação do destinatário terem dois autores e não terem 
        /// usuário e senha, este evento não faz tal utilização.
        /// 2-Muitos parâmetros não tem validação de entrada consistente, logo a responsabilidade delas são do Swith do NFe.
        /// Coloquei uma validação de entrada somente nos parâmetros que achei mais importantes (os que chamam mais a atenção).
        /// 
        /// Como o autor do evento será sempre o emitente, não necessitando do usuário e senha, deve-se passar os valores vazios, strings (""), para
        /// os parâmetros: [1] sUsuario: valor do parâmetro é vazio (""), [2] sSenha: valor do parâmetro é vazio (""). Caso o cliente queira utilizar a informação de proxy (não tem problema algum passar as informações de proxy): [3] sURLProxy,
        /// [4] sProxyUser e [5] sProxyPass.
        /// </summary>
        /// <param name="siglaWS">(parâmetro entrada) Sigla do Webservice a ser utilizado.Necessário utilizar a sigla somente no momento em que o cliente utiliza a autenticação
        /// do certificado digital através do número serial do mesmo. Quando o cliente utiliza a opção do Repositório de Certificados o let identifica, a URL o serviço que o cliente esta tentando utilizar.Por que fazer isso? Para validar a autenticação do certificado digital do cliente com a URL do
        /// Servidor do Cliente que dispara o Web Service; caso ocorra a divergência entre a autenticação do
        /// certificado digital com  a URL do servidor do cliente, não irá permitir a consulta do serviço ao Web Service da SEFAZ.Os códigos dos estados são: AM,BA,CE,GO,MG
        /// MS,MT,PE,PR,RJ,RR,RS,SP,SVAN,SVRS.</param>
        /// <param name="tpAmb">(parâmetro entrada) ambiente que será consultado: 1-Produção; 2-Homologação</param>
        /// <param name="nomeCertificado">(parâmetro entrada) Propriedade REQUERIDA . Informa o nome (parcial ou completo) do certificado digital que será 
        /// utilizado para conexão ao Web Service.Esse certificado digital deve-se encontrar no repositório de certificados digitais. Caso esteja em branco 
        /// o serviço utilizará o certificado A1 (arquivo *.pfx). Para maiores informações veja a propriedade abaixo: Ferramentas Necessárias para o
        /// Desenvolvimento da Aplicação</param>
        /// <param name="versao">(parâmetro entrada) versão do leiaute da mensagem XML. Exemplo: 1.00</param>
        /// <param name="tpAutor">(parâmetro entrada) identificador do autor do Evento</param>
        /// <param name="CNPJCPFAutor">(parâmetro entrada) CNPJ/CPF do Autor do Evento
        /// 1-Emitente </param>
        /// <param name="cOrgaoAutor">(parâmetro entrada) código do órgão do Autor do Evento
        /// Para Emissão pelas empresas: cOrgAutor igual a 90</param>
        /// <param name="chaveNFe">(parâmetro entrada) Chave de acesso da NF-e.</param>
        /// <param name="dhEvento">(parâmetro entrada) data e hora do evento</param>
        /// <param name="nSeqEvento">(parâmetro entrada) seqüência do evento para o mesmo tipo de evento.
        /// Não pode existir duas ou mais manifestações com o mesmo Nº SEQ o evento</param>
        /// <param name="verAplic">(parâmetro entrada) Versão do Aplicativo que processou a mensagem
        /// Exemplo: "NFeGarlerex 1_00.00"</param>
        /// <param name="dPrevEntrega">(parâmetro entrada)  data prevista para a entrega da mercadoria. 
        /// Exemplo: 2011-11-15</param>
        /// <param name="pathXMLRetEvento">(parâmetro entrada) local (caminho completo, na forma de UNC, ou simplesmente o mapeamento de drive) onde será gravado o arquivo XML </param>
        /// <param name="nProt">(parâmetro saída) retorno do número do protocolo</param>
        /// <param name="dProt">(parâmetro saída) retorno da data e hora do protocolo</param>
        /// <param name="msgDados">(parâmetro saída) retorno obtido com os pedidos de protocolo e
        /// mensagem de erro enviado com a retorno ao método invocado</param>
        /// <param name="msgRetWS">(parâmetro saída) retorno obtido pelo Web Service</param>
        /// <param name="cStat">(parâmetro saída) retorno pela rotina do código do Status da Mensagem enviado</param>
        /// <param name="cStatGravacao">(parâmetro saída) confirmação se o Xml foi gravado no caminho informado: 0-Sim, -1-Não</param>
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
        /// <returns>retorna o XML resultado</returns>
        internal string NFeAtualizarDtPrevEntregaEV(string siglaWS, int tpAmb, string nomeCertificado, string versao, int tpAutor, string CNPJCPFAutor,
                                                              string cOrgaoAutor, string chaveNFe, string dhEvento, int nSeqEvento, string verAplic,
                                                              string dPrevEntrega, string pathXMLRetEvento, out string nProt, out string dProt,
                                                              out string msgDados, out string msgRetWS, out int cStat, out int cStatGravacao,
                                                              out string msgResult, string proxy, string usuario, string senha, string licenca)
        {

            // Trim and TratarCNPJCPF run before the null checks, so any null string argument
            // throws here instead of producing a message.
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
            cStatGravacao = 0;
            cStat = 0;
            string retornoWSXML;

            // The validator returns true only for a missing sigla, missing versao, a key that is
            // not 44 characters or an ambiente other than 1 or 2. Path problems set msgResult but
            // return false, so the call carries on with that message already set.
            if (ValidaAtualizaDtPrevEntregaEV(ref msgResult, "NFeAtualizarDtPrevEntregaEV:", siglaWS, versao, chaveNFe, tpAmb,
                                                        pathXMLRetEvento)) return "";


            // The licence is checked only after the input checks, and it is checked against the
            // normalised CNPJ/CPF of the author. On failure the licence message is prefixed with
            // the method name.
            if (!ValidaLicenca.ValidarLicenca(licenca, tpAmb, ValidaLicenca.Produto.NFeLibrary,
                                               out msgResult, out cStat, true, CNPJCPFAutor))
            {
                msgResult = "NFeAtualizarDtPrevEntregaEV: " + msgResult;
                return "";
            }

            // This block runs only when nomeCertificado is empty, and it passes that empty name to
            // the store lookup. When a certificate is found, its Subject replaces the name.
            if (string.IsNullOrEmpty(nomeCertificado))
            {
                X509Certificate2 cert = PegaCertRepositorX509Store.PegarCertRepositorX509Store(out msgResult, out cStat, nomeCertificado);
                // A cStat of -1 from the store lookup stops the call, and the lookup's msgResult
                // is returned unchanged.
                if (cStat == (int)ErrosMessagens.CodigoErros.ErroBucandoCertificadoDigital) return "";
                if (cert != null) nomeCertificado = cert.Subject;
            }

            Util util = new Util();
            // nProt, dProt, msgDados, msgRetWS, cStat and msgResult are passed by ref, so whatever
            // the service sets replaces the values reset above.
            retornoWSXML = util.ev112150_atualizaDataPrevEntrega(siglaWS, tpAmb, nomeCertificado, versao, tpAutor,
                                                   CNPJCPFAutor, cOrgaoAutor, chaveNFe, dhEvento, nSeqEvento, verAplic,
                                                   dPrevEntrega, ref nProt, ref dProt, ref msgDados, ref msgRetWS, ref cStat,
                                                   ref msgResult, proxy, usuario, senha, licenca);

            // The file is saved only when the service returned XML and a path was given.
            // cStatGravacao stays 0 on success and becomes -1 when writing fails.
            if (retornoWSXML != "" && pathXMLRetEvento != "")
            {
                string msgResulGravacao = "";
                if (!ManipulaArquivos.GravarArquivo(out msgResulGravacao, retornoWSXML, pathXMLRetEvento))
                {
                    cStatGravacao = -1;
                }

            }

            return retornoWSXML;

        }


        /// <summary>
        /// True means stop. The two path checks write a message but return false, so an invalid or
        /// missing path does not block the send.
        /// </summary>
        private bool ValidaAtualizaDtPrevEntregaEV(ref string msgResultado, string NOME_FUNCAO, string siglaWS, string versao, string chaveNFe,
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
            // A null chaveNFe would throw here, but the caller has already trimmed it, so it
            // cannot reach this point as null.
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
            // The extension check is case-insensitive through ToUpper, so ".xml" and ".XML" are
            // both accepted.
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


    }

}
