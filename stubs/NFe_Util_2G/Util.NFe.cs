// Stand-in for the outside library NFe_Util_2G (class Util): NF-e authorisation, batch result, queries and voiding.
// Only the members that src/ calls, with the signatures its callers need.
using System;

namespace NFe_Util_2G
{
    public partial class Util
    {
        // 1 call site(s): src/NFeGarlerex/Servicos/BuscaLoteV3.cs:54
        public string BuscaLoteV3(string siglaWS, int tipoAmbiente, string nomeCertificado, string versao, ref string msgDados, ref int cStat, ref string msgResultado, string nroRecibo, ref string cMsg, ref string xMsg, string proxy, string usuario, string senha)
        {
            throw new NotImplementedException("The authority stand-in; NF-e authorisation, batch result, queries and voiding work");
        }

        // 1 call site(s): src/NFeGarlerex/Servicos/ConsultaCadastro.cs:50
        public int ConsultaCad2G(string siglaWS, int tipoAmbiente, string nomeCertificado, string versao, ref string msgDados, ref string msgRetWS, ref string msgResultado, string tpDoc, string documento, string proxy, string usuario, string senha)
        {
            throw new NotImplementedException("The authority stand-in; NF-e authorisation, batch result, queries and voiding work");
        }

        // 2 call site(s): src/NFeGarlerex/Servicos/ConsultaNFe.cs:45, src/NFeGarlerex/Servicos/ConsultaNFe.cs:55
        public int ConsultaNF2G(string siglaWS, int tipoAmbiente, string nomeCertificado, string versao, ref string msgDados, ref string msgRetWS, ref string msgResultado, string chaveNFe, string proxy, string usuario, string senha)
        {
            throw new NotImplementedException("The authority stand-in; NF-e authorisation, batch result, queries and voiding work");
        }

        // 1 call site(s): src/NFeGarlerex/Servicos/ConsultaStatus.cs:42
        public int ConsultaStatus2G(string siglaWS, string siglaUF, int tipoAmbiente, string nomeCertificado, string versao, ref string msgDados, ref string msgRetWS, ref string msgResultado, string proxy, string usuario, string senha)
        {
            throw new NotImplementedException("The authority stand-in; NF-e authorisation, batch result, queries and voiding work");
        }

        // 1 call site(s): src/NFeGarlerex/Servicos/CriaProcNFe.cs:69
        public string CriaProcNFe2G(string siglaWS, ref string conteudoArqXML, ref string protocolo, ref string retCancNFe, ref int cStat, string nomeCertificado, ref string msgResultado, string proxy, string usuario, string senha)
        {
            throw new NotImplementedException("The authority stand-in; NF-e authorisation, batch result, queries and voiding work");
        }

        // 1 call site(s): src/NFe_DLL/Dll/NFeDLL.cs:174
        public string EnviaNFe2G(string siglaWS, ref string arquivoXML, string nomeCertificado, string versao, ref string msgDados, ref string msgRetWS, ref int cStat, ref string msgResultado, ref string nroRecibo, ref string dhRecbto, ref string NFAssinada, string proxy, string usuario, string senha, string licenca)
        {
            throw new NotImplementedException("The authority stand-in; NF-e authorisation, batch result, queries and voiding work");
        }

        // 1 call site(s): src/NFe_DLL/Dll/NFeDLL.cs:157
        public string EnviaNFSincrono(string siglaWS, string arquivoXML, string nomeCertificado, string versao, out string msgDados, out string msgRetWS, out int cStat, out string msgResultado, out string nroRecibo, out string dhProtocolo, out string NFAssinada, string proxy, string usuarioProxy, string senha, string licenca)
        {
            throw new NotImplementedException("The authority stand-in; NF-e authorisation, batch result, queries and voiding work");
        }

        // 1 call site(s): src/NFeGarlerex/Servicos/InutilizaNroNF.cs:98
        public string InutilizaNroNF2G(string siglaWS, int tipoAmbiente, string nomeCertificado, string versao, ref string msgDados, ref string msgRetWS, ref int cStat, ref string msgResultado, string cdEstado, string ano, string cnpj, string modelo, string serie, string nrNFIni, string nrNFFim, string justificativa, ref string nProtocoloInut, ref string dProtocoloInut, string proxy, string usuario, string senha, string licenca)
        {
            throw new NotImplementedException("The authority stand-in; NF-e authorisation, batch result, queries and voiding work");
        }
    }
}
