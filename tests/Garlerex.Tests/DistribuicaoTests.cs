/*
 * Tests NFeDistribuirDFe and NFeConsultarChNFe end to end. Each test authorises real test NF-e
 * through NFeEnviar for a recipient CNPJ no other document has used. It then asks the distribution
 * service what that recipient can get. Documents come back as docZip entries, Base64 of gzip, with
 * NSU and schema attributes. They are compared with the nfeProc NFeEnviar returned, ignoring the
 * XML declaration. 138 means found, 137 nothing found, and 640 and 236 are rejections. An empty
 * CNPJ or key is refused before any request is built.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;
using NFe_DLL.Dll;
using Xunit;

namespace Garlerex.Tests
{
    public class DistribuicaoTests
    {
        private static readonly XNamespace Ns = "http://www.portalfiscal.inf.br/nfe";
        /// <summary>
        /// A static counter because xUnit builds a new instance per test. It keeps every CNPJ from
        /// NovoCnpj distinct within the process, so one test's documents never show up in
        /// another's.
        /// </summary>
        private static int partes;
        private readonly INFeDLL dll = new NFeDLL();

        // A CNPJ (valid check digits) no document has gone to yet in this process.
        private static string NovoCnpj()
        {
            // "99", a 6-digit counter and "0001" make 12 digits, and DigitoChave appends two check
            // digits. For example, counter 1 gives 990000010001; its weighted sum 89 leaves
            // remainder 1, so the digit is 0. Then 9900000100010 sums to 109, remainder 10, digit
            // 1, giving 99000001000101.
            string cnpj = "99" + (++partes).ToString("D6") + "0001";
            cnpj += Dados.DigitoChave(cnpj);
            return cnpj + Dados.DigitoChave(cnpj);
        }

        // Authorises a fresh NF-e for destinatario (with autXML when given) through NFeEnviar; returns its nfeProc.
        private string Autorizar(string pasta, string destinatario, out string chave, string autXML = "")
        {
            string arquivo = Dados.NovaNFe(pasta, out chave);
            // Swaps the template recipient's CNPJ for the given one. autXML, when given, goes just
            // before the first item, so that party may also fetch the NF-e.
            File.WriteAllText(arquivo, File.ReadAllText(arquivo).Replace("<CNPJ>" + Dados.CnpjDestinatario + "</CNPJ>", "<CNPJ>" + destinatario + "</CNPJ>")
                .Replace("<det nItem=\"1\">", autXML + "<det nItem=\"1\">"));
            // The cStat of 100 is asserted so that a failed authorisation stops the test here
            // rather than showing up later as a missing document.
            string nfeProc = dll.NFeEnviar("SP", arquivo, "4.00", out _, out _, out int cStat, out _, out _, out _, out _, "", "", "", "", Path.Combine(pasta, chave + "-procNFe.xml"), Dados.Certificado);
            Assert.Equal(100, cStat);
            return nfeProc;
        }

        private string Distribuir(string cnpj, string nsu, out int cStat, out string msg, out string ultNSU, out string maxNSU, out int qtde, bool consultarNSU = false)
        {
            // consultarNSU false asks for everything after nsu; true asks for the one document at
            // that NSU.
            return dll.NFeDistribuirDFe("AN", 2, Dados.Certificado, "1.01", out _, out _, out cStat, out msg, cnpj, "35", nsu, out _, out _, out ultNSU, out maxNSU, out _, out _, out qtde, consultarNSU, "", "", "", "");
        }

        private static string Descompactar(XElement docZip)
        {
            // docZip's text is Base64 of a gzip stream, decoded and read back as text.
            using (var gzip = new GZipStream(new MemoryStream(Convert.FromBase64String(docZip.Value)), CompressionMode.Decompress))
            using (var leitor = new StreamReader(gzip))
                return leitor.ReadToEnd();
        }

        // The nfeProc as NFeEnviar wrote it, without the declaration: the document the authority distributes.
        private static string SemDeclaracao(string nfeProc) => XElement.Parse(nfeProc).ToString(SaveOptions.DisableFormatting);

        [Fact]
        public void NFeDistribuirDFe_entrega_as_NFe_do_destinatario_desde_o_NSU_0_e_137_depois_do_ultimo()
        {
            string pasta = Dados.NovaPasta(), destinatario = NovoCnpj();
            // Two NF-e for the recipient plus a CC-e on the first give three distributable
            // documents.
            string primeira = Autorizar(pasta, destinatario, out string chave), segunda = Autorizar(pasta, destinatario, out _);
            Assert.True(dll.EnviarCCe("SP", 2, Dados.Certificado, "1.00", out _, out _, out int cStatCCe, out _, chave, "Correção do endereço do destinatário", 1, DateTime.Now.ToString("yyyy-MM-dd'T'HH:mm:sszzz"),
                out _, out _, out string cce, out _, out _, Path.Combine(pasta, "cce.xml"), "", "", "", "", 1));
            Assert.Equal(135, cStatCCe);

            // Asking from NSU zero returns everything so far; the reply string is also what retWS
            // holds.
            string retorno = dll.NFeDistribuirDFe("AN", 2, Dados.Certificado, "1.01", out string dados, out string retWS, out int cStat, out string msg, destinatario, "35", "000000000000000",
                out string verAplic, out string dhResp, out string ultNSU, out string maxNSU, out _, out _, out int qtde, false, "", "", "", "");
            Assert.Equal(138, cStat);
            Assert.Equal("Documento localizado", msg);
            Assert.Equal(retWS, retorno);
            Assert.Contains("<tpAmb>2</tpAmb><cUFAutor>35</cUFAutor><CNPJ>" + destinatario + "</CNPJ><distNSU><ultNSU>000000000000000</ultNSU></distNSU>", dados);
            Assert.NotEqual("", verAplic);
            Assert.NotEqual("", dhResp);
            // qtde counts the docZip entries, and ultNSU and maxNSU come back padded to 15 digits.
            Assert.Equal(3, qtde);
            Assert.Equal("000000000000003", ultNSU);
            Assert.Equal("000000000000003", maxNSU);
            XElement[] docs = XElement.Parse(retorno).Descendants(Ns + "docZip").ToArray();
            Assert.Equal(new[] { "000000000000001", "000000000000002", "000000000000003" }, docs.Select(d => (string)d.Attribute("NSU")));
            Assert.Equal(new[] { "procNFe_v4.00.xsd", "procNFe_v4.00.xsd", "procEventoNFe_v1.00.xsd" }, docs.Select(d => (string)d.Attribute("schema")));
            // The NSUs follow the order of authorisation and event. The contents equal the
            // returned nfeProc files and the CC-e file.
            Assert.Equal(new[] { SemDeclaracao(primeira), SemDeclaracao(segunda), SemDeclaracao(cce) }, docs.Select(d => SemDeclaracao(Descompactar(d))));

            // Asking again from the last NSU finds nothing: 137, no docZip, and the same ultNSU
            // and maxNSU.
            retorno = Distribuir(destinatario, ultNSU, out cStat, out msg, out ultNSU, out maxNSU, out qtde);
            Assert.Equal(137, cStat);
            Assert.Equal("NFeDistribuicaoDFe: falha na consulta de destinação: Nenhum documento localizado", msg);
            Assert.Equal(0, qtde);
            Assert.Equal("000000000000003", ultNSU);
            Assert.Equal("000000000000003", maxNSU);
            Assert.DoesNotContain("docZip", retorno);
        }

        [Fact]
        public void NFeDistribuirDFe_consultarNSU_da_o_documento_daquele_NSU()
        {
            string pasta = Dados.NovaPasta(), destinatario = NovoCnpj();
            Autorizar(pasta, destinatario, out _);
            string nfeProc = Autorizar(pasta, destinatario, out _);

            // "2" is padded to 15 digits in consNSU. nsuXML and schema describe that one document,
            // and ultNSU and maxNSU equal the NSU asked for.
            dll.NFeDistribuirDFe("AN", 2, Dados.Certificado, "1.01", out string dados, out _, out int cStat, out _, destinatario, "35", "2",
                out _, out _, out string ultNSU, out string maxNSU, out string nsuXML, out string schema, out _, true, "", "", "", "");
            Assert.Equal(138, cStat);
            Assert.Contains("<consNSU><NSU>000000000000002</NSU></consNSU>", dados);
            Assert.Equal(SemDeclaracao(nfeProc), SemDeclaracao(nsuXML));
            Assert.Equal("procNFe_v4.00.xsd", schema);
            Assert.Equal("000000000000002", ultNSU);
            Assert.Equal("000000000000002", maxNSU);

            // This recipient has only NSU 1 and 2, so asking for 3 gives 137.
            Distribuir(destinatario, "3", out cStat, out _, out _, out _, out _, true);
            Assert.Equal(137, cStat);
        }

        [Fact]
        public void NFeConsultarChNFe_da_a_NFe_ao_destinatario_e_ao_autXML_e_recusa_quem_nao_a_recebeu()
        {
            string pasta = Dados.NovaPasta(), destinatario = NovoCnpj();
            string nfeProc = Autorizar(pasta, destinatario, out string chave, "<autXML><CPF>12345678909</CPF></autXML>");

            string retorno = dll.NFeConsultarChNFe("AN", 2, Dados.Certificado, "1.01", out string dados, out string retWS, out int cStat, out string msg, destinatario, chave,
                out string verAplic, out string nsuXML, out string schema, "", "", "", "");
            Assert.Equal(138, cStat);
            Assert.Equal(retWS, retorno);
            Assert.Contains("<cUFAutor>35</cUFAutor><CNPJ>" + destinatario + "</CNPJ><consChNFe><chNFe>" + chave + "</chNFe></consChNFe>", dados);
            Assert.NotEqual("", verAplic);
            Assert.Equal(SemDeclaracao(nfeProc), SemDeclaracao(nsuXML));
            Assert.Equal("procNFe_v4.00.xsd", schema);

            // The party named in autXML may fetch it too. The formatted CPF is stripped to digits
            // and sent as a CPF element.
            dll.NFeConsultarChNFe("AN", 2, Dados.Certificado, "1.01", out dados, out _, out cStat, out _, "123.456.789-09", chave, out _, out nsuXML, out _, "", "", "", "");
            Assert.Equal(138, cStat);
            Assert.Contains("<CPF>12345678909</CPF>", dados);
            Assert.Contains(chave, nsuXML);

            // A CNPJ that received nothing is refused with 640 and gets no document or schema.
            dll.NFeConsultarChNFe("AN", 2, Dados.Certificado, "1.01", out _, out _, out cStat, out _, NovoCnpj(), chave, out _, out nsuXML, out schema, "", "", "", "");
            Assert.Equal(640, cStat);
            Assert.Equal("", nsuXML + schema);
            // Flipping the last digit makes the check digit wrong, which gives 236.
            dll.NFeConsultarChNFe("AN", 2, Dados.Certificado, "1.01", out _, out _, out cStat, out _, destinatario, chave.Substring(0, 43) + (chave[43] == '0' ? "1" : "0"), out _, out _, out _, "", "", "", "");
            Assert.Equal(236, cStat);
        }

        [Fact]
        public void Parte_sem_documentos_da_137_e_CNPJ_ou_chave_vazios_sao_recusados_antes_do_envio()
        {
            // A new CNPJ with no documents gives 137, zero entries and zeroed NSUs.
            Assert.Contains("<cStat>137</cStat>", Distribuir(NovoCnpj(), "0", out int cStat, out string msg, out string ultNSU, out string maxNSU, out int qtde));
            Assert.Equal(137, cStat);
            Assert.Equal(0, qtde);
            Assert.Equal("000000000000000", ultNSU);
            Assert.Equal("000000000000000", maxNSU);

            // An empty CNPJ returns an empty string and cStat 0 with the validation message.
            Assert.Equal("", Distribuir("", "0", out cStat, out msg, out _, out _, out _));
            Assert.Equal("NFeDistribuicaoDFe: CNPJ informado não é válido.", msg);
            Assert.Equal(0, cStat);

            // An empty key is refused, and the empty dados shows that no request was built.
            Assert.Equal("", dll.NFeConsultarChNFe("AN", 2, Dados.Certificado, "1.01", out string dados, out _, out cStat, out msg, Dados.CnpjDestinatario, "", out _, out _, out _, "", "", "", ""));
            Assert.Equal("NFeConsChNFe: obrigatório informar a chave da NF-e.", msg);
            Assert.Equal("", dados);
        }
    }
}
