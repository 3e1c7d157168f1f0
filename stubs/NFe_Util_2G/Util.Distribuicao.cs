// Stand-in for the outside library NFe_Util_2G (class Util): distribution of documents to the interested party (DF-e).
// Only the members that src/ calls, with the signatures its callers need. Each builds the distDFeInt request
// of the public layout (not signed; the certificate stands for the connection's), hands it to the authority
// stand-in (Autorizador) and maps the retDistDFeInt reply back: msgDados = the request, msgRetWS = the reply,
// the returned string = the reply; "" with the certificate's code when the certificate cannot be used.
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;
using static NFe_Util_2G.Autorizador;

namespace NFe_Util_2G
{
    public partial class Util
    {
        // distDFeInt: tpAmb, cUFAutor (left out when ""), the party (CPF when 11 digits, otherwise CNPJ) and the query.
        private static XElement Distribuicao(int tipoAmbiente, string nomeCertificado, string versao, string cUF, string parte, XElement consulta,
            ref string msgDados, ref string msgRetWS, ref int cStat, ref string msgResultado, ref string verAplic)
        {
            msgDados = msgRetWS = verAplic = "";
            if (Certificados.Resolver(ref nomeCertificado, out cStat, out msgResultado) == null)
                return null;
            parte = parte ?? "";
            XElement retorno = Chamar(DistribuicaoDFe, Mensagem("distDFeInt", versao, E("tpAmb", tipoAmbiente), E("cUFAutor", cUF), E(parte.Length == 11 ? "CPF" : "CNPJ", parte), consulta),
                ref msgDados, ref msgRetWS, ref cStat, ref msgResultado);
            verAplic = Valor(retorno, "verAplic");
            return retorno;
        }

        // An NSU of 15 digits ("" is zero, as the layout's service assumes).
        private static string NSU15(string nsu) => (nsu ?? "").PadLeft(15, '0');

        // The first docZip of the reply, unzipped, and its schema name ("" when there is none).
        private static void PrimeiroDocumento(XElement retorno, ref string NSUXML, ref string schemaXML)
        {
            XElement docZip = retorno?.Descendants(Ns + "docZip").FirstOrDefault();
            NSUXML = schemaXML = "";
            if (docZip == null)
                return;
            schemaXML = (string)docZip.Attribute("schema");
            using (var gzip = new GZipStream(new MemoryStream(System.Convert.FromBase64String(docZip.Value)), CompressionMode.Decompress))
            using (var leitor = new StreamReader(gzip))
                NSUXML = leitor.ReadToEnd();
        }

        // 1 call site(s): src/NFeGarlerex/Servicos/NFeConsultaChNFe.cs:91
        // consChNFe: 138 with the party's documents of that key (NSUXML = the first, the NF-e's nfeProc); 640 the
        // party has none, 217 key unknown, 236 check digit wrong, 215. cUFAutor: siglaWS's UF code, or the key's.
        public string consChNFe(string siglaWS, int tipoAmbiente, string nomeCertificado, string versao, ref string msgDados, ref string msgRetWS, ref int cStat, ref string msgResultado, string CNPJ, string chaveNFe, ref string verAplic, ref string NSUXML, ref string schemaXML, string proxy, string usuario, string senha, string licenca)
        {
            string cUF = CodigoUF(siglaWS);
            if (cUF == "" && chaveNFe?.Length >= 2)
                cUF = chaveNFe.Substring(0, 2);
            XElement retorno = Distribuicao(tipoAmbiente, nomeCertificado, versao, cUF, CNPJ, new XElement(Ns + "consChNFe", E("chNFe", chaveNFe)),
                ref msgDados, ref msgRetWS, ref cStat, ref msgResultado, ref verAplic);
            PrimeiroDocumento(retorno, ref NSUXML, ref schemaXML);
            return msgRetWS;
        }

        // 1 call site(s): src/NFeGarlerex/Servicos/NFeDistribuicaoDFe.cs:108
        // consNSU: 138 with the document of that NSU (NSUXML unzipped, schemaXML its schema name), 137 none, 215.
        public string consNSU(string siglaWS, int tipoAmbiente, string nomeCertificado, string versao, ref string msgDados, ref string msgRetWS, ref int cStat, ref string msgResultado, string CNPJ, string cUF, string NSU, ref string verAplic, ref string dhResp, ref string ultNSU, ref string maxNSU, ref string NSUXML, ref string schemaXML, string proxy, string usuario, string senha, string licenca)
        {
            XElement retorno = Distribuicao(tipoAmbiente, nomeCertificado, versao, cUF, CNPJ, new XElement(Ns + "consNSU", E("NSU", NSU15(NSU))),
                ref msgDados, ref msgRetWS, ref cStat, ref msgResultado, ref verAplic);
            dhResp = Valor(retorno, "dhResp");
            ultNSU = Valor(retorno, "ultNSU");
            maxNSU = Valor(retorno, "maxNSU");
            PrimeiroDocumento(retorno, ref NSUXML, ref schemaXML);
            return msgRetWS;
        }

        // 1 call site(s): src/NFeGarlerex/Servicos/NFeDistribuicaoDFe.cs:110
        // distNSU: 138 with up to 50 documents after NSU (qtdeDocto of them, as docZip in the reply), 137 none, 215.
        public string distNSU(string siglaWS, int tipoAmbiente, string nomeCertificado, string versao, ref string msgDados, ref string msgRetWS, ref int cStat, ref string msgResultado, string CNPJ, string cUF, string NSU, ref string verAplic, ref string dhResp, ref string ultNSU, ref string maxNSU, ref int qtdeDocto, string proxy, string usuario, string senha, string licenca)
        {
            XElement retorno = Distribuicao(tipoAmbiente, nomeCertificado, versao, cUF, CNPJ, new XElement(Ns + "distNSU", E("ultNSU", NSU15(NSU))),
                ref msgDados, ref msgRetWS, ref cStat, ref msgResultado, ref verAplic);
            dhResp = Valor(retorno, "dhResp");
            ultNSU = Valor(retorno, "ultNSU");
            maxNSU = Valor(retorno, "maxNSU");
            qtdeDocto = retorno?.Descendants(Ns + "docZip").Count() ?? 0;
            return msgRetWS;
        }
    }
}
