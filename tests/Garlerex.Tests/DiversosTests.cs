/*
 * Exercises assorted INFeDLL entry points, each test on a fresh NFeDLL: e-mail sending against a
 * local SmtpSink, DANFE PDF generation and XML validation on an NF-e that Dados writes into a
 * throwaway folder, calls gated by a license lookup, the CNPJ JSON helpers, and the GTIN query.
 * Several tests walk a call's own argument checks one failing argument at a time, asserting the
 * cStat and message each one yields, and then end on a case that gets past them. The e-mail and
 * GTIN tests aim the calls at loopback listeners, so the assertions rest on what those listeners
 * receive or on the connection failing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml.Linq;
using NFe_DLL.Dll;
using NFeGarlerex.Ferramentas;
using Xunit;

namespace Garlerex.Tests
{
    public class DiversosTests
    {
        /// <summary>
        /// Expected start of the message when a call gets past its own checks and the license
        /// lookup refuses it; the tests pair it with cStat -99.
        /// </summary>
        private const string RecusaLicenca = "Erro ao consultar a licença.";

        /// <summary>
        /// Fixes every argument except the recipients, blind copies, attachment list, port and SSL
        /// flag: a sender with a display name, a subject, an HTML body and the loopback host, with
        /// the port turned into a string. Returns EnviarEmail's result and hands back its cStat and
        /// message.
        /// </summary>
        private static bool Email(INFeDLL dll, string destinatarios, string copiasOcultas, string anexos, int porta, string ssl, out int cStat, out string msg)
        {
            return dll.EnviarEmail("remetente@local.test", "Empresa Teste", destinatarios, copiasOcultas, "Assunto", "<b>Olá</b>", anexos,
                "127.0.0.1", porta.ToString(), ssl, "", "", "1", "1", "0", out cStat, out msg);
        }

        [Fact]
        public void EnviarEmail_entrega_dois_destinatarios_e_o_anexo_e_recusa_ssl_2()
        {
            INFeDLL dll = new NFeDLL();
            string anexo = Path.Combine(Dados.NovaPasta(), "anexo.txt");
            File.WriteAllText(anexo, "conteudo do anexo");
            using (var sink = new SmtpSink())
            {
                // Two recipients split by ';' plus one attachment; the call returns true with
                // cStat 7100, and the sink holds exactly one message whose envelope lists both
                // recipients in the given order.
                Assert.True(Email(dll, "um@local.test;dois@local.test", "", anexo, sink.Porta, "0", out int cStat, out string msg));
                Assert.Equal(7100, cStat);
                SmtpSink.Mensagem recebida = Assert.Single(sink.Recebidas);
                Assert.Equal(new[] { "um@local.test", "dois@local.test" }, recebida.Destinatarios);
                // The raw message must carry the quoted display name in From, a read-receipt
                // request to the sender, an HTML part and the attachment's file name, with the
                // attachment body as the Base64 of the file's UTF-8 text.
                Assert.Contains("From: \"Empresa Teste\" <remetente@local.test>", recebida.Dados);
                Assert.Contains("Disposition-Notification-To: remetente@local.test", recebida.Dados);
                Assert.Contains("text/html", recebida.Dados);
                Assert.Contains("filename=anexo.txt", recebida.Dados);
                Assert.Contains(Convert.ToBase64String(Encoding.UTF8.GetBytes("conteudo do anexo")), recebida.Dados);

                // An SSL flag of "2" is rejected before anything is sent: false, cStat 0, and the
                // sink still holds only the first message.
                Assert.False(Email(dll, "um@local.test", "", "", sink.Porta, "2", out cStat, out msg));
                Assert.Equal(0, cStat);
                Assert.Equal("NFeEnviaEmail: o parâmetro iSSL deve ser 0 (não) ou 1 (sim).", msg);
                Assert.Single(sink.Recebidas);
            }
        }

        [Fact]
        public void EnviarEmail_separa_destinatarios_e_copias_ocultas_por_ponto_e_virgula_e_virgula()
        {
            INFeDLL dll = new NFeDLL();
            using (var sink = new SmtpSink())
            {
                // Recipients mix ';', ',' and ', ', and the blind copies end in a stray ','. The
                // call must yield five envelope addresses in order with no empty one. The To
                // header rejoins only the three visible recipients with ', ', so the blind copies
                // stay out of the message text.
                Assert.True(Email(dll, "um@local.test, dois@local.test;tres@local.test", "quatro@local.test;cinco@local.test,", "", sink.Porta, "0", out int cStat, out string msg));
                Assert.Equal(7100, cStat);
                SmtpSink.Mensagem recebida = Assert.Single(sink.Recebidas);
                Assert.Equal(new[] { "um@local.test", "dois@local.test", "tres@local.test", "quatro@local.test", "cinco@local.test" }, recebida.Destinatarios);
                Assert.Contains("To: um@local.test, dois@local.test, tres@local.test", recebida.Dados);
                Assert.DoesNotContain("quatro@local.test", recebida.Dados);
            }
        }

        [Fact]
        public void EnviarEmail_falha_com_anexo_ausente_ou_servidor_fechado()
        {
            INFeDLL dll = new NFeDLL();
            string ausente = Path.Combine(Dados.NovaPasta(), "ausente.pdf");
            int porta;
            using (var sink = new SmtpSink())
            {
                // The port is kept outside the using block so the same port can be tried again
                // once the sink is disposed.
                porta = sink.Porta;
                // A missing attachment still returns true, but with cStat 7115 and a message
                // naming the file, and nothing reaches the sink.
                Assert.True(Email(dll, "um@local.test", "", ausente, porta, "0", out int cStat, out string msg));
                Assert.Equal(7115, cStat);
                Assert.Contains("ausente.pdf", msg);
                Assert.Empty(sink.Recebidas);
            }
            // With the sink disposed nothing listens on the port, so the send fails; this also
            // returns true with 7115, and the message starts with the generic failure text.
            Assert.True(Email(dll, "um@local.test", "", "", porta, "0", out int cStat2, out string msg2));
            Assert.Equal(7115, cStat2);
            Assert.StartsWith("Falha ao enviar o e-mail:", msg2);
        }

        [Fact]
        public void GerarPdfDANFE_grava_um_pdf_de_uma_pagina_com_os_dados_da_nfe()
        {
            INFeDLL dll = new NFeDLL();
            string pasta = Dados.NovaPasta();
            string nfe = Dados.NovaNFe(pasta, out string chave);
            string pdf = Path.Combine(pasta, "danfe.pdf");

            // The output path goes inside the "[ARQUIVO=...]" wrapper; success returns 7900 and
            // writes the file.
            Assert.True(dll.GerarPdfDANFE(nfe, "", "S", "N", "N", "", "L", "[ARQUIVO=" + pdf + "]", out int cStat, out string msg));
            Assert.Equal(7900, cStat);
            // Windows-1252 maps each byte to one char, so string indexes below equal byte offsets
            // in the file, and accented labels decode as written.
            string texto = Encoding.GetEncoding(1252).GetString(File.ReadAllBytes(pdf));
            Assert.StartsWith("%PDF-1.4\n", texto);
            Assert.EndsWith("%%EOF\n", texto);
            Assert.Contains("/Count 1", texto);
            // The access key is printed in groups of four: ".{4}(?!$)" appends a space after every
            // four characters except the last group, so "12345678" becomes "1234 5678".
            Assert.Contains("(Chave de acesso: " + Regex.Replace(chave, ".{4}(?!$)", "$0 ") + ")", texto);
            // The note number is the nine characters from index 25 of the key, printed without
            // leading zeros: "000000123" parses to 123.
            Assert.Contains("(Número: " + int.Parse(chave.Substring(25, 9)) + ")", texto);
            // Series, both party names, both items and the total are expected as text objects,
            // with the total written with a decimal point as "25.00".
            foreach (string dado in new[] { "(Série: 1)", "EMPRESA TESTE LTDA", "CLIENTE TESTE SA", "(PARAFUSO SEXTAVADO)", "(PORCA M8)", "(Valor total da nota: 25.00)", "(DANFe gerado usando" })
                Assert.Contains(dado, texto);

            // The cross-reference table points at each object, and startxref at the table.
            int xref = int.Parse(Regex.Match(texto, @"startxref\n(\d+)").Groups[1].Value);
            // "0 7" announces seven entries, the free entry 0 plus the six objects checked next.
            Assert.StartsWith("xref\n0 7\n", texto.Substring(xref));
            MatchCollection entradas = Regex.Matches(texto.Substring(xref), @"(\d{10}) 00000 n \n");
            Assert.Equal(6, entradas.Count);
            // Each ten-digit offset read from the table must land exactly on "n 0 obj" for object
            // n from 1 to 6, which holds only when the offsets count bytes as written.
            for (int i = 0; i < 6; i++)
                Assert.StartsWith((i + 1) + " 0 obj\n", texto.Substring(int.Parse(entradas[i].Groups[1].Value)));
        }

        [Fact]
        public void GerarPdfDANFE_rele_em_ANSI_o_arquivo_que_nao_e_UTF8()
        {
            INFeDLL dll = new NFeDLL();
            string pasta = Dados.NovaPasta();
            string nfe = Dados.NovaNFe(pasta, out _);
            // Rewrites the test NF-e in Windows-1252, with its declaration changed to match and
            // accented characters in the recipient name, so the bytes are not valid UTF-8. The PDF
            // must still show the name intact, which needs the file to be decoded as ANSI.
            File.WriteAllText(nfe, File.ReadAllText(nfe).Replace("utf-8", "windows-1252").Replace("CLIENTE TESTE SA", "CLIENTE AÇÚCAR SA"), Encoding.GetEncoding(1252));
            string pdf = Path.Combine(pasta, "danfe.pdf");

            Assert.True(dll.GerarPdfDANFE(nfe, "", "S", "N", "N", "", "L", "[ARQUIVO=" + pdf + "]", out int cStat, out string msg));
            Assert.Equal(7900, cStat);
            Assert.Contains("CLIENTE AÇÚCAR SA", Encoding.GetEncoding(1252).GetString(File.ReadAllBytes(pdf)));
        }

        [Fact]
        public void GerarPdfDANFE_sem_arquivo_de_saida_xml_sem_nfe_ou_pasta_ausente()
        {
            INFeDLL dll = new NFeDLL();
            string pasta = Dados.NovaPasta();
            string nfe = Dados.NovaNFe(pasta, out _);
            // An empty output parameter is refused with 7901, while the call still returns true.
            Assert.True(dll.GerarPdfDANFE(nfe, "", "S", "N", "N", "", "L", "", out int cStat, out string msg));
            Assert.Equal(7901, cStat);

            // A path inside a folder that does not exist gives 7903.
            Assert.True(dll.GerarPdfDANFE(nfe, "", "S", "N", "N", "", "L", "[ARQUIVO=" + Path.Combine(pasta, "nao", "existe.pdf") + "]", out cStat, out msg));
            Assert.Equal(7903, cStat);

            string outro = Path.Combine(pasta, "outro.xml");
            // An XML with no NFe content gives 7902, and no PDF is created.
            File.WriteAllText(outro, "<evento xmlns=\"http://www.portalfiscal.inf.br/nfe\"/>");
            Assert.True(dll.GerarPdfDANFE(outro, "", "S", "N", "N", "", "L", "[ARQUIVO=" + Path.Combine(pasta, "a.pdf") + "]", out cStat, out msg));
            Assert.Equal(7902, cStat);
            Assert.False(File.Exists(Path.Combine(pasta, "a.pdf")));
        }

        [Fact]
        public void ValidarXML_aceita_a_nfe_e_aponta_a_chave_com_digito_errado()
        {
            INFeDLL dll = new NFeDLL();
            string pasta = Dados.NovaPasta();
            string nfe = Dados.NovaNFe(pasta, out string chave);
            // The untouched NF-e validates with 5500, zero errors and an empty error text.
            Assert.True(dll.ValidarXML(1, nfe, out string msg, out int cStat, out string erros, out int qtde));
            Assert.Equal(5500, cStat);
            Assert.Equal(0, qtde);
            Assert.Equal("", erros);

            string quebrada = Path.Combine(pasta, "quebrada.xml");
            // Bumps only the last key character, wrapping '9' to '0' (a '3' becomes '4'), so the
            // key stays 44 digits but its check digit no longer matches. Validation then reports
            // exactly one error, mentioning the check digit, with 5501.
            File.WriteAllText(quebrada, File.ReadAllText(nfe).Replace(chave, chave.Substring(0, 43) + (chave[43] == '9' ? '0' : (char)(chave[43] + 1))));
            Assert.True(dll.ValidarXML(1, quebrada, out msg, out cStat, out erros, out qtde));
            Assert.Equal(5501, cStat);
            Assert.Equal(1, qtde);
            Assert.Contains("dígito verificador", erros);

            // A blank path returns false, and the message shows it as '', so the name is trimmed.
            // A missing file is reported with its full path.
            Assert.False(dll.ValidarXML(1, " ", out msg, out _, out _, out _));
            Assert.Equal("NFeValidaXML: arquivo '' não localizado!", msg);
            Assert.False(dll.ValidarXML(1, Path.Combine(pasta, "ausente.XML"), out msg, out _, out _, out _));
            Assert.Equal("NFeValidaXML: arquivo '" + Path.Combine(pasta, "ausente.XML") + "' não localizado!", msg);
        }

        [Fact]
        public void ValidarXML_recusa_xml_mal_formado_e_conta_cada_erro()
        {
            INFeDLL dll = new NFeDLL();
            string arquivo = Path.Combine(Dados.NovaPasta(), "lote.xml");
            // An unclosed document counts as one error, whose text starts with "XML mal formado",
            // under 5501.
            File.WriteAllText(arquivo, "<NFe><infNFe Id=\"NFe1\">");
            Assert.True(dll.ValidarXML(1, arquivo, out string msg, out int cStat, out string erros, out int qtde));
            Assert.Equal(5501, cStat);
            Assert.Equal(1, qtde);
            Assert.StartsWith("XML mal formado", erros);

            // Forty-three digits; Dados.DigitoChave supplies the 44th so the middle NFe has a
            // valid Id. Of the three infNFe Ids, the short "NFe123" and the one ending in "X" are
            // each counted once. That gives two errors on two CRLF-separated lines.
            string k43 = "3526121122233300018155001000000001100000001";
            File.WriteAllText(arquivo, "<enviNFe xmlns=\"http://www.portalfiscal.inf.br/nfe\"><NFe><infNFe Id=\"NFe123\"/></NFe>"
                + "<NFe><infNFe Id=\"NFe" + k43 + Dados.DigitoChave(k43) + "\"/></NFe><NFe><infNFe Id=\"NFe" + k43 + "X\"/></NFe></enviNFe>");
            Assert.True(dll.ValidarXML(1, arquivo, out msg, out cStat, out erros, out qtde));
            Assert.Equal(5501, cStat);
            Assert.Equal(2, qtde);
            Assert.Equal(2, erros.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries).Length);
        }

        [Fact]
        public void EnviarEmailV2_valida_antes_da_licenca_e_termina_na_recusa()
        {
            INFeDLL dll = new NFeDLL();
            // Only the subject, attachment and licensee CNPJ vary. The checks run subject (7104),
            // attachment existence (7111), then CNPJ format (7113). A punctuated but well-formed
            // CNPJ passes them all and reaches the license lookup, which refuses it with -99.
            bool V2(string assunto, string anexo, string cnpj, out int cStat, out string msg) =>
                dll.EnviarEmailV2("a@local.test", "Teste", "b@local.test", "", assunto, "Olá", anexo, "127.0.0.1", 2525, "", "", 0, 0, 0, 0, out cStat, out msg, cnpj, "CHAVE");

            Assert.False(V2("", "", Dados.CnpjEmitente, out int c, out string m));
            Assert.Equal(7104, c);
            Assert.False(V2("Assunto", Path.Combine(Dados.NovaPasta(), "ausente.pdf"), Dados.CnpjEmitente, out c, out m));
            Assert.Equal(7111, c);
            Assert.False(V2("Assunto", "", "123", out c, out m));
            Assert.Equal(7113, c);

            Assert.False(V2("Assunto", "", "11.222.333/0001-81", out c, out m));
            Assert.Equal(-99, c);
            Assert.StartsWith("NFSEnviarEmailV2: " + RecusaLicenca, m);
        }

        [Fact]
        public void BuscarCargaTributariaIBPTProduto_para_na_licenca()
        {
            INFeDLL dll = new NFeDLL();
            // Wraps the IBPT query with fixed product data, so only the licensee CNPJ and the
            // license key vary.
            bool Ibpt(string cnpj, string licenca, out string ret, out int cStat, out string msg) =>
                dll.BuscarCargaTributariaIBPTProduto("T", cnpj, "22030000", "SP", "0", "Cerveja", "UN", "10,50", "00000000", licenca, out ret, out cStat, out msg, 1);

            // An empty key is refused with -99 and its own message, and an invalid licensee CNPJ
            // gets its own message. With both present, the license lookup refuses with -99 and the
            // result text stays empty.
            Assert.False(Ibpt(Dados.CnpjEmitente, "", out string ret, out int c, out string m));
            Assert.Equal(-99, c);
            Assert.Equal("NFeBuscarCargaTributariaIBPTProduto: a chave da licença não foi informada.", m);
            Assert.False(Ibpt("123", "CHAVE", out ret, out c, out m));
            Assert.Equal("NFeBuscarCargaTributariaIBPTProduto: o CNPJ/CPF do licenciado não é válido ou não foi informado.", m);

            Assert.False(Ibpt(Dados.CnpjEmitente, "CHAVE", out ret, out c, out m));
            Assert.Equal(-99, c);
            Assert.StartsWith("NFeBuscarCargaTributariaIBPTProduto: " + RecusaLicenca, m);
            Assert.Equal("", ret);
        }

        [Fact]
        public void NFeConsultarDadosCNPJ_valida_e_para_na_licenca()
        {
            INFeDLL dll = new NFeDLL();
            // A 128-character key passes the key check that "CHAVE" fails, so the last case can
            // reach the license lookup.
            string chave = new string('A', 128);
            // Each check has its own message: the queried CNPJ (cStat -1), the licensee CNPJ, then
            // the key. Only after them comes the license refusal, with -99 and empty data.
            Assert.False(dll.NFeConsultarDadosCNPJ("", out string dados, out string m, out int c, "", Dados.CnpjEmitente, chave));
            Assert.Equal(-1, c);
            Assert.Equal("CNPJ não foi informado ou não é válido.", m);
            Assert.False(dll.NFeConsultarDadosCNPJ(Dados.CnpjDestinatario, out dados, out m, out c, "", "", chave));
            Assert.Equal("CNPJ do licenciado não foi informado ou não é válido.", m);
            Assert.False(dll.NFeConsultarDadosCNPJ(Dados.CnpjDestinatario, out dados, out m, out c, "", Dados.CnpjEmitente, "CHAVE"));
            Assert.Equal("Chave da licença informada não é válida.", m);

            Assert.False(dll.NFeConsultarDadosCNPJ("11.444.777/0001-61", out dados, out m, out c, "", Dados.CnpjEmitente, chave));
            Assert.Equal(-99, c);
            Assert.StartsWith(RecusaLicenca, m);
            Assert.Equal("", dados);
        }

        [Fact]
        public void DadosCNPJ_padroniza_os_nomes_e_converte_o_json_em_xml()
        {
            var original = new Dictionary<string, object>
            {
                ["data_situacao"] = "01/01/2020",
                ["atividade_principal"] = new ArrayList { new Dictionary<string, object> { ["code"] = "62.01-5-01", ["text"] = "Desenvolvimento" } },
                ["simples"] = new Dictionary<string, object> { ["optante"] = false },
                ["telefones"] = new ArrayList { "(11) 5555-0000" },
            };
            // Keys change from snake_case to an "s" prefix plus PascalCase ("data_situacao"
            // becomes "sDataSituacao") and keep their order. This includes keys of dictionaries
            // nested in lists and in dictionaries. Plain strings in lists and the values pass
            // through.
            Dictionary<string, object> padrao = new PadronizaJSon().PadronizaNomeNoJson(original);
            Assert.Equal(new[] { "sDataSituacao", "sAtividadePrincipal", "sSimples", "sTelefones" }, padrao.Keys);
            Assert.Equal("(11) 5555-0000", ((ArrayList)padrao["sTelefones"])[0]);
            Assert.Equal("62.01-5-01", ((Dictionary<string, object>)((ArrayList)padrao["sAtividadePrincipal"])[0])["sCode"]);
            Assert.Equal(false, ((Dictionary<string, object>)padrao["sSimples"])["sOptante"]);

            // Converts JSON to XML under a "Root" element: each array entry becomes an "Item"
            // child, and the boolean false is written as "False".
            XElement xml = XElement.Parse(ConverteJsonParaXml.ConverterJsonParaXml(
                "{\"sCnpj\":\"11.222.333/0001-81\",\"sAtividadePrincipal\":[{\"sCode\":\"62.01-5-01\"},{\"sCode\":\"62.02-3-00\"}],\"sSimples\":{\"sOptante\":false}}"));
            Assert.Equal("Root", xml.Name.LocalName);
            Assert.Equal("11.222.333/0001-81", (string)xml.Element("sCnpj"));
            Assert.Equal(new[] { "62.01-5-01", "62.02-3-00" }, xml.Element("sAtividadePrincipal").Elements("Item").Select(i => (string)i.Element("sCode")));
            Assert.Equal("False", (string)xml.Element("sSimples").Element("sOptante"));
        }

        [Fact]
        public async Task ConsultarGTIN_valida_carrega_o_certificado_e_monta_o_pedido()
        {
            INFeDLL dll = new NFeDLL();
            // Only the certificate, version, GTIN and proxy vary; the other outputs are discarded.
            bool Gtin(string certificado, string versao, string gtin, string proxy, out string msgDados, out int cStat, out string msg) =>
                dll.ConsultarGTIN(certificado, versao, gtin, out msgDados, out _, out cStat, out msg, out _, out _, out _, out _, out _, out _, proxy, "", "", "");

            // A blank version is refused first; a GTIN of "123" is refused next, with cStat 0.
            Assert.False(Gtin(Dados.Certificado, "", "7891000100103", "", out string dados, out int c, out string m));
            Assert.Equal("NFeConsultarGTIN: parâmetro 'versão' é obrigatório.", m);
            Assert.False(Gtin(Dados.Certificado, "1.00", "123", "", out dados, out c, out m));
            Assert.Equal(0, c);
            Assert.StartsWith("NFeConsultarGTIN: o código GTIN está em branco ou não é válido.", m);
            // A certificate string that fails to load ends in -99 before any request text is
            // produced, so msgDados stays empty.
            Assert.False(Gtin("ARQUIVO|" + Dados.Pfx + "|errada", "1.00", "7891000100103", "", out dados, out c, out m));
            Assert.Equal(-99, c);
            Assert.Equal("", dados);

            // With the certificate loaded the request is built and goes out through the proxy given,
            // here a local listener that reads the first line and closes, so no outside host is
            // reached; the job then ends in its -99 catch.
            var proxy = new TcpListener(IPAddress.Loopback, 0);
            proxy.Start();
            // Saved here and restored in finally, so any default proxy the call sets does not
            // carry over into later tests.
            IWebProxy proxyAntes = WebRequest.DefaultWebProxy;
            try
            {
                // Accepts one connection, reads only its first line and closes it; the 5 second
                // receive timeout keeps the read from hanging.
                Task<string> pedido = proxy.AcceptTcpClientAsync().ContinueWith(t =>
                {
                    using (TcpClient cliente = t.Result)
                    {
                        cliente.ReceiveTimeout = 5000;
                        return new StreamReader(cliente.GetStream()).ReadLine();
                    }
                });
                Assert.False(Gtin(Dados.Certificado, "1.00", "7891000100103", "http://127.0.0.1:" + ((IPEndPoint)proxy.LocalEndpoint).Port, out dados, out c, out m));
                Assert.Equal(-99, c);
                // msgDados holds the built consGTIN request even though the call fails with -99.
                Assert.Contains("<consGTIN versao=\"1.00\" xmlns=\"http://www.portalfiscal.inf.br/nfe\"><GTIN>7891000100103</GTIN></consGTIN>", dados);
                // Bounds the wait at ten seconds, so a missing connection fails the test instead
                // of hanging it.
                Assert.Same(pedido, await Task.WhenAny(pedido, Task.Delay(10000)));
                // The first line is an HTTPS CONNECT for port 443, showing the request went to the
                // proxy that was passed.
                Assert.Equal("CONNECT dfe-servico.svrs.rs.gov.br:443 HTTP/1.1", await pedido);
            }
            finally
            {
                WebRequest.DefaultWebProxy = proxyAntes;
                proxy.Stop();
            }
        }
    }
}
