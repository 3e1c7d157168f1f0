// Stand-in for the outside library NFe_Util_2G (class Util): GNRE.
// Only the members that src/ calls, with the signatures its callers need. Each call resolves the
// certificate the portal would take for TLS (a name that does not resolve ends the call with the
// certificate's code, > 5402), hands the message of the GNRE layout 2.00 to the portal stand-in
// (Autorizador.GNRE.cs) and reads its reply; the portal's codes are listed there.
using System.Linq;
using System.Xml.Linq;

namespace NFe_Util_2G
{
    public partial class Util
    {
        // 1 call site(s): src/NFeGarlerex/Servicos/BuscaGNRE.cs:45
        // Returns the result as text, a line per guia: situacaoGuia|UF|receita|valor|numeroControle.
        public string BuscaGNRE(int tipoAmbiente, string nomeCertificado, string versao, ref string msgDados, ref string msgRetWS, string nroRecibo, ref int cStat, ref string msgResultado, string proxy, string usuario, string senha)
        {
            msgDados = msgRetWS = "";
            if (Certificados.Resolver(ref nomeCertificado, out cStat, out msgResultado) == null)
                return "";
            var consulta = new XElement(Autorizador.Gnre + "TConsLote_GNRE",
                new XElement(Autorizador.Gnre + "ambiente", tipoAmbiente),
                new XElement(Autorizador.Gnre + "numeroRecibo", nroRecibo ?? ""));
            msgDados = consulta.ToString(SaveOptions.DisableFormatting);
            XElement ret = Autorizador.ResultadoLoteGNRE(consulta);
            msgRetWS = ret.ToString(SaveOptions.DisableFormatting);
            cStat = SituacaoGNRE(ret, out msgResultado);
            string[] campos = { "situacaoGuia", "ufFavorecida", "receita", "valorGNRE", "numeroControle" };
            return string.Join("\r\n", ret.Descendants(Autorizador.Gnre + "guia")
                .Select(guia => string.Join("|", campos.Select(campo => Autorizador.CampoGNRE(guia, campo)))));
        }

        // 1 call site(s): src/NFeGarlerex/Servicos/ConsultaConfigGNRE.cs:43
        // Returns TConfigUf; an empty CodReceita asks for every receita of the UF.
        public string ConsultaConfigGNRE(int tipoAmbiente, string nomeCertificado, string versao, ref string msgDados, string UF, string CodReceita, ref int cStat, ref string msgResultado, string proxy, string usuario, string senha)
        {
            msgDados = "";
            if (Certificados.Resolver(ref nomeCertificado, out cStat, out msgResultado) == null)
                return "";
            var consulta = new XElement(Autorizador.Gnre + "TConsultaConfigUf",
                new XElement(Autorizador.Gnre + "ambiente", tipoAmbiente),
                new XElement(Autorizador.Gnre + "uf", UF ?? ""),
                string.IsNullOrEmpty(CodReceita) ? null : new XElement(Autorizador.Gnre + "receita", CodReceita));
            msgDados = consulta.ToString(SaveOptions.DisableFormatting);
            XElement ret = Autorizador.ConfigUfGNRE(consulta);
            cStat = SituacaoGNRE(ret, out msgResultado);
            return ret.ToString(SaveOptions.DisableFormatting);
        }

        // 1 call site(s): src/NFeGarlerex/Servicos/EnviaGNRE.cs:41
        // msgDados enters holding the TLote_GNRE and is sent as it is, versao going in the header;
        // returns the situacaoRecepcao code of TRetLote_GNRE.
        public int EnviaGNRE(int tipoAmbiente, string nomeCertificado, string versao, ref string msgDados, ref string msgRetWS, ref string msgResultado, ref string nroRecibo, ref string dhRecibo, ref string tEstProc, string proxy, string usuario, string senha)
        {
            msgDados = msgDados ?? "";
            msgRetWS = nroRecibo = dhRecibo = tEstProc = "";
            if (Certificados.Resolver(ref nomeCertificado, out int cStat, out msgResultado) == null)
                return cStat;
            XElement ret = Autorizador.RecepcaoLoteGNRE(msgDados, versao, tipoAmbiente);
            msgRetWS = ret.ToString(SaveOptions.DisableFormatting);
            nroRecibo = Autorizador.CampoGNRE(ret, "numero");
            dhRecibo = Autorizador.CampoGNRE(ret, "dataHoraRecibo");
            tEstProc = Autorizador.CampoGNRE(ret, "tempoEstimadoProc");
            return SituacaoGNRE(ret, out msgResultado);
        }

        // The code and description of the reply's situation (situacaoRecepcao, situacaoProcess or situacaoConsulta).
        private static int SituacaoGNRE(XElement ret, out string msgResultado)
        {
            msgResultado = Autorizador.CampoGNRE(ret, "descricao");
            return int.Parse(Autorizador.CampoGNRE(ret, "codigo"));
        }
    }
}
