/*
 * Exercises the NF-e event calls of NFeDLL end to end: cancellation, correction letter, recipient
 * manifestation, EPEC, ECONF, delivery failure and delivery proof with their cancellations,
 * interested actor, and extension requests. Most tests first get an authorised NF-e through
 * Autorizar. They then send an event through the DLL and check the returned status, the protocol,
 * XML fragments, and that the file written to disk equals the returned XML. Calls take either long
 * positional argument lists with out values, or a single XmlvParams string built by Param that is
 * replaced by ref with a result document read back through Campo. The fields dh and pasta are
 * fixed per test instance and shared by every helper.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using NFe_DLL.Dll;
using Xunit;

namespace Garlerex.Tests
{
    /// <summary>
    /// xUnit builds a new EventosTests instance for every fact, so each test gets its own dll,
    /// timestamp and folder value.
    /// </summary>
    public class EventosTests
    {
        /// <summary>
        /// Tests call through the INFeDLL interface, so any member used here must be declared
        /// there.
        /// </summary>
        private readonly INFeDLL dll = new NFeDLL();
        /// <summary>
        /// dh carries seconds and the UTC offset, ending like 14:05:09-03:00. Several asserts
        /// compare it verbatim with dhEvento, dhTentativaEntrega and dhEntrega, so the DLL must
        /// echo this exact text.
        /// </summary>
        private readonly string dh = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz"), pasta = Dados.NovaPasta();

        // Authorises a fresh NF-e; gives its key and returns its authorisation protocol.
        private string Autorizar(out string chave)
        {
            // Takes the first nProt element of the file whose path Dados.NFeAutorizada returns.
            // Tag gives "" if there is none, which makes later protocol asserts fail rather than
            // throw here.
            return Tag(File.ReadAllText(Dados.NFeAutorizada(pasta, out chave)), "nProt");
        }

        /// <summary>
        /// Returns the text of the first element named exactly nome that has no attributes and no
        /// child elements; on no match Groups[1].Value is the empty string. nome goes into the
        /// pattern unescaped, so it must be a plain element name.
        /// </summary>
        private static string Tag(string xml, string nome) => Regex.Match(xml, "<" + nome + ">([^<]*)</" + nome + ">").Groups[1].Value;

        // An XmlvParams input: the declaration followed at once by <Param> with the pairs (name, value).
        private static string Param(params string[] pares)
        {
            // Pairs are read two at a time, and a trailing unpaired name is dropped by the integer
            // division. A value starting with "<" is inserted raw, so ready-made XML such as
            // itemPedido lists stays markup; other values go through XElement, which escapes the
            // text. Example: Param("A","1","B","<x/>") gives the declaration followed by
            // <Param><A>1</A><B><x/></B></Param>.
            return "<?xml version=\"1.0\" encoding=\"utf-8\"?><Param>" + string.Concat(Enumerable.Range(0, pares.Length / 2)
                .Select(i => pares[2 * i + 1].StartsWith("<") ? "<" + pares[2 * i] + ">" + pares[2 * i + 1] + "</" + pares[2 * i] + ">" : new XElement(pares[2 * i], pares[2 * i + 1]).ToString())) + "</Param>";
        }

        /// <summary>
        /// Parses the whole result document and returns one child's text. A missing child makes
        /// Element return null, so .Value throws NullReferenceException and the test fails at that
        /// point.
        /// </summary>
        private static string Campo(string parametros, string nome) => XElement.Parse(parametros).Element(nome).Value;

        // Runs acao on a machine whose culture has comma decimals and a dot group separator.
        private static void EmPtBR(Action acao)
        {
            // Saving the culture and restoring it in finally keeps a failing action from leaving
            // pt-BR set for later code on the same thread.
            CultureInfo cultura = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("pt-BR");
            try { acao(); }
            finally { CultureInfo.CurrentCulture = cultura; }
        }

        private string Foto()
        {
            string foto = Path.Combine(pasta, "foto.jpg");
            // Writes a fixed five-byte file. The delivery tests compute their expected hash from
            // these bytes, base64-encoded after the key.
            File.WriteAllBytes(foto, new byte[] { 0xFF, 0xD8, 1, 2, 3 });
            return foto;
        }

        private int CCe(string chave, int seq, out string msg)
        {
            // Writes each letter to cce{seq}.xml, so calls with different seq do not overwrite
            // each other. The final argument 1 keeps accents in the written text, unlike the call
            // passing 0 in the correction-letter test. Only cStat is returned, so tests compare
            // codes such as 135, 573 and 494 directly.
            dll.EnviarCCe("SP", 2, Dados.Certificado, "1.00", out _, out _, out int cStat, out msg, chave, "Correção do endereço do destinatário", seq, dh, out _, out _, out _, out _, out _,
                Path.Combine(pasta, "cce" + seq + ".xml"), "", "", "", "", 1);
            return cStat;
        }

        [Fact]
        public void CancelarNFeEv_grava_o_cancelamento_e_a_NFe_passa_a_101()
        {
            // dados starts empty and comes back by ref holding the request. The two trailing pasta
            // arguments are the folders where the -can and -ped-can files are expected.
            string nProt = Autorizar(out string chave), dados = "";
            Assert.True(dll.CancelarNFeEv("SP", 2, Dados.Certificado, "1.00", ref dados, out _, out int cStat, out string msg, chave, nProt, "Cancelamento por erro de digitacao", dh,
                out string prot, out string dhProt, "", "", "", "", out string xml, pasta, pasta));
            Assert.Equal(135, cStat);
            Assert.Equal("Evento registrado e vinculado a NF-e", msg);
            // The request must reference the authorisation protocol being cancelled and carry the
            // justification verbatim.
            Assert.Contains("<tpEvento>110111</tpEvento><nSeqEvento>1</nSeqEvento><verEvento>1.00</verEvento><detEvento versao=\"1.00\"><descEvento>Cancelamento</descEvento><nProt>" + nProt
                + "</nProt><xJust>Cancelamento por erro de digitacao</xJust>", dados);
            Assert.Equal(xml, File.ReadAllText(Path.Combine(pasta, chave + "-can.xml")));
            Assert.Equal(dados, File.ReadAllText(Path.Combine(pasta, chave + "-ped-can.xml")));
            Assert.StartsWith("<?xml version=\"1.0\" encoding=\"UTF-8\"?><procEventoNFe versao=\"1.00\"", xml);
            Assert.Contains("<dhRegEvento>" + dhProt + "</dhRegEvento><nProt>" + prot + "</nProt></infEvento></retEvento></procEventoNFe>", xml);
            // The protocol must be fifteen characters: "135" followed by twelve digits.
            Assert.Matches(@"^135\d{12}$", prot);

            // After the cancellation the situation query reports 101 instead of the authorised
            // status. Its return ends with the cancellation's procEventoNFe carrying the same
            // protocol.
            dll.ConsultarNFe("SP", 2, Dados.Certificado, "4.00", out cStat, out _, out string retorno, out _, chave, "", "", "");
            Assert.Equal(101, cStat);
            Assert.Contains("<nProt>" + prot + "</nProt></infEvento></retEvento></procEventoNFe></retConsSitNFe>", retorno);
        }

        [Fact]
        public void EnviarCCe_grava_a_carta_assinada_e_sem_acentos_quando_pedido()
        {
            Autorizar(out string chave);
            string arquivo = Path.Combine(pasta, "cce.xml");
            // The final 0 asks for text without accents, so the description and correction come
            // back as "Correcao do endereco" even though the input has accents.
            Assert.True(dll.EnviarCCe("SP", 2, Dados.Certificado, "1.00", out _, out _, out int cStat, out _, chave, "Correção do endereço do destinatário", 1, dh,
                out string prot, out _, out string xml, out _, out int gravacao, arquivo, "", "", "", "", 0));
            Assert.Equal(135, cStat);
            Assert.Equal(0, gravacao);
            Assert.Equal(xml, File.ReadAllText(arquivo));
            Assert.Contains("<cOrgao>35</cOrgao><tpAmb>2</tpAmb><CNPJ>" + Dados.CnpjEmitente + "</CNPJ><chNFe>" + chave + "</chNFe><dhEvento>" + dh + "</dhEvento><tpEvento>110110</tpEvento>", xml);
            Assert.Contains("<descEvento>Carta de Correcao</descEvento><xCorrecao>Correcao do endereco do destinatario</xCorrecao><xCondUso>A Carta de Correcao e disciplinada pelo paragrafo 1o-A", xml);
            Assert.Contains("<nProt>" + prot + "</nProt>", xml);
            // Checks the returned letter's signature: the test expects status 5310 and a signer
            // CNPJ equal to Dados.CnpjEmitente.
            dll.ValidarAssinatura(xml, out _, out _, out string cnpj, out _, out _, out _, out _, out cStat);
            Assert.Equal(5310, cStat);
            Assert.Equal(Dados.CnpjEmitente, cnpj);

            // A second letter with sequence 2 is accepted. Because CCe passes 1, its file keeps
            // the accented "§ 1º-A" wording.
            Assert.Equal(135, CCe(chave, 2, out _));
            Assert.Contains("<xCondUso>A Carta de Correção é disciplinada pelo § 1º-A", File.ReadAllText(Path.Combine(pasta, "cce2.xml")));
        }

        [Fact]
        public void EnviarManDest_registra_ciencia_e_operacao_nao_realizada_no_ambiente_nacional()
        {
            Autorizar(out string chave);
            string ret = Path.Combine(pasta, "md-ret.xml"), ped = Path.Combine(pasta, "md-ped.xml");
            // The recipient CNPJ is passed punctuated, and the test expects Dados.CnpjDestinatario
            // in the request. Event "1" with an empty justification maps to 210210 "Ciencia da
            // Operacao", and "AN" yields cOrgao 91.
            Assert.True(dll.EnviarManDest("AN", 2, Dados.Certificado, out string dados, out _, out _, chave, "11.444.777/0001-61", dh, "1", "", out string protDh, out string xml, out _, out int gravacao,
                out int cStat, "1.00", "", "", "", "", ret, ped, 1));
            Assert.Equal(135, cStat);
            Assert.Equal(0, gravacao);
            // protDh joins the protocol and the registration time with a pipe. Regex.Escape keeps
            // characters of the timestamp, such as a plus sign in the offset, literal.
            Assert.Matches(@"^291\d{12}\|" + Regex.Escape(Tag(xml, "dhRegEvento")) + "$", protDh);
            Assert.Equal(xml, File.ReadAllText(ret));
            Assert.Equal(dados, File.ReadAllText(ped));
            Assert.Contains("<cOrgao>91</cOrgao><tpAmb>2</tpAmb><CNPJ>" + Dados.CnpjDestinatario + "</CNPJ>", dados);
            Assert.Contains("<tpEvento>210210</tpEvento><nSeqEvento>1</nSeqEvento><verEvento>1.00</verEvento><detEvento versao=\"1.00\"><descEvento>Ciencia da Operacao</descEvento></detEvento>", dados);

            // The same key takes a second event with nSeqEvento 1 and is accepted because the
            // event type differs (210240 with its justification). The empty paths mean nothing is
            // compared on disk.
            dll.EnviarManDest("AN", 2, Dados.Certificado, out _, out _, out _, chave, Dados.CnpjDestinatario, dh, "3", "Mercadoria devolvida ao remetente", out _, out xml, out _, out _, out cStat, "1.00", "", "", "", "", "", "", 1);
            Assert.Equal(135, cStat);
            Assert.Contains("<tpEvento>210240</tpEvento><nSeqEvento>1</nSeqEvento><verEvento>1.00</verEvento><detEvento versao=\"1.00\"><descEvento>Operacao nao Realizada</descEvento><xJust>Mercadoria devolvida ao remetente</xJust>", xml);
        }

        [Fact]
        public void EnviarEPEC_registra_136_e_lista_as_EPEC_pendentes()
        {
            // Both NF-e come from Dados.NovaNFe, not from Autorizar.
            string primeira = Dados.NovaNFe(pasta, out string chave1), segunda = Dados.NovaNFe(pasta, out string chave2), destino = Path.Combine(pasta, "epec.xml");
            Assert.True(dll.EnviarEPEC("AN", 2, Dados.Certificado, "1.00", primeira, destino, dh, out string dados, out _, out string xml, out int cStat, out _, out string prot, out _, out string pendentes,
                out _, out int gravacao, "", "", "", ""));
            // The test expects 136 for the first EPEC, with no pending EPEC listed.
            Assert.Equal(136, cStat);
            Assert.Equal("", pendentes);
            Assert.Equal(0, gravacao);
            Assert.Equal(xml, File.ReadAllText(destino));
            Assert.Contains("<nProt>" + prot + "</nProt>", xml);
            Assert.Contains("<cOrgao>91</cOrgao><tpAmb>2</tpAmb><CNPJ>" + Dados.CnpjEmitente + "</CNPJ><chNFe>" + chave1 + "</chNFe>", dados);
            // The event body restates the issue date, type, emitter IE and recipient totals taken
            // from the NF-e file, with amounts at two decimals.
            Assert.Contains("<descEvento>EPEC</descEvento><cOrgaoAutor>35</cOrgaoAutor><tpAutor>1</tpAutor><verAplic>1.0</verAplic><dhEmi>2026-12-01T10:00:00-03:00</dhEmi><tpNF>1</tpNF>"
                + "<IE>111222333444</IE><dest><UF>SP</UF><CNPJ>" + Dados.CnpjDestinatario + "</CNPJ><IE>222333444555</IE><vNF>25.00</vNF><vICMS>4.50</vICMS></dest>", dados);

            // The second EPEC reuses destino, overwriting the first file. Its pendentes is a
            // comma-separated list that includes the earlier key but not the key just sent.
            dll.EnviarEPEC("AN", 2, Dados.Certificado, "1.00", segunda, destino, dh, out _, out _, out _, out cStat, out _, out _, out _, out pendentes, out _, out _, "", "", "", "");
            Assert.Equal(136, cStat);
            Assert.Contains(chave1, pendentes.Split(','));
            Assert.DoesNotContain(chave2, pendentes.Split(','));
        }

        [Fact]
        public void EnviarECONF_e_CancelarECONFNFe_gravam_o_evento_e_seu_cancelamento()
        {
            Autorizar(out string chave);
            // detPag is raw XML and is expected verbatim inside detEvento, right after verAplic.
            string detPag = "<detPag><indPag>0</indPag><tPag>01</tPag><vPag>25.00</vPag><dPag>2026-12-01</dPag></detPag>", arquivo = Path.Combine(pasta, "econf.xml");
            Assert.True(dll.EnviarECONF("SVRS", 2, Dados.Certificado, "1.00", out _, out _, out int cStat, out _, chave, detPag, dh, 1, "App1.0", out string prot, out _, arquivo, out int gravacao, out _, out string xml, "", "", "", ""));
            Assert.Equal(135, cStat);
            Assert.Equal(0, gravacao);
            Assert.Equal(xml, File.ReadAllText(arquivo));
            Assert.Contains("<tpEvento>110750</tpEvento><nSeqEvento>1</nSeqEvento><verEvento>1.00</verEvento><detEvento versao=\"1.00\"><descEvento>ECONF</descEvento><verAplic>App1.0</verAplic>" + detPag, xml);

            arquivo = Path.Combine(pasta, "canc-econf.xml");
            // The cancellation references the ECONF protocol as nProtEvento, gets a protocol of
            // its own and carries event type 110751.
            Assert.True(dll.CancelarECONFNFe("SVRS", 2, Dados.Certificado, "1.00", out _, out _, out cStat, out _, chave, prot, dh, 1, "App1.0", out string protCanc, out _, arquivo, out gravacao, out _, out xml, "", "", "", ""));
            Assert.Equal(135, cStat);
            Assert.Equal(xml, File.ReadAllText(arquivo));
            Assert.Contains("<tpEvento>110751</tpEvento>", xml);
            Assert.Contains("<nProtEvento>" + prot + "</nProtEvento>", xml);
            Assert.Contains("<nProt>" + protCanc + "</nProt>", xml);
        }

        [Fact]
        public void EnviarIENFe_e_CancelarEnvioIENFe_gravam_o_insucesso_e_seu_cancelamento()
        {
            Autorizar(out string chave);
            // The expected hash is the SHA-1, computed by NFe_Util_2G.Util, of the key
            // concatenated with the base64 text of the photo bytes.
            string foto = Foto(), arquivo = Path.Combine(pasta, "ie.xml"), hash = new NFe_Util_2G.Util().calcSha1(chave + Convert.ToBase64String(File.ReadAllBytes(foto)));
            // The variants below are built from this string with Replace, so the tag spellings and
            // values here must match those Replace patterns exactly.
            string entrada = Param("SiglaWS", "SP", "TipoAmbiente", "2", "NomeCertificado", Dados.Certificado, "Versao", "1.00", "CNPJCPFAutor", "11.222.333/0001-81", "ChaveNFe", chave,
                "DhEvento", dh, "SeqIENFe", "1", "VerAplic", "App1.0", "DhTentativaEntrega", dh, "NroTentativa", "2", "TpMotivo", "4", "JustMotivo", "Portao fechado no horario",
                "LatGPS", "-23", "LongGPS", "-46", "PathArqXMLRetorno", arquivo, "ArqTentativaEntregaHash", foto, "Licenca", "");
            string parametros = entrada;
            Assert.True(dll.EnviarIENFe(ref parametros));
            // cStat comes back as text in the result document, hence the string "135".
            Assert.Equal("135", Campo(parametros, "cStat"));
            Assert.Equal("0", Campo(parametros, "cStatGravaArq"));
            string xml = Campo(parametros, "RetXMLProtocoloAutorizado"), prot = Campo(parametros, "NroProtocolo");
            Assert.Equal(xml, File.ReadAllText(arquivo));
            // Latitude and longitude given as whole numbers come back with six decimals, and the
            // hash time equals the attempt time dh.
            Assert.Contains("<descEvento>Insucesso na Entrega da NF-e</descEvento><cOrgaoAutor>35</cOrgaoAutor><tpAutor>1</tpAutor><verAplic>App1.0</verAplic><dhTentativaEntrega>" + dh
                + "</dhTentativaEntrega><nTentativa>2</nTentativa><tpMotivo>4</tpMotivo><xJustMotivo>Portao fechado no horario</xJustMotivo><latGPS>-23.000000</latGPS><longGPS>-46.000000</longGPS>"
                + "<hashTentativaEntrega>" + hash + "</hashTentativaEntrega><dhHashTentativaEntrega>" + dh + "</dhHashTentativaEntrega>", xml);
            Assert.Contains("<nProt>" + prot + "</nProt>", xml);

            // An empty Versao makes the call return false and leave the reason in MsgResultado.
            parametros = entrada.Replace("<Versao>1.00</Versao>", "<Versao></Versao>");
            Assert.False(dll.EnviarIENFe(ref parametros));
            Assert.Equal("NFeEnviaIE: obrigatório informar a versão.", Campo(parametros, "MsgResultado"));

            // A second attempt, with no XML declaration, its GPS values with a dot on a comma-decimal machine.
            parametros = entrada.Substring(entrada.IndexOf("<Param>")).Replace("<SeqIENFe>1<", "<SeqIENFe>2<").Replace("<LatGPS>-23<", "<LatGPS>-23.5<").Replace("<LongGPS>-46<", "<LongGPS>-46.25<");
            // Only the call runs under pt-BR. The dotted input -23.5 must still be read as a
            // decimal and come out with a dot and six decimals.
            EmPtBR(() => Assert.True(dll.EnviarIENFe(ref parametros)));
            Assert.Equal("135", Campo(parametros, "cStat"));
            Assert.Contains("<latGPS>-23.500000</latGPS><longGPS>-46.250000</longGPS>", Campo(parametros, "RetXMLProtocoloAutorizado"));

            arquivo = Path.Combine(pasta, "canc-ie.xml");
            // Cancels the delivery-failure event by its protocol. The test expects event type
            // 110193, with nProtEvento closing detEvento.
            Assert.True(dll.CancelarEnvioIENFe("SP", 2, Dados.Certificado, "1.00", out _, out _, out int cStat, out _, Dados.CnpjEmitente, chave, dh, 1, "App1.0", prot, out string protCanc, out _, arquivo,
                out int gravacao, out _, out xml, "", "", "", ""));
            Assert.Equal(135, cStat);
            Assert.Equal(0, gravacao);
            Assert.Equal(xml, File.ReadAllText(arquivo));
            Assert.Contains("<tpEvento>110193</tpEvento>", xml);
            Assert.Contains("<nProtEvento>" + prot + "</nProtEvento></detEvento>", xml);
            Assert.Contains("<nProt>" + protCanc + "</nProt>", xml);
        }

        [Fact]
        public void NFeEnviarCENFE_e_NFeEnviarCancCENFe_gravam_o_comprovante_e_seu_cancelamento()
        {
            Autorizar(out string chave);
            string foto = Foto(), arquivo = Path.Combine(pasta, "ce.xml"), hash = new NFe_Util_2G.Util().calcSha1(chave + Convert.ToBase64String(File.ReadAllBytes(foto)));
            string entrada = Param("SiglaWS", "SP", "TipoAmbiente", "2", "NomeCertificado", Dados.Certificado, "Versao", "1.00", "ChaveNFe", chave, "DhEvento", dh, "NroCENFe", "1",
                "VerAplic", "App1.0", "DhEntrega", dh, "NDoc", "12345678909", "xNome", "Fulano de Tal", "LatGPS", "-23", "LongGPS", "-46", "ArqTentativaEntregaHash", foto, "PathArqXMLRetorno", arquivo);
            // Declarators run left to right, so the call rewrites parametros by ref before
            // NroProtocolo is read from it. The method also returns the XML it writes to arquivo.
            string parametros = entrada, vProc = dll.NFeEnviarCENFE(ref parametros), prot = Campo(parametros, "NroProtocolo");
            Assert.Equal("135", Campo(parametros, "cStat"));
            Assert.Equal(vProc, File.ReadAllText(arquivo));
            Assert.Contains("<tpEvento>110130</tpEvento>", vProc);
            Assert.Contains("<dhEntrega>" + dh + "</dhEntrega><nDoc>12345678909</nDoc><xNome>Fulano de Tal</xNome><latGPS>-23.000000</latGPS><longGPS>-46.000000</longGPS><hashComprovante>" + hash + "</hashComprovante>", vProc);
            Assert.Contains("<nProt>" + prot + "</nProt>", vProc);

            // NroCENFe 0 is refused: the call returns an empty string, and the message names
            // nroCENFe.
            parametros = entrada.Replace("<NroCENFe>1</NroCENFe>", "<NroCENFe>0</NroCENFe>");
            Assert.Equal("", dll.NFeEnviarCENFE(ref parametros));
            Assert.Equal("NFeEnviaCEe: obrigatório informar o número sequencial do evento nroCENFe.", Campo(parametros, "MsgResultado"));

            // A second proof, with a line break after the declaration, its GPS values with a dot on a comma-decimal machine.
            parametros = entrada.Replace("?><Param>", "?>\n<Param>").Replace("<NroCENFe>1<", "<NroCENFe>2<").Replace("<LatGPS>-23<", "<LatGPS>-23.5<").Replace("<LongGPS>-46<", "<LongGPS>-46.25<");
            // The lambda assigns the captured vProc, so the result is still available after the
            // culture is restored.
            EmPtBR(() => vProc = dll.NFeEnviarCENFE(ref parametros));
            Assert.Equal("135", Campo(parametros, "cStat"));
            Assert.Contains("<latGPS>-23.500000</latGPS><longGPS>-46.250000</longGPS>", vProc);

            arquivo = Path.Combine(pasta, "canc-ce.xml");
            // The returned string is the event XML; the status comes through out cStat, and the
            // file path is the last argument.
            vProc = dll.NFeEnviarCancCENFe("SP", 2, Dados.Certificado, "1.00", out _, out _, out int cStat, out _, chave, dh, 1, "App1.0", prot, out string protCanc, out _, "", "", "", "", arquivo);
            Assert.Equal(135, cStat);
            Assert.Equal(vProc, File.ReadAllText(arquivo));
            Assert.Contains("<descEvento>Cancelamento Comprovante de Entrega da NF-e</descEvento><cOrgaoAutor>35</cOrgaoAutor><tpAutor>1</tpAutor><verAplic>App1.0</verAplic><nProtEvento>" + prot + "</nProtEvento>", vProc);
            Assert.Contains("<nProt>" + protCanc + "</nProt>", vProc);
        }

        [Fact]
        public void NFeEnviarAtorInter_grava_o_evento_e_devolve_as_falhas_em_XmlvParams()
        {
            Autorizar(out string chave);
            string arquivo = Path.Combine(pasta, "ator.xml");
            string entrada = Param("SiglaWS", "SP", "TipoAmbiente", "2", "NomeCertificado", Dados.Certificado, "Versao", "1.00", "ChaveNFe", chave, "CNPJCPFAutor", Dados.CnpjEmitente, "DhEvento", dh,
                "OrgaoAutor", "35", "TpAutor", "1", "VerAplic", "App1.0", "CNPJCPFAutorizado", "99.999.999/0001-91", "TpAutorizacao", "1", "NroSeqEvento", "1", "Licenca", "", "PathArquivoXML", arquivo);
            string parametros = entrada;
            Assert.True(dll.NFeEnviarAtorInter(ref parametros));
            Assert.Equal("135", Campo(parametros, "cStat"));
            // This call reports cStatGravaArq "1" while still writing a file equal to the returned
            // XML, whereas the other calls here report "0".
            Assert.Equal("1", Campo(parametros, "cStatGravaArq"));
            string xml = Campo(parametros, "RetXMLProtocoloAutorizado");
            Assert.Equal(xml, File.ReadAllText(arquivo));
            // The authorised CNPJ, given punctuated, is expected as digits only inside autXML.
            Assert.Contains("<descEvento>Ator interessado na NF-e</descEvento><cOrgaoAutor>35</cOrgaoAutor><tpAutor>1</tpAutor><verAplic>App1.0</verAplic><autXML><CNPJ>99999999000191</CNPJ></autXML>"
                + "<tpAutorizacao>1</tpAutorizacao><xCondUso>O emitente ou destinatário da NF-e, declara que permite o transportador", xml);
            Assert.Contains("<nProt>" + Campo(parametros, "NroProtocolo") + "</nProt>", xml);

            // TpAutorizacao 2 is refused, and the call returns false with the reason in
            // MsgResultado.
            parametros = entrada.Replace("<TpAutorizacao>1</TpAutorizacao>", "<TpAutorizacao>2</TpAutorizacao>");
            Assert.False(dll.NFeEnviarAtorInter(ref parametros));
            Assert.StartsWith("NFeEnviarAtorInter: Tipo de autorização informado não é válido.", Campo(parametros, "MsgResultado"));
            // Its own output, which has no XML declaration, reads back the same.
            Assert.False(dll.NFeEnviarAtorInter(ref parametros));
            Assert.StartsWith("NFeEnviarAtorInter: Tipo de autorização informado não é válido.", Campo(parametros, "MsgResultado"));

            // tpAmb 1 without a licence key: the licence refusal comes back too (nothing is sent anywhere).
            parametros = entrada.Replace("<TipoAmbiente>2</TipoAmbiente>", "<TipoAmbiente>1</TipoAmbiente>");
            // Only TipoAmbiente changes. With an empty Licenca the call reports cStat -99 and the
            // licence message.
            Assert.False(dll.NFeEnviarAtorInter(ref parametros));
            Assert.Equal("-99", Campo(parametros, "cStat"));
            Assert.Equal("NFeEnviarAtorInter: a chave da licença não foi informada.", Campo(parametros, "MsgResultado"));
        }

        [Fact]
        public void EnviarIENFe_devolve_a_recusa_da_licenca_em_XmlvParams()
        {
            // The input has no certificate and no key, yet the reported failure is the licence
            // refusal for TipoAmbiente 1.
            string parametros = Param("SiglaWS", "SP", "TipoAmbiente", "1", "Versao", "1.00", "CNPJCPFAutor", Dados.CnpjEmitente, "Licenca", "");
            Assert.False(dll.EnviarIENFe(ref parametros));
            Assert.Equal("-99", Campo(parametros, "cStat"));
            Assert.Equal("NFeEnviaIE: a chave da licença não foi informada.", Campo(parametros, "MsgResultado"));
        }

        [Fact]
        public void EnviarPedProrrog_com_itemPedProrrog_e_EnviarCancPedProrrog()
        {
            // itemPedProrrog returns one itemPedido element per call, and the two are joined as
            // plain text.
            string nProt = Autorizar(out string chave), itens = dll.itemPedProrrog("1", "10.0000") + dll.itemPedProrrog("2", "20.0000"), arquivo = Path.Combine(pasta, "prorrog.xml");
            Assert.Equal("<itemPedido numItem=\"1\"><qtdeItem>10.0000</qtdeItem></itemPedido><itemPedido numItem=\"2\"><qtdeItem>20.0000</qtdeItem></itemPedido>", itens);
            // This call reads lower-case tag names and returns statusGravacao,
            // xmlRetornoAutorizado and retNroProtocolo. With textoAcentuado 0 the description
            // comes back unaccented.
            string parametros = Param("siglaWS", "SP", "tipoAmbiente", "2", "nomeCertificado", Dados.Certificado, "versao", "1.00", "chaveNFe", chave, "nProtocolo", nProt, "itensPedido", itens,
                "tpEvento", "111500", "textoAcentuado", "0", "nroSeq", "1", "dataEvento", dh, "arquivoRetorno", arquivo);
            Assert.True(dll.EnviarPedProrrog(ref parametros));
            Assert.Equal("135", Campo(parametros, "cStat"));
            Assert.Equal("0", Campo(parametros, "statusGravacao"));
            string xml = Campo(parametros, "xmlRetornoAutorizado"), prot = Campo(parametros, "retNroProtocolo");
            Assert.Equal(xml, File.ReadAllText(arquivo));
            // The item list is expected verbatim after the authorisation protocol, closing
            // detEvento.
            Assert.Contains("<descEvento>Pedido de Prorrogacao</descEvento><nProt>" + nProt + "</nProt>" + itens + "</detEvento>", xml);

            // Its own output, which has no XML declaration, without chaveNFe.
            string semChave = Regex.Replace(parametros, "<chaveNFe>.*</chaveNFe>", "");
            Assert.False(dll.EnviarPedProrrog(ref semChave));
            Assert.Equal("NFeEnviaPedProrrog: a chave da NF-e está em branco, ou não possui 44 caracteres.", Campo(semChave, "msgResultado"));

            arquivo = Path.Combine(pasta, "canc-prorrog.xml");
            // The cancellation reads capitalised tag names, unlike the request above, and returns
            // its XML in XMLRetorno. IdPedidoCancelado is composed of "ID111500", the key and
            // "01".
            parametros = Param("SiglaWS", "SP", "TipoAmbiente", "2", "NomeCertificado", Dados.Certificado, "Versao", "1.00", "ChaveNFe", chave, "TpEvento", "111502",
                "IdPedidoCancelado", "ID111500" + chave + "01", "nProtocolo", prot, "TextoAcentuado", "1", "NroSeq", "1", "DataEvento", dh, "ArquivoRetorno", arquivo);
            Assert.True(dll.EnviarCancPedProrrog(ref parametros));
            Assert.Equal("135", Campo(parametros, "cStat"));
            xml = Campo(parametros, "XMLRetorno");
            Assert.Equal(xml, File.ReadAllText(arquivo));
            // With TextoAcentuado 1 the description keeps its accents.
            Assert.Contains("<descEvento>Cancelamento de Pedido de Prorrogação</descEvento><idPedidoCancelado>ID111500" + chave + "01</idPedidoCancelado><nProt>" + prot + "</nProt>", xml);

            // Its own output, which has no XML declaration, without ChaveNFe; then an input without nProtocolo.
            semChave = Regex.Replace(parametros, "<ChaveNFe>.*</ChaveNFe>", "");
            Assert.False(dll.EnviarCancPedProrrog(ref semChave));
            Assert.Equal("NFeEnviaCancPedProrrog: a chave da NF-e está em branco, ou não possui 44 caracteres.", Campo(semChave, "MsgResultado"));
            // Without nProtocolo the refusal names snProt and its 15-character length.
            string semProtocolo = Regex.Replace(parametros, "<nProtocolo>.*</nProtocolo>", "");
            Assert.False(dll.EnviarCancPedProrrog(ref semProtocolo));
            Assert.Equal("NFeEnviaCancPedProrrog: a parâmetro snProt está em branco, ou não possui 15 caracteres.", Campo(semProtocolo, "MsgResultado"));
        }

        [Fact]
        public void Autorizador_recusa_evento_repetido_protocolo_errado_evento_cancelado_inexistente_e_NFe_desconhecida()
        {
            string nProt = Autorizar(out string chave), dados = "";
            // The first letter is accepted; sending the same sequence again gives 573 with the
            // duplicate message.
            Assert.Equal(135, CCe(chave, 1, out _));
            Assert.Equal(573, CCe(chave, 1, out string msg));
            Assert.Equal("Rejeição: Duplicidade de Evento", msg);

            // Builds a protocol that differs only in its fifteenth character, incremented with 9
            // wrapping to 0: a protocol ending in 7 ends in 8, and one ending in 9 ends in 0.
            // Substring(0, 14) needs nProt to have at least fifteen characters.
            string outro = nProt.Substring(0, 14) + (nProt[14] == '9' ? '0' : (char)(nProt[14] + 1));
            // The call returns true even though the status is 222, so in these tests cStat, not
            // the return value, decides whether the event was accepted.
            Assert.True(dll.CancelarNFeEv("SP", 2, Dados.Certificado, "1.00", ref dados, out _, out int cStat, out msg, chave, outro, "Cancelamento por erro de digitacao", dh, out string prot, out _, "", "", "", "", out string xml, pasta, pasta));
            Assert.Equal(222, cStat);
            Assert.Equal("Rejeição: Protocolo de Autorização de Uso difere do cadastrado.", msg);
            // The concatenation checks that both outputs are empty. No -can file is written, and
            // the NF-e query still gives 100.
            Assert.Equal("", xml + prot);
            Assert.False(File.Exists(Path.Combine(pasta, chave + "-can.xml")));
            dll.ConsultarNFe("SP", 2, Dados.Certificado, "4.00", out cStat, out _, out _, out _, chave, "", "", "");
            Assert.Equal(100, cStat);

            // Passing the NF-e authorisation protocol where a delivery-proof protocol is expected
            // gives 650.
            dll.NFeEnviarCancCENFe("SP", 2, Dados.Certificado, "1.00", out _, out _, out cStat, out msg, chave, dh, 1, "App1.0", nProt, out _, out _, "", "", "", "", Path.Combine(pasta, "x.xml"));
            Assert.Equal(650, cStat);

            // The key of an NF-e built with Dados.NovaNFe but never authorised gets 494 and the
            // nonexistent-key message for a correction letter.
            Dados.NovaNFe(pasta, out string desconhecida);
            Assert.Equal(494, CCe(desconhecida, 1, out msg));
            Assert.Equal("Rejeição: Chave de Acesso inexistente", msg);
        }
    }
}
