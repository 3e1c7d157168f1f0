using System;
using NFeGarlerex.Ferramentas;
using NFe_Util_2G;
using System.Security.Cryptography.X509Certificates;

namespace NFeGarlerex.Servicos
{
    /// <summary>
    /// Classe que implementa o serviço de Cancelar Evento
    /// </summary>
    class NFeCancelaEventoEv
    {
        /// <summary>
        /// Cancela Evento cStat = 128 Lote de Evento Processado / cStat = 135 Evento registrado e vinculado a NF-e
        /// </summary>
        /// <param name="siglaWS">Sigla da WS, Ex. SCAN, SP, SVAN, SVRS, etc</param>
        /// <param name="tpAmbcStatGravacao">Tipo: 1-Produção, 2-Homologação. Retorna -1 se houve falha na gravação do XML</param>
        /// <param name="nomeCertificado">Nome do certificado a ser utilizado</param>
        /// <param name="versao">Passar "1.00" ou "2.00"</param>
        /// <param name="tpAutorcStat">Passar 1 = EMISSÃO PRÓPRIA ou 2 = EMISSÃO DE TERCEIROS. Retorna o cStat do processamento</param>
        /// <param name="CNPJCPFAutor">CNPJ do autor do evento</param>
        /// <param name="cOrgaoAutor">Código do órgão do autor do evento</param>
        /// <param name="chaveNFe">Chave da NF-e a ser cancelada</param>
        /// <param name="dhEvento">Data/Hora do evento yyyy-MM-ddTHH:mm:ssTZD. Ex. 2009-08-10T13:00:10-03:00</param>
        /// <param name="nSeqEvento">Código sequencial referente ao evento (incrementar em caso de multiplos eventos)</param>
        /// <param name="verAplic">Versão do aplicativo emissor da NF-e</param>
        /// <param name="tpEventoAut">Código do evento. Passar "110111"</param>
        /// <param name="nProtEventoCancelar">Número do protocolo obtido no processamento do evento de cancelamento do evento.</param>
        /// <param name="pathXMLRetEvento">
        /// Onde se deseja salvar o XML retornado pelo WebService
        /// Passar em branco("") para não ser gerado
        /// </param>
        /// <param name="msgResultGravacao">Mensagem de resultado da gravação do XML.</param>
        /// <param name="nProt">Retorna o número do Protocolo para Cancelamento</param>
        /// <param name="dProt">Retorna a Data/Hora do protocolo para cancelamento</param>
        /// <param name="msgDados">Mensagem de dados passada para o WebService</param>
        /// <param name="msgRetWS">Mensagem de dados retornada pelo WebService</param>
        /// <param name="msgResult">Resultado descritivo do processamento do evento</param>
        /// <param name="proxy">Proxy</param>
        /// <param name="usuario">Usuário do proxy</param>
        /// <param name="senha">Senha do proxy</param>
        /// <param name="licenca">Licença CNPJ E Chave</param>
        /// <returns>string XML retornado pelo webservice</returns>
        internal string NFeCancelarEventoEv(string siglaWS, ref int tpAmbcStatGravacao, string nomeCertificado, string versao,
            ref int tpAutorcStat, string CNPJCPFAutor, string cOrgaoAutor, string chaveNFe, string dhEvento, int nSeqEvento,
            string verAplic, string tpEventoAut, string nProtEventoCancelar, string pathXMLRetEvento, out string msgResultGravacao,
            out string nProt, out string dProt, out string msgDados, out string msgRetWS, out string msgResult,
            string proxy, string usuario, string senha, string licenca)
        {
            #region Valida parâmetros

            // Every string parameter is trimmed before anything else, so a null argument throws
            // here instead of reaching validation.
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
            // The author CNPJ/CPF is treated before validation, so the licence check and the web
            // service both receive the treated value.
            CNPJCPFAutor = TrataDados.TratarCNPJCPF(CNPJCPFAutor);

            nProt = "";
            dProt = "";
            msgDados = "";
            msgRetWS = "";
            msgResult = "";
            msgResultGravacao = "";
            // tpAutorcStat comes in as the author type and goes out as cStat. The input is copied
            // to tipoAutor first, because the licence and certificate calls overwrite
            // tpAutorcStat.
            int tipoAutor = tpAutorcStat;
            tpAutorcStat = 0;
            string retornoWSXML;

            // This validator returns true when a field fails, which is the inverse of the
            // validators in the query services. Its message is left in msgResult.
            if (ValidaCancelarEventoEv(ref msgResult, "NFeCancelarEventoEv:", siglaWS, versao, chaveNFe, tpAmbcStatGravacao, pathXMLRetEvento))
                return "";

            // The licence is checked against the ambient and the treated author document. On
            // failure, msgResult and tpAutorcStat carry its outcome.
            if (!ValidaLicenca.ValidarLicenca(licenca, tpAmbcStatGravacao, ValidaLicenca.Produto.NFeLibrary, out msgResult, out tpAutorcStat, true, CNPJCPFAutor))
            {
                msgResult = "NFeCancelarEventoEv: " + msgResult;
                return "";
            }

            // 2017.06.14 - Obtém o certificado se nome não tiver sido passado
            if (string.IsNullOrEmpty(nomeCertificado))
            {
                // With no certificate name given, one is taken from the store. A -1 in
                // tpAutorcStat stops the call. If cert comes back null without -1, the name stays
                // empty and is passed on as is.
                X509Certificate2 cert = PegaCertRepositorX509Store.PegarCertRepositorX509Store(out msgResult, out tpAutorcStat, nomeCertificado);
                if (tpAutorcStat == (int)ErrosMessagens.CodigoErros.ErroBucandoCertificadoDigital)
                    return "";

                if (cert != null)
                    nomeCertificado = cert.Subject;
            }

            #endregion

            Util util = new Util();
            // The saved tipoAutor is passed as the author type. tpAutorcStat goes by ref to
            // receive the service cStat.
            retornoWSXML = util.ev110001_cancEvento(siglaWS, tpAmbcStatGravacao, nomeCertificado, versao, tipoAutor, CNPJCPFAutor, cOrgaoAutor, chaveNFe, dhEvento, nSeqEvento, verAplic, tpEventoAut,
                nProtEventoCancelar, ref nProt, ref dProt, ref msgDados, ref msgRetWS, ref tpAutorcStat, ref msgResult, proxy, usuario, senha, licenca);
            // From here on, tpAmbcStatGravacao reports the save instead of the ambient: 0 means
            // not attempted or written, and -1 means the write failed.
            tpAmbcStatGravacao = 0;

            // Without a protocol number the event is treated as not registered. dProt is cleared
            // and nothing is saved, even if the service returned XML.
            if (retornoWSXML == "" || nProt == "")
            {
                dProt = "";
                return "";
            }

            // The file is written only when a path was given.
            if (pathXMLRetEvento != "")
            {
                if (!ManipulaArquivos.GravarArquivo(out msgResultGravacao, retornoWSXML, pathXMLRetEvento))
                    tpAmbcStatGravacao = -1;
            }

            return retornoWSXML;
        }

        /// <summary>
        /// Validação dos campos de entrada do método CancelaNFe.
        /// </summary>
        /// <returns>Se ocorreu erro na validação retorna true</returns>
        private bool ValidaCancelarEventoEv(ref string msgResultado, string NOME_FUNCAO, string siglaWS, string versao, string chaveNFe, int tipoAmbiente, string pathXMLRetEvento)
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
    }
}
