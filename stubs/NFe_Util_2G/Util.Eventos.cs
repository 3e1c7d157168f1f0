// Stand-in for the outside library NFe_Util_2G (class Util): NF-e events.
// Only the members that src/ calls, with the signatures its callers need.
using System;

namespace NFe_Util_2G
{
    public partial class Util
    {
        // 1 call site(s): src/NFeGarlerex/Servicos/CancelaNFeEv.cs:63
        public string CancelaNFEvento(string siglaWS, int tipoAmbiente, string nomeCertificado, string versao, ref string msgDados, ref string msgRetWS, ref int cStat, ref string msgResultado, string chaveNFe, string nProtocolo, string justificativa, string dhEvento, ref string nProtocoloCanc, ref string dProtocoloCanc, string proxy, string usuario, string senha, string licenca)
        {
            throw new NotImplementedException("NF-e events: cancellation, CC-e, recipient's acknowledgement, EPEC, ECONF, delivery and failed delivery, interested actor, extension requests");
        }

        // 1 call site(s): src/NFeGarlerex/Servicos/NFeEnviaAtorInter.cs:54
        public string EnviaAtorInter(string siglaWS, int tipoAmbiente, string nomeCertificado, string versao, ref string msgDados, ref string msgRetWS, ref int cStat, ref string msgResultado, string chaveNFe, string CNPJCPFAutor, string dhEvento, string orgaoAutor, int tpAutor, string verAplic, string CNPJCPFAutorizado, int tpAutorizacao, int nroSeqEvento, ref string nroProtocolo, ref string dhProtocolo, string proxy, string usuario, string senha, string licenca)
        {
            throw new NotImplementedException("NF-e events: cancellation, CC-e, recipient's acknowledgement, EPEC, ECONF, delivery and failed delivery, interested actor, extension requests");
        }

        // 1 call site(s): src/NFeGarlerex/Servicos/NFeEnviaCancCENFe.cs:48
        public string EnviaCancCENFe(string siglaWS, int tipoAmbiente, string nomeCertificado, string versao, ref string msgDados, ref string msgRetWS, ref int cStat, ref string msgResultado, string chaveNFe, string dhEvento, int nroCENFe, string verAplic, string nProtEvento, ref string nroProtocolo, ref string dhProtocolo, string proxy, string usuario, string senha, string licenca)
        {
            throw new NotImplementedException("NF-e events: cancellation, CC-e, recipient's acknowledgement, EPEC, ECONF, delivery and failed delivery, interested actor, extension requests");
        }

        // 1 call site(s): src/NFeGarlerex/Servicos/CancelaECONFNFe.cs:72
        public string EnviaCancECONF(string siglaWS, int tpAmb, string nmCertificado, string versao, ref string retMsgDados, ref string retMsgRetWS, ref int cStat, ref string retMsgResultado, string chNFe, string nProtECONF, string dhEvento, int nSeqCancelaECONF, string verAplic, ref string nProtocolo, ref string dProtocolo, string proxy, string usuario, string senha, string licenca)
        {
            throw new NotImplementedException("NF-e events: cancellation, CC-e, recipient's acknowledgement, EPEC, ECONF, delivery and failed delivery, interested actor, extension requests");
        }

        // 1 call site(s): src/NFeGarlerex/Servicos/CancelaEnvioIENFe.cs:49
        public string EnviaCancIENFe(string siglaWS, int tpAmb, string nmCertificado, string versao, ref string retMsgDados, ref string retMsgRetWS, ref int cStat, ref string retMsgResultado, string CNPJCPFAutor, string chNFe, string dhEvento, int nSeqCancIENFe, string verAplic, string nrProtEventoIE, ref string retNroProtocolo, ref string dProtocolo, string proxy, string usuario, string senha, string licenca)
        {
            throw new NotImplementedException("NF-e events: cancellation, CC-e, recipient's acknowledgement, EPEC, ECONF, delivery and failed delivery, interested actor, extension requests");
        }

        // 1 call site(s): src/NFeGarlerex/Servicos/EnviaCancPedProrrog.cs:82
        public string EnviaCancPedProrrog(string SiglaWS, int TipoAmbiente, string NomeCertificado, string Versao, ref string MsgDados, ref string MsgRetWS, ref int cStat, ref string MsgResultado, string ChaveNFe, string TpEvento, string IdPedidoCancelado, string nProt, int TextoAcentuado, int NroSeq, string DataEvento, ref string RetNroProtocolo, ref string RetDhProtocolo, string Proxy, string Usuario, string Senha, string Licenca)
        {
            throw new NotImplementedException("NF-e events: cancellation, CC-e, recipient's acknowledgement, EPEC, ECONF, delivery and failed delivery, interested actor, extension requests");
        }

        // 1 call site(s): src/NFeGarlerex/Servicos/EnviaCCe.cs:49
        public string EnviaCCe2G(string siglaWS, int tipoAmbiente, string nomeCertificado, string versao, ref string msgDados, ref string msgRetWS, ref int cStat, ref string msgResultado, string chaveNFe, string textoCorrecao, int textoAcentuado, int nSeqEvento, string dataCorrecao, ref string nroProtocolo, ref string dhProtocolo, string proxy, string usuario, string senha, string licenca)
        {
            throw new NotImplementedException("NF-e events: cancellation, CC-e, recipient's acknowledgement, EPEC, ECONF, delivery and failed delivery, interested actor, extension requests");
        }

        // 1 call site(s): src/NFeGarlerex/Servicos/NFeEnviaCENFe.cs:101
        public string EnviaCENFE(string SiglaWS, int TipoAmbiente, string NomeCertificado, string Versao, ref string MsgDados, ref string MsgRetWS, ref int cStat, ref string MsgResultado, string ChaveNFe, string DhEvento, int NroCENFe, string VerAplic, string DhEntrega, string NDoc, string xNome, double LatGPS, double LongGPS, string chave, string dhEvento, ref string NroProtocolo, ref string DhProtocolo, string Proxy, string Usuario, string Senha, string Licenca)
        {
            throw new NotImplementedException("NF-e events: cancellation, CC-e, recipient's acknowledgement, EPEC, ECONF, delivery and failed delivery, interested actor, extension requests");
        }

        // 1 call site(s): src/NFeGarlerex/Servicos/EnviaECONFNFe.cs:67
        public string EnviaECONF(string siglaWS, int tpAmb, string nmCertificado, string versao, ref string retMsgDados, ref string retMsgRetWS, ref int cStat, ref string retMsgResultado, string chNFe, string detPag, string dhEvento, int nSeqECONF, string verAplic, ref string nProtocolo, ref string dProtocolo, string proxy, string usuario, string senha, string licenca)
        {
            throw new NotImplementedException("NF-e events: cancellation, CC-e, recipient's acknowledgement, EPEC, ECONF, delivery and failed delivery, interested actor, extension requests");
        }

        // 1 call site(s): src/NFeGarlerex/Servicos/EnviaEPEC.cs:76
        public string EnviaEPEC(string siglaWS, int tipoAmbiente, string nomeCertificado, string versao, ref string msgDados, ref string msgRetWS, ref int cStat, ref string msgResultado, string arquivoXMLOrigem, string dhEvento, ref string nProtocoloEPEC, ref string dhProtocoloEPEC, ref string listaChaveNFePendentes, string proxy, string usuario, string senha, string licenca)
        {
            throw new NotImplementedException("NF-e events: cancellation, CC-e, recipient's acknowledgement, EPEC, ECONF, delivery and failed delivery, interested actor, extension requests");
        }

        // 1 call site(s): src/Garlerex/Servicos/NFe/EnviaIENFe.cs:102
        public string EnviaIENFe(string SiglaWS, int TipoAmbiente, string NomeCertificado, string Versao, ref string MsgDados, ref string MsgRetWS, ref int cStat, ref string MsgResultado, string CNPJAutor, string ChaveNFe, string DhEvento, int NSeqIENFe, string VerAplic, string DhTentativaEntrega, int NroTentativa, int TpMotivo, string Justificativa, double LatGPS, double LongGPS, string s, string time, ref string NroProtocolo, ref string DhProtocolo, string Proxy, string Usuario, string Senha, string Licenca)
        {
            throw new NotImplementedException("NF-e events: cancellation, CC-e, recipient's acknowledgement, EPEC, ECONF, delivery and failed delivery, interested actor, extension requests");
        }

        // 1 call site(s): src/NFeGarlerex/Servicos/EnviaManDest.cs:71
        public string EnviaManDest2(string siglaWS, int tpAmb, string nmCertif, string versao, ref string msgDados, ref string msgRetWS, ref int cStat, ref string msgResul, string chNFe, string CNPJAutor, string dhEvent, int tpEvent, int seqEvent, string justific, ref string numProt, ref string dataHoraProt, string proxy, string usu, string pw, string lic)
        {
            throw new NotImplementedException("NF-e events: cancellation, CC-e, recipient's acknowledgement, EPEC, ECONF, delivery and failed delivery, interested actor, extension requests");
        }

        // 1 call site(s): src/NFeGarlerex/Servicos/EnviaPedProrrog.cs:88
        public string EnviaPedProrrog(string siglaWS, int tipoAmbiente, string nomeCertificado, string versao, ref string msgDados, ref string msgRetWS, ref int cStat, ref string msgResultado, string chaveNFe, string nProt, string itensPedido, string tpEvento, int textoAcentuado, int nroSeq, string dataEvento, ref string retNroProtocolo, ref string retDhProtocolo, string proxy, string usuario, string senha, string licenca)
        {
            throw new NotImplementedException("NF-e events: cancellation, CC-e, recipient's acknowledgement, EPEC, ECONF, delivery and failed delivery, interested actor, extension requests");
        }
    }
}
