namespace NFeGarlerex.Ferramentas
{
    /// <summary>
    /// Library error codes: zero means success and every failure is negative.
    /// </summary>
    internal class ErrosMessagens
    {
        public enum CodigoErros
        {
            Sucesso = 0,
            ErroBucandoCertificadoDigital = -1,
            ErroSalvandoArquivo = -2,
            ErroCarregandoArqJXML = -3,
            ErroValidandoXML = -4,
            ErroParametroInvalido = -5,
            ErroWebServiceNaoRespondeu = -6,
            ErroProcessandoSolicitacao = -7,
            ErroMunicipioNaoSuportado = -8,
            ErroArquivoNaoSalvo = -9,
            ErroCancelamento = -10,
            ErroTratarRetorno = -11,
            ErroVersaoNaoSuportada = -12,
            ErroDesconhecido = -9999
        }
        /// <summary>
        /// The web-service outcomes are mapped to distinct codes so they never clash with the
        /// CodigoErros values.
        /// </summary>
        public enum CodigoRetWebService
        {
            RPSNaoRecebido = -1001,  // 1, Rejeição: RPS não Recebido
            RPSNaoProcessado = -1002,  // 2, Rejeição: RPS não Processado
            RPSProcessadoComErro = -1003,  // 3, Rejeição: RPS Processado com Erro
            RPSProcessadoComSucesso = 1000,  // 1, Normal: RPS Processado com Sucesso
            RequisicaoProcessadaPeloWS = 1001,  // 2, Normal: Requisição Processada pelo WS
        }
    }
}
