// Stand-in for the outside library NFe_Util_2G (class Util): the tax-reform (IBS/CBS) events.
// Only the members that src/ calls, with the signatures its callers need. Each member sends its
// event (the code in its name) through EnviarEvento to the national environment (cOrgao 91, as
// the public layout gives for these events): detEvento holds descEvento, the caller's cOrgaoAutor,
// tpAutor and verAplic, then the event's own field or the group XML the caller passes, as given.
namespace NFe_Util_2G
{
    public partial class Util
    {
        /// <summary>
        /// Every public method here differs only in the fixed event code and description it passes
        /// to EventoReforma and in its last detEvento piece, which is either one field built with C
        /// or the group XML string handed through unchanged. EventoReforma passes all six ref
        /// results straight into EnviarEvento, so whatever EnviarEvento writes to nProt, dProt,
        /// msgDados, msgRetWS, cStat and msgResult reaches the caller's own variables. siglaWS,
        /// proxy, usuario, senha and licenca are accepted by every public method but never passed
        /// on. tpAmbcStatGravacao fills the tpAmb slot and tpAutorcStat fills the cStat slot.
        /// </summary>
        private const string OrgaoReforma = "91";

        // One tax-reform event; on a rejection "" with nProt "".
        private string EventoReforma(string tpEvento, string descEvento, string campos, int tpAmb, string nomeCertificado, string versao, int tpAutor, string CNPJCPFAutor, string cOrgaoAutor,
            string chaveNFe, string dhEvento, int nSeqEvento, string verAplic, ref string nProt, ref string dProt, ref string msgDados, ref string msgRetWS, ref int cStat, ref string msgResult)
        {
            return EnviarEvento(OrgaoReforma, tpAmb, nomeCertificado, CNPJCPFAutor, chaveNFe, dhEvento, tpEvento, nSeqEvento, versao,
                C("descEvento", descEvento) + C("cOrgaoAutor", cOrgaoAutor) + C("tpAutor", tpAutor) + C("verAplic", verAplic) + campos,
                ref msgDados, ref msgRetWS, ref cStat, ref msgResult, ref nProt, ref dProt);
        }

        // 1 call site(s): src/NFeGarlerex/Servicos/NFeCancelaEventoEv.cs:113
        // Cancellation of an event 110001: the authority needs the event tpEventoAut with protocol nProtEvento (650).
        public string ev110001_cancEvento(string siglaWS, int tpAmbcStatGravacao, string nomeCertificado, string versao, int tipoAutor, string CNPJCPFAutor, string cOrgaoAutor, string chaveNFe, string dhEvento, int nSeqEvento, string verAplic, string tpEventoAut, string nProtEventoCancelar, ref string nProt, ref string dProt, ref string msgDados, ref string msgRetWS, ref int tpAutorcStat, ref string msgResult, string proxy, string usuario, string senha, string licenca)
        {
            return EventoReforma("110001", "Cancelamento de Evento", C("tpEventoAut", tpEventoAut) + C("nProtEvento", nProtEventoCancelar), tpAmbcStatGravacao, nomeCertificado, versao, tipoAutor,
                CNPJCPFAutor, cOrgaoAutor, chaveNFe, dhEvento, nSeqEvento, verAplic, ref nProt, ref dProt, ref msgDados, ref msgRetWS, ref tpAutorcStat, ref msgResult);
        }

        // 1 call site(s): src/NFeGarlerex/Servicos/NFeInformaPagtoEv.cs:82
        // The layout's only field, indQuitacao, is fixed at 1 (full payment).
        public string ev112110_informaPagto(string siglaWS, int tpAmb, string nomeCertificado, string versao, int tpAutor, string CNPJCPFAutor, string cOrgaoAutor, string chaveNFe, string dhEvento, int nSeqEvento, string verAplic, ref string nProt, ref string dProt, ref string msgDados, ref string msgRetWS, ref int cStat, ref string msgResult, string proxy, string usuario, string senha, string licenca)
        {
            return EventoReforma("112110", "Informação de efetivo pagamento integral para liberar crédito presumido do adquirente", C("indQuitacao", 1), tpAmb, nomeCertificado, versao, tpAutor,
                CNPJCPFAutor, cOrgaoAutor, chaveNFe, dhEvento, nSeqEvento, verAplic, ref nProt, ref dProt, ref msgDados, ref msgRetWS, ref cStat, ref msgResult);
        }

        // 1 call site(s): src/NFeGarlerex/Servicos/NFeImportaALC_ZFMNaoConvertidaIsencaoEv.cs:84
        public string ev112120_ImpALCZFM(string siglaWS, int tpAmbcStatGravacao, string nomeCertificado, string versao, int tpAutor, string CNPJCPFAutor, string cOrgaoAutor, string chaveNFe, string dhEvento, int nSeqEvento, string verAplic, string gConsumoZFM, ref string nProt, ref string dProt, ref string msgDados, ref string msgRetWS, ref int cStat, ref string msgResult, string proxy, string usuario, string senha, string licenca)
        {
            return EventoReforma("112120", "Importação em ALC/ZFM não convertida em isenção", gConsumoZFM, tpAmbcStatGravacao, nomeCertificado, versao, tpAutor,
                CNPJCPFAutor, cOrgaoAutor, chaveNFe, dhEvento, nSeqEvento, verAplic, ref nProt, ref dProt, ref msgDados, ref msgRetWS, ref cStat, ref msgResult);
        }

        // 1 call site(s): src/NFeGarlerex/Servicos/NFeInfPerecimentoPerdaRouboFurtoCIF_Ev.cs:105
        public string ev112130_perdaCIF(string siglaWS, int tpAmbcStatGravacao, string nomeCertificado, string versao, int tpAutor, string CNPJCPFAutor, string cOrgaoAutor, string chaveNFe, string dhEvento, int nSeqEvento, string verAplic, string gPerecimento, ref string nProt, ref string dProt, ref string msgDados, ref string msgRetWS, ref int cStat, ref string msgResult, string proxy, string usuario, string senha, string licenca)
        {
            return EventoReforma("112130", "Perecimento, perda, roubo ou furto durante o transporte contratado pelo fornecedor", gPerecimento, tpAmbcStatGravacao, nomeCertificado, versao, tpAutor,
                CNPJCPFAutor, cOrgaoAutor, chaveNFe, dhEvento, nSeqEvento, verAplic, ref nProt, ref dProt, ref msgDados, ref msgRetWS, ref cStat, ref msgResult);
        }

        // 1 call site(s): src/NFeGarlerex/Servicos/NFeInformaNaoOcorrFornecPgtoAntecipadoEv.cs:85
        public string ev112140_naoOcFornPagAnt(string siglaWS, int tpAmbcStatGravacao, string nomeCertificado, string versao, int tpAutor, string CNPJCPFAutor, string cOrgaoAutor, string chaveNFe, string dhEvento, int nSeqEvento, string verAplic, string gItemNaoFornecido, ref string nProt, ref string dProt, ref string msgDados, ref string msgRetWS, ref int cStat, ref string msgResult, string proxy, string usuario, string senha, string licenca)
        {
            return EventoReforma("112140", "Fornecimento não realizado com pagamento antecipado", gItemNaoFornecido, tpAmbcStatGravacao, nomeCertificado, versao, tpAutor,
                CNPJCPFAutor, cOrgaoAutor, chaveNFe, dhEvento, nSeqEvento, verAplic, ref nProt, ref dProt, ref msgDados, ref msgRetWS, ref cStat, ref msgResult);
        }

        // 1 call site(s): src/Garlerex/Servicos/NFe/NFeAtualizaDtPrevEntregaEV.cs:133
        public string ev112150_atualizaDataPrevEntrega(string siglaWS, int tpAmb, string nomeCertificado, string versao, int tpAutor, string CNPJCPFAutor, string cOrgaoAutor, string chaveNFe, string dhEvento, int nSeqEvento, string verAplic, string dPrevEntrega, ref string nProt, ref string dProt, ref string msgDados, ref string msgRetWS, ref int cStat, ref string msgResult, string proxy, string usuario, string senha, string licenca)
        {
            return EventoReforma("112150", "Atualização da Data de Previsão de Entrega", C("dPrevEntrega", dPrevEntrega), tpAmb, nomeCertificado, versao, tpAutor,
                CNPJCPFAutor, cOrgaoAutor, chaveNFe, dhEvento, nSeqEvento, verAplic, ref nProt, ref dProt, ref msgDados, ref msgRetWS, ref cStat, ref msgResult);
        }

        // 1 call site(s): src/NFeGarlerex/Servicos/NFeSolicitaApropCredPresumidoEv.cs:79
        public string ev211110_credPresumido(string siglaWS, int tpAmbcStatGravacao, string nomeCertificado, string versao, int tpAutor, string CNPJCPFAutor, string cOrgaoAutor, string chaveNFe, string dhEvento, int nSeqEvento, string verAplic, string gCredPres, ref string nProt, ref string dProt, ref string msgDados, ref string msgRetWS, ref int cStat, ref string msgResult, string proxy, string usuario, string senha, string licenca)
        {
            return EventoReforma("211110", "Solicitação de Apropriação de crédito presumido", gCredPres, tpAmbcStatGravacao, nomeCertificado, versao, tpAutor,
                CNPJCPFAutor, cOrgaoAutor, chaveNFe, dhEvento, nSeqEvento, verAplic, ref nProt, ref dProt, ref msgDados, ref msgRetWS, ref cStat, ref msgResult);
        }

        // 1 call site(s): src/NFeGarlerex/Servicos/NFeDestinaConsumoPessoalEv.cs:107
        public string ev211120_destConsumo(string siglaWS, int tpAmbcStatGravacao, string nomeCertificado, string versao, int tpAutor, string CNPJCPFAutor, string cOrgaoAutor, string chaveNFe, string dhEvento, int nSeqEvento, string verAplic, string gConsumo, ref string nProt, ref string dProt, ref string msgDados, ref string msgRetWS, ref int cStat, ref string msgResult, string proxy, string usuario, string senha, string licenca)
        {
            return EventoReforma("211120", "Destinação de item para consumo pessoal", gConsumo, tpAmbcStatGravacao, nomeCertificado, versao, tpAutor,
                CNPJCPFAutor, cOrgaoAutor, chaveNFe, dhEvento, nSeqEvento, verAplic, ref nProt, ref dProt, ref msgDados, ref msgRetWS, ref cStat, ref msgResult);
        }

        // 1 call site(s): src/NFeGarlerex/Servicos/NFeInfPerecimentoPerdaRouboFurtoFOB_Ev.cs:93
        public string ev211124_perdaFOB(string siglaWS, int tpAmbcStatGravacao, string nomeCertificado, string versao, int tpAutor, string CNPJCPFAutor, string cOrgaoAutor, string chaveNFe, string dhEvento, int nSeqEvento, string verAplic, string gPerecimento, ref string nProt, ref string dProt, ref string msgDados, ref string msgRetWS, ref int cStat, ref string msgResult, string proxy, string usuario, string senha, string licenca)
        {
            return EventoReforma("211124", "Perecimento, perda, roubo ou furto durante o transporte contratado pelo adquirente", gPerecimento, tpAmbcStatGravacao, nomeCertificado, versao, tpAutor,
                CNPJCPFAutor, cOrgaoAutor, chaveNFe, dhEvento, nSeqEvento, verAplic, ref nProt, ref dProt, ref msgDados, ref msgRetWS, ref cStat, ref msgResult);
        }

        // 1 call site(s): src/NFeGarlerex/Servicos/NFeAceitaDebitoEv.cs:70
        public string ev211128_aceiteDebito(string siglaWS, int tpAmbcStatGravacao, string nomeCertificado, string versao, int tpAutor, string CNPJCPFAutor, string cOrgaoAutor, string chaveNFe, string dhEvento, int nSeqEvento, string verAplic, string indAceitacao, ref string nProt, ref string dProt, ref string msgDados, ref string msgRetWS, ref int cStat, ref string msgResult, string proxy, string usuario, string senha, string licenca)
        {
            return EventoReforma("211128", "Aceite de débito na apuração por emissão de nota de crédito", C("indAceitacao", indAceitacao), tpAmbcStatGravacao, nomeCertificado, versao, tpAutor,
                CNPJCPFAutor, cOrgaoAutor, chaveNFe, dhEvento, nSeqEvento, verAplic, ref nProt, ref dProt, ref msgDados, ref msgRetWS, ref cStat, ref msgResult);
        }

        // 1 call site(s): src/Garlerex/Servicos/NFe/NFeImobilizaItemEv.cs:111
        public string ev211130_imobilizaItem(string siglaWS, int tpAmbcStatGravacao, string nomeCertificado, string versao, int tpAutor, string CNPJCPFAutor, string cOrgaoAutor, string chaveNFe, string dhEvento, int nSeqEvento, string verAplic, string gImobilizacao, ref string nProt, ref string dProt, ref string msgDados, ref string msgRetWS, ref int cStat, ref string msgResult, string proxy, string usuario, string senha, string licenca)
        {
            return EventoReforma("211130", "Imobilização de Item", gImobilizacao, tpAmbcStatGravacao, nomeCertificado, versao, tpAutor,
                CNPJCPFAutor, cOrgaoAutor, chaveNFe, dhEvento, nSeqEvento, verAplic, ref nProt, ref dProt, ref msgDados, ref msgRetWS, ref cStat, ref msgResult);
        }

        // 1 call site(s): src/NFeGarlerex/Servicos/NFeSolicitaApropCredCombustivelEv.cs:93
        public string ev211140_credCombustivel(string siglaWS, int tpAmbcStatGravacao, string nomeCertificado, string versao, int tpAutor, string CNPJCPFAutor, string cOrgaoAutor, string chaveNFe, string dhEvento, int nSeqEvento, string verAplic, string gConsumoComb, ref string nProt, ref string dProt, ref string msgDados, ref string msgRetWS, ref int cStat, ref string msgResult, string proxy, string usuario, string senha, string licenca)
        {
            return EventoReforma("211140", "Solicitação de Apropriação de Crédito de Combustível", gConsumoComb, tpAmbcStatGravacao, nomeCertificado, versao, tpAutor,
                CNPJCPFAutor, cOrgaoAutor, chaveNFe, dhEvento, nSeqEvento, verAplic, ref nProt, ref dProt, ref msgDados, ref msgRetWS, ref cStat, ref msgResult);
        }

        // 1 call site(s): src/Garlerex/Servicos/NFe/NFeSolicitaApropCredBensServAdquirenteEv.cs:107
        public string ev211150_credBensServicos(string siglaWS, int tpAmbcStatGravacao, string nomeCertificado, string versao, int tpAutor, string CNPJCPFAutor, string cOrgaoAutor, string chaveNFe, string dhEvento, int nSeqEvento, string verAplic, string gCredito, ref string nProt, ref string dProt, ref string msgDados, ref string msgRetWS, ref int cStat, ref string msgResult, string proxy, string usuario, string senha, string licenca)
        {
            return EventoReforma("211150", "Solicitação de Apropriação de Crédito para bens e serviços que dependem de atividade do adquirente", gCredito, tpAmbcStatGravacao, nomeCertificado,
                versao, tpAutor, CNPJCPFAutor, cOrgaoAutor, chaveNFe, dhEvento, nSeqEvento, verAplic, ref nProt, ref dProt, ref msgDados, ref msgRetWS, ref cStat, ref msgResult);
        }

        // 1 call site(s): src/NFeGarlerex/Servicos/NFeManifestaPedTransCredIBSEv.cs:109
        public string ev212110_transCredIBS(string siglaWS, int tpAmbcStatGravacao, string nomeCertificado, string versao, int tpAutor, string CNPJCPFAutor, string cOrgaoAutor, string chaveNFe, string dhEvento, int nSeqEvento, string verAplic, string indAceitacao, ref string nProt, ref string dProt, ref string msgDados, ref string msgRetWS, ref int cStat, ref string msgResult, string proxy, string usuario, string senha, string licenca)
        {
            return EventoReforma("212110", "Manifestação sobre Pedido de Transferência de Crédito de IBS em Operações de Sucessão", C("indAceitacao", indAceitacao), tpAmbcStatGravacao,
                nomeCertificado, versao, tpAutor, CNPJCPFAutor, cOrgaoAutor, chaveNFe, dhEvento, nSeqEvento, verAplic, ref nProt, ref dProt, ref msgDados, ref msgRetWS, ref cStat, ref msgResult);
        }

        // 1 call site(s): src/NFeGarlerex/Servicos/NFeManifestaPedTransCredCBSEv.cs:109
        public string ev212120_transCredCBS(string siglaWS, int tpAmbcStatGravacao, string nomeCertificado, string versao, int tpAutor, string CNPJCPFAutor, string cOrgaoAutor, string chaveNFe, string dhEvento, int nSeqEvento, string verAplic, string indAceitacao, ref string nProt, ref string dProt, ref string msgDados, ref string msgRetWS, ref int cStat, ref string msgResult, string proxy, string usuario, string senha, string licenca)
        {
            return EventoReforma("212120", "Manifestação sobre Pedido de Transferência de Crédito de CBS em Operações de Sucessão", C("indAceitacao", indAceitacao), tpAmbcStatGravacao,
                nomeCertificado, versao, tpAutor, CNPJCPFAutor, cOrgaoAutor, chaveNFe, dhEvento, nSeqEvento, verAplic, ref nProt, ref dProt, ref msgDados, ref msgRetWS, ref cStat, ref msgResult);
        }
    }
}
