// Stand-in for the outside library NFe_Util_2G (class Util): the tax-reform (IBS/CBS) events.
// Only the members that src/ calls, with the signatures its callers need.
using System;

namespace NFe_Util_2G
{
    public partial class Util
    {
        // 1 call site(s): src/NFeGarlerex/Servicos/NFeCancelaEventoEv.cs:113
        public string ev110001_cancEvento(string siglaWS, int tpAmbcStatGravacao, string nomeCertificado, string versao, int tipoAutor, string CNPJCPFAutor, string cOrgaoAutor, string chaveNFe, string dhEvento, int nSeqEvento, string verAplic, string tpEventoAut, string nProtEventoCancelar, ref string nProt, ref string dProt, ref string msgDados, ref string msgRetWS, ref int tpAutorcStat, ref string msgResult, string proxy, string usuario, string senha, string licenca)
        {
            throw new NotImplementedException("The tax-reform (IBS/CBS) events and their group builders work");
        }

        // 1 call site(s): src/NFeGarlerex/Servicos/NFeInformaPagtoEv.cs:82
        public string ev112110_informaPagto(string siglaWS, int tpAmb, string nomeCertificado, string versao, int tpAutor, string CNPJCPFAutor, string cOrgaoAutor, string chaveNFe, string dhEvento, int nSeqEvento, string verAplic, ref string nProt, ref string dProt, ref string msgDados, ref string msgRetWS, ref int cStat, ref string msgResult, string proxy, string usuario, string senha, string licenca)
        {
            throw new NotImplementedException("The tax-reform (IBS/CBS) events and their group builders work");
        }

        // 1 call site(s): src/NFeGarlerex/Servicos/NFeImportaALC_ZFMNaoConvertidaIsencaoEv.cs:84
        public string ev112120_ImpALCZFM(string siglaWS, int tpAmbcStatGravacao, string nomeCertificado, string versao, int tpAutor, string CNPJCPFAutor, string cOrgaoAutor, string chaveNFe, string dhEvento, int nSeqEvento, string verAplic, string gConsumoZFM, ref string nProt, ref string dProt, ref string msgDados, ref string msgRetWS, ref int cStat, ref string msgResult, string proxy, string usuario, string senha, string licenca)
        {
            throw new NotImplementedException("The tax-reform (IBS/CBS) events and their group builders work");
        }

        // 1 call site(s): src/NFeGarlerex/Servicos/NFeInfPerecimentoPerdaRouboFurtoCIF_Ev.cs:105
        public string ev112130_perdaCIF(string siglaWS, int tpAmbcStatGravacao, string nomeCertificado, string versao, int tpAutor, string CNPJCPFAutor, string cOrgaoAutor, string chaveNFe, string dhEvento, int nSeqEvento, string verAplic, string gPerecimento, ref string nProt, ref string dProt, ref string msgDados, ref string msgRetWS, ref int cStat, ref string msgResult, string proxy, string usuario, string senha, string licenca)
        {
            throw new NotImplementedException("The tax-reform (IBS/CBS) events and their group builders work");
        }

        // 1 call site(s): src/NFeGarlerex/Servicos/NFeInformaNaoOcorrFornecPgtoAntecipadoEv.cs:85
        public string ev112140_naoOcFornPagAnt(string siglaWS, int tpAmbcStatGravacao, string nomeCertificado, string versao, int tpAutor, string CNPJCPFAutor, string cOrgaoAutor, string chaveNFe, string dhEvento, int nSeqEvento, string verAplic, string gItemNaoFornecido, ref string nProt, ref string dProt, ref string msgDados, ref string msgRetWS, ref int cStat, ref string msgResult, string proxy, string usuario, string senha, string licenca)
        {
            throw new NotImplementedException("The tax-reform (IBS/CBS) events and their group builders work");
        }

        // 1 call site(s): src/Garlerex/Servicos/NFe/NFeAtualizaDtPrevEntregaEV.cs:133
        public string ev112150_atualizaDataPrevEntrega(string siglaWS, int tpAmb, string nomeCertificado, string versao, int tpAutor, string CNPJCPFAutor, string cOrgaoAutor, string chaveNFe, string dhEvento, int nSeqEvento, string verAplic, string dPrevEntrega, ref string nProt, ref string dProt, ref string msgDados, ref string msgRetWS, ref int cStat, ref string msgResult, string proxy, string usuario, string senha, string licenca)
        {
            throw new NotImplementedException("The tax-reform (IBS/CBS) events and their group builders work");
        }

        // 1 call site(s): src/NFeGarlerex/Servicos/NFeSolicitaApropCredPresumidoEv.cs:79
        public string ev211110_credPresumido(string siglaWS, int tpAmbcStatGravacao, string nomeCertificado, string versao, int tpAutor, string CNPJCPFAutor, string cOrgaoAutor, string chaveNFe, string dhEvento, int nSeqEvento, string verAplic, string gCredPres, ref string nProt, ref string dProt, ref string msgDados, ref string msgRetWS, ref int cStat, ref string msgResult, string proxy, string usuario, string senha, string licenca)
        {
            throw new NotImplementedException("The tax-reform (IBS/CBS) events and their group builders work");
        }

        // 1 call site(s): src/NFeGarlerex/Servicos/NFeDestinaConsumoPessoalEv.cs:107
        public string ev211120_destConsumo(string siglaWS, int tpAmbcStatGravacao, string nomeCertificado, string versao, int tpAutor, string CNPJCPFAutor, string cOrgaoAutor, string chaveNFe, string dhEvento, int nSeqEvento, string verAplic, string gConsumo, ref string nProt, ref string dProt, ref string msgDados, ref string msgRetWS, ref int cStat, ref string msgResult, string proxy, string usuario, string senha, string licenca)
        {
            throw new NotImplementedException("The tax-reform (IBS/CBS) events and their group builders work");
        }

        // 1 call site(s): src/NFeGarlerex/Servicos/NFeInfPerecimentoPerdaRouboFurtoFOB_Ev.cs:93
        public string ev211124_perdaFOB(string siglaWS, int tpAmbcStatGravacao, string nomeCertificado, string versao, int tpAutor, string CNPJCPFAutor, string cOrgaoAutor, string chaveNFe, string dhEvento, int nSeqEvento, string verAplic, string gPerecimento, ref string nProt, ref string dProt, ref string msgDados, ref string msgRetWS, ref int cStat, ref string msgResult, string proxy, string usuario, string senha, string licenca)
        {
            throw new NotImplementedException("The tax-reform (IBS/CBS) events and their group builders work");
        }

        // 1 call site(s): src/NFeGarlerex/Servicos/NFeAceitaDebitoEv.cs:70
        public string ev211128_aceiteDebito(string siglaWS, int tpAmbcStatGravacao, string nomeCertificado, string versao, int tpAutor, string CNPJCPFAutor, string cOrgaoAutor, string chaveNFe, string dhEvento, int nSeqEvento, string verAplic, string indAceitacao, ref string nProt, ref string dProt, ref string msgDados, ref string msgRetWS, ref int cStat, ref string msgResult, string proxy, string usuario, string senha, string licenca)
        {
            throw new NotImplementedException("The tax-reform (IBS/CBS) events and their group builders work");
        }

        // 1 call site(s): src/Garlerex/Servicos/NFe/NFeImobilizaItemEv.cs:111
        public string ev211130_imobilizaItem(string siglaWS, int tpAmbcStatGravacao, string nomeCertificado, string versao, int tpAutor, string CNPJCPFAutor, string cOrgaoAutor, string chaveNFe, string dhEvento, int nSeqEvento, string verAplic, string gImobilizacao, ref string nProt, ref string dProt, ref string msgDados, ref string msgRetWS, ref int cStat, ref string msgResult, string proxy, string usuario, string senha, string licenca)
        {
            throw new NotImplementedException("The tax-reform (IBS/CBS) events and their group builders work");
        }

        // 1 call site(s): src/NFeGarlerex/Servicos/NFeSolicitaApropCredCombustivelEv.cs:93
        public string ev211140_credCombustivel(string siglaWS, int tpAmbcStatGravacao, string nomeCertificado, string versao, int tpAutor, string CNPJCPFAutor, string cOrgaoAutor, string chaveNFe, string dhEvento, int nSeqEvento, string verAplic, string gConsumoComb, ref string nProt, ref string dProt, ref string msgDados, ref string msgRetWS, ref int cStat, ref string msgResult, string proxy, string usuario, string senha, string licenca)
        {
            throw new NotImplementedException("The tax-reform (IBS/CBS) events and their group builders work");
        }

        // 1 call site(s): src/Garlerex/Servicos/NFe/NFeSolicitaApropCredBensServAdquirenteEv.cs:107
        public string ev211150_credBensServicos(string siglaWS, int tpAmbcStatGravacao, string nomeCertificado, string versao, int tpAutor, string CNPJCPFAutor, string cOrgaoAutor, string chaveNFe, string dhEvento, int nSeqEvento, string verAplic, string gCredito, ref string nProt, ref string dProt, ref string msgDados, ref string msgRetWS, ref int cStat, ref string msgResult, string proxy, string usuario, string senha, string licenca)
        {
            throw new NotImplementedException("The tax-reform (IBS/CBS) events and their group builders work");
        }

        // 1 call site(s): src/NFeGarlerex/Servicos/NFeManifestaPedTransCredIBSEv.cs:109
        public string ev212110_transCredIBS(string siglaWS, int tpAmbcStatGravacao, string nomeCertificado, string versao, int tpAutor, string CNPJCPFAutor, string cOrgaoAutor, string chaveNFe, string dhEvento, int nSeqEvento, string verAplic, string indAceitacao, ref string nProt, ref string dProt, ref string msgDados, ref string msgRetWS, ref int cStat, ref string msgResult, string proxy, string usuario, string senha, string licenca)
        {
            throw new NotImplementedException("The tax-reform (IBS/CBS) events and their group builders work");
        }

        // 1 call site(s): src/NFeGarlerex/Servicos/NFeManifestaPedTransCredCBSEv.cs:109
        public string ev212120_transCredCBS(string siglaWS, int tpAmbcStatGravacao, string nomeCertificado, string versao, int tpAutor, string CNPJCPFAutor, string cOrgaoAutor, string chaveNFe, string dhEvento, int nSeqEvento, string verAplic, string indAceitacao, ref string nProt, ref string dProt, ref string msgDados, ref string msgRetWS, ref int cStat, ref string msgResult, string proxy, string usuario, string senha, string licenca)
        {
            throw new NotImplementedException("The tax-reform (IBS/CBS) events and their group builders work");
        }
    }
}
