// Stand-in for the outside library NFe_Util_2G (class Util): GNRE.
// Only the members that src/ calls, with the signatures its callers need.
using System;

namespace NFe_Util_2G
{
    public partial class Util
    {
        // 1 call site(s): src/NFeGarlerex/Servicos/BuscaGNRE.cs:45
        public string BuscaGNRE(int tipoAmbiente, string nomeCertificado, string versao, ref string msgDados, ref string msgRetWS, string nroRecibo, ref int cStat, ref string msgResultado, string proxy, string usuario, string senha)
        {
            throw new NotImplementedException("GNRE: sending a batch, fetching its result and a UF's configuration work");
        }

        // 1 call site(s): src/NFeGarlerex/Servicos/ConsultaConfigGNRE.cs:43
        public string ConsultaConfigGNRE(int tipoAmbiente, string nomeCertificado, string versao, ref string msgDados, string UF, string CodReceita, ref int cStat, ref string msgResultado, string proxy, string usuario, string senha)
        {
            throw new NotImplementedException("GNRE: sending a batch, fetching its result and a UF's configuration work");
        }

        // 1 call site(s): src/NFeGarlerex/Servicos/EnviaGNRE.cs:41
        public int EnviaGNRE(int tipoAmbiente, string nomeCertificado, string versao, ref string msgDados, ref string msgRetWS, ref string msgResultado, ref string nroRecibo, ref string dhRecibo, ref string tEstProc, string proxy, string usuario, string senha)
        {
            throw new NotImplementedException("GNRE: sending a batch, fetching its result and a UF's configuration work");
        }
    }
}
