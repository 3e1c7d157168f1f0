using NFeGarlerex.Ferramentas;
using NFe_Util_2G;
using System.Security.Cryptography.X509Certificates;

namespace NFeGarlerex.Servicos
{
    /// <summary>
    /// Classe que implementa os webservice de consulta da NFE
    /// </summary>
    class NFeConsultaChNFe
    {
        /// <summary>
        /// Consulta NFe cStat=138 Documento localizado / cStat=137 NSU sem NFE
        /// </summary>
        /// <param name="siglaWS">Sigla da WS, Ex. SCAN, SP, SVAN, SVRS, etc</param>
        /// <param name="tipoAmbiente">Tipo: 1-Produção, 2-Homologação</param>
        /// <param name="nomeCertificado">Nome do certificado a ser Utilizado</param>
        /// <param name="versao">Passar "1.00" ou "2.00"</param>
        /// <param name="msgDados">Mensagem passada</param>
        /// <param name="msgRetWS">Retorno do WebService</param>
        /// <param name="cStat">Código do retorno do WebService</param>
        /// <param name="msgResultado">Resultado descritivo do processamento do evento</param>
        /// <param name="CNPJ">CNPJ do certificado do transportador
        /// Ambiente nacional: Informar o CNPJ do certificado digital do transportador, raiz da cadeia definida (AC SERPRO).
        /// EPP: Informar o CNPJ do certificado digital da filial da EPP que enviou NF-e ou o CNPJ do certificado digital do transportador, raiz da cadeia definida (AC SERPRO).
        /// Não pode ser informado o CNPJ da Matriz da EPP.
        ///  </param>
        /// <param name="chaveNFe">Chave da Nota Fiscal Eletrônica</param>
        /// <param name="verAplic">Versão do aplicativo</param>
        /// <param name="NSUXML">NSUxml</param>
        /// <param name="schemaXML">Schema definido pelo WebService</param>
        /// <param name="proxy">Proxy</param>
        /// <param name="usuario">Usuário do proxy</param>
        /// <param name="senha">Senha do proxy</param>
        /// <param name="licenca">Licença CNPJ E Chave</param>
        /// <returns>string XML retornado pelo webservice</returns>
        public string ConsultarChNFe(string siglaWS,
                                      int tipoAmbiente,
                                      string nomeCertificado,
                                      string versao,
                                      out string msgDados,
                                      out string msgRetWS,
                                      out int cStat,
                                      out string msgResultado,
                                      string CNPJ,
                                      string chaveNFe,
                                      out string verAplic,
                                      out string NSUXML,
                                      out string schemaXML,
                                      string proxy,
                                      string usuario,
                                      string senha,
                                      string licenca)
        {
            // Every out value starts empty or zero, so each early return leaves defined results.
            msgDados = "";
            msgRetWS = "";
            cStat = 0;
            msgResultado = "";
            verAplic = "";
            NSUXML = "";
            schemaXML = "";
            // Only digits are kept. A CNPJ made only of punctuation becomes empty and is rejected
            // by validation.
            CNPJ = TrataDados.RetornaApenasNumeros(CNPJ);

            // This validator returns true on success, and its message is left in msgResultado.
            if (!ValidarConsultarChNFe("NFeConsChNFe:", ref msgResultado, versao, tipoAmbiente, CNPJ, chaveNFe)) return "";

            Util util = new Util();

            if (string.IsNullOrEmpty(nomeCertificado))
            {
                // A return above 5402 from PegaNomeCertificado counts as failure. At or below
                // that, the call goes on with the name it filled in.
                if (util.PegaNomeCertificado(ref nomeCertificado, ref msgResultado) > 5402)
                    return "";
            }

            #region Valida Licença de Uso
            // Here the licence is checked after the certificate lookup, and with the digits-only
            // CNPJ.
            if (!ValidaLicenca.ValidarLicenca(licenca, tipoAmbiente, ValidaLicenca.Produto.NFeLibrary, out msgResultado, out cStat, true, CNPJ))
            {
                msgResultado = "NFeConsChNFe: " + msgResultado;
                return "";
            }
            #endregion

            // The service result, cStat and messages are passed straight back to the caller.
            return util.consChNFe(siglaWS, tipoAmbiente, nomeCertificado, versao, ref msgDados, ref msgRetWS, ref cStat, ref msgResultado, CNPJ, chaveNFe, ref verAplic, ref NSUXML, ref schemaXML, proxy, usuario, senha, licenca);
        }

        /// <summary>
        /// Validar Campo Consulta Chave NFe
        /// </summary>
        /// <param name="NOME_FUNCAO">Nome da Função</param>
        /// <param name="msgResultado">Mensagem de resultado</param>
        /// <param name="versao">Versão</param>
        /// <param name="tipoAmbiente">Tipo do ambiente 1-Produção; 2-Homologação</param>
        /// <param name="CNPJ">CNPJ Destinatário</param>
        /// <param name="chaveNFe">Chave da Nota Fiscal Eletrônica</param>
        /// <returns>True se não houve erro nas validações</returns>
        private bool ValidarConsultarChNFe(string NOME_FUNCAO, ref string msgResultado, string versao, int tipoAmbiente, string CNPJ, string chaveNFe)
        {
            if (string.IsNullOrEmpty(versao))
            {
                msgResultado = NOME_FUNCAO + " obrigatório informar a versão.";
                return false;
            }

            // Only presence is checked here; the key length is not.
            if (string.IsNullOrEmpty(chaveNFe))
            {
                msgResultado = NOME_FUNCAO + " obrigatório informar a chave da NF-e.";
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
