// Stand-in for the outside library NFe_Util_2G (class Util): distribution of documents to the interested party (DF-e).
// Only the members that src/ calls, with the signatures its callers need.
using System;

namespace NFe_Util_2G
{
    public partial class Util
    {
        // 1 call site(s): src/NFeGarlerex/Servicos/NFeConsultaChNFe.cs:91
        public string consChNFe(string siglaWS, int tipoAmbiente, string nomeCertificado, string versao, ref string msgDados, ref string msgRetWS, ref int cStat, ref string msgResultado, string CNPJ, string chaveNFe, ref string verAplic, ref string NSUXML, ref string schemaXML, string proxy, string usuario, string senha, string licenca)
        {
            throw new NotImplementedException("Distribution of documents to the interested party (DF-e) works");
        }

        // 1 call site(s): src/NFeGarlerex/Servicos/NFeDistribuicaoDFe.cs:108
        public string consNSU(string siglaWS, int tipoAmbiente, string nomeCertificado, string versao, ref string msgDados, ref string msgRetWS, ref int cStat, ref string msgResultado, string CNPJ, string cUF, string NSU, ref string verAplic, ref string dhResp, ref string ultNSU, ref string maxNSU, ref string NSUXML, ref string schemaXML, string proxy, string usuario, string senha, string licenca)
        {
            throw new NotImplementedException("Distribution of documents to the interested party (DF-e) works");
        }

        // 1 call site(s): src/NFeGarlerex/Servicos/NFeDistribuicaoDFe.cs:110
        public string distNSU(string siglaWS, int tipoAmbiente, string nomeCertificado, string versao, ref string msgDados, ref string msgRetWS, ref int cStat, ref string msgResultado, string CNPJ, string cUF, string NSU, ref string verAplic, ref string dhResp, ref string ultNSU, ref string maxNSU, ref int qtdeDocto, string proxy, string usuario, string senha, string licenca)
        {
            throw new NotImplementedException("Distribution of documents to the interested party (DF-e) works");
        }
    }
}
