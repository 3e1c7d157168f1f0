using NFeGarlerex.Ferramentas;
using NFe_Util_2G;
using System.Security.Cryptography.X509Certificates;

namespace NFeGarlerex.Servicos
{
    /// <summary>
    /// Classe que implementa os webservice de consulta da NFE
    /// </summary>
    class NFeDistribuicaoDFe
    {

        /// <summary>
        /// Consultar Distribuição da NFe
        /// </summary>
        /// <param name="siglaWS">Sigla da WS, Ex. SCAN, SP, SVAN, SVRS, etc</param>
        /// <param name="tipoAmbiente">Tipo: 1-Produção, 2-Homologação</param>
        /// <param name="nomeCertificado">Nome do certificado a ser Utilizado</param>
        /// <param name="versao">Passar "1.00" ou "2.00"</param>
        /// <param name="msgDados">Mensagem passada</param>
        /// <param name="msgRetWS">Retorno do WebService</param>
        /// <param name="cStat">Código do retorno do WebService</param>
        /// <param name="msgResultado">Resultado descritivo do processamento do evento</param>
        /// <param name="CNPJ">CNPJ do certificado do emissor
        /// Ambiente nacional: Informar o CNPJ do certificado digital do emissor, raiz da cadeia definida (AC SERPRO).
        /// EPP: Informar o CNPJ do certificado digital da filial da EPP que enviou NF-e ou o CNPJ do certificado digital do emissor Nacional, raiz da cadeia definida (AC SERPRO).
        /// Não pode ser informado o CNPJ da Matriz da EPP.
        /// </param>
        /// <param name="cUF">Código do órgão de distribuição no SEFAZ Virtual que deverá atender a consulta. O caracter “0” nesse campo indica que o SEFAZ Virtual utilizará o critério automático de distribuição. A ausência desse campo significa que a informação não foi preenchida. Consultar o Informe técnico 228.</param>
        /// <param name="NSU">Último nsu que foi recebido pelo Destinatário ou pelo Fisco. O web-service retorna o próximo registro subsequente a este nsu numa cadeia anterior a 15 min. Para a consulta, se for informado o NSU. Se o campo não for preenchendo, o web-service assume o valor “Zero”.</param>
        /// <param name="verAplic">Versão do aplicativo do órgão de atendimento</param>
        /// <param name="dhResp">Data e hora da resposta</param>
        /// <param name="ultNSU">Último NSU pesquisado</param>
        /// <param name="maxNSU">Maior NSU disponível para ser pesquisado</param>
        /// <param name="NSUXML">XML matriz que retorna informações do documento comprobatório</param>
        /// <param name="schemaXML">Schema definido pelo WebService</param>
        /// <param name="qtdeDocto">Quantidade de documentos localizados nesta pesquisa</param>
        /// <param name="consultarNSU">True para consultar um NSU específico; False para distribuir a partir do NSU</param>
        /// <param name="proxy">Proxy</param>
        /// <param name="usuario">Usuário do proxy</param>
        /// <param name="senha">Senha do proxy</param>
        /// <param name="licenca">Licença CNPJ E Chave</param>
        /// <returns>string XML retornado pelo webservice</returns>
        public string DistribuirDFe(string siglaWS,
                                      int tipoAmbiente,
                                      string nomeCertificado,
                                      string versao,
                                      out string msgDados,
                                      out string msgRetWS,
                                      out int cStat,
                                      out string msgResultado,
                                      string CNPJ, string cUF, string NSU,
                                      out string verAplic,
                                      out string dhResp,
                                      out string ultNSU,
                                      out string maxNSU,
                                      out string NSUXML,
                                      out string schemaXML,
                                      out int qtdeDocto,
                                      bool consultarNSU,
                                      string proxy,
                                      string usuario,
                                      string senha,
                                      string licenca)
        {
            // Every out value starts empty or zero. Whichever branch below is taken, the outs it
            // does not fill keep these values.
            cStat = 0;
            qtdeDocto = 0;
            msgDados = "";
            msgRetWS = "";
            msgResultado = "";
            verAplic = "";
            dhResp = "";
            ultNSU = "";
            maxNSU = "";
            NSUXML = "";
            schemaXML = "";
            string XML = "";
            // Only digits are kept. A CNPJ made only of punctuation becomes empty and fails
            // validation.
            CNPJ = TrataDados.RetornaApenasNumeros(CNPJ);

            // This validator returns true on success.
            if (!ValidarDistribuirDFe("NFeDistribuicaoDFe:", ref msgResultado, versao, tipoAmbiente, CNPJ)) return "";

            Util util = new Util();

            if (string.IsNullOrEmpty(nomeCertificado))
            {
                // A return above 5402 from PegaNomeCertificado counts as a failure to find a
                // certificate.
                if (util.PegaNomeCertificado(ref nomeCertificado, ref msgResultado) > 5402)
                    return "";
            }

            #region Valida Licença de Uso
            if (!ValidaLicenca.ValidarLicenca(licenca, tipoAmbiente, ValidaLicenca.Produto.NFeLibrary, out msgResultado, out cStat, true, CNPJ))
            {
                msgResultado = "NFeDistribuicaoDFe: " + msgResultado;
                return "";
            }
            #endregion

            // consNSU queries one NSU and fills NSUXML and schemaXML. distNSU distributes from NSU
            // onwards and fills qtdeDocto instead.
            if (consultarNSU)
                XML = util.consNSU(siglaWS, tipoAmbiente, nomeCertificado, versao, ref msgDados, ref msgRetWS, ref cStat, ref msgResultado, CNPJ, cUF, NSU, ref verAplic, ref dhResp, ref ultNSU, ref maxNSU, ref NSUXML, ref schemaXML, proxy, usuario, senha, licenca);
            else
                XML = util.distNSU(siglaWS, tipoAmbiente, nomeCertificado, versao, ref msgDados, ref msgRetWS, ref cStat, ref msgResultado, CNPJ, cUF, NSU, ref verAplic, ref dhResp, ref ultNSU, ref maxNSU, ref qtdeDocto, proxy, usuario, senha, licenca);

            // Only 137, 214 and 5001 get a prefix added to the message. 138 and any other cStat
            // leave it as the service set it. The XML is returned whatever the cStat.
            switch (cStat)
            {
                case 137: msgResultado = "NFeDistribuicaoDFe: falha na consulta de destinação: " + msgResultado; break;
                case 138: break;
                case 214: msgResultado = "NFeDistribuicaoDFe: rejeição da consulta de destinação: " + msgResultado; break;
                case 5001: msgResultado = "NFeDistribuicaoDFe: erro na consulta de destinação: " + msgResultado; break;
            }

            return XML;
        }

        /// <summary>
        /// Validar Campo Consulta Chave NFe
        /// </summary>
        /// <param name="NOME_FUNCAO">Nome da Função</param>
        /// <param name="msgResultado">Mensagem de resultado</param>
        /// <param name="versao">Versão</param>
        /// <param name="tipoAmbiente">Tipo do ambiente 1-Produção; 2-Homologação</param>
        /// <param name="CNPJ">CNPJ Destinatário</param>
        /// <returns>True se não houve erro nas validações</returns>
        private bool ValidarDistribuirDFe(string NOME_FUNCAO, ref string msgResultado, string versao, int tipoAmbiente, string CNPJ)
        {
            if (string.IsNullOrEmpty(versao))
            {
                msgResultado = NOME_FUNCAO + " obrigatório informar a versão.";
                return false;
            }

            if ((tipoAmbiente < 1) || tipoAmbiente > 2)
            {
                msgResultado = NOME_FUNCAO + " o tipo de ambiente informado não é válido! Os valores possíveis são: 1-Produção ou 2-Homologação.";
                return false;
            }

            if (string.IsNullOrEmpty(CNPJ))
            {
                msgResultado = NOME_FUNCAO + " CNPJ informado não é válido.";
                return false;
            }

            return true;
        }
    }
}
