/*
 * Sends each tax-reform event call of INFeDLL for an authorized NF-e and checks the procEventoNFe
 * it returns and saves. xUnit builds a new instance per test, so each test gets its own folder,
 * its own NF-e key from Dados.NFeAutorizada and its own dhEvento string, which Conferir then
 * expects verbatim in the XML. Most events share the Evento call shape. Registrar sends one with a
 * save path and hands the result to Conferir, while Recusar feeds one bad argument and expects an
 * empty result with cStat 0. Cancellation tests first register an event to obtain a protocol, then
 * pass it to Cancelar.
 */
using System;
using System.IO;
using NFe_DLL.Dll;
using Xunit;

namespace Garlerex.Tests
{
    public class EventosReformaTests
    {
        private readonly INFeDLL dll = new NFeDLL();
        /// <summary>
        /// The "zzz" part adds the UTC offset as +hh:mm. The same string goes into every request
        /// and must come back unchanged in dhEvento, so it is fixed once per instance.
        /// </summary>
        private readonly string dh = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz"), pasta = Dados.NovaPasta(), chave;

        public EventosReformaTests()
        {
            // chave is readonly and is set here through the out parameter, after the field
            // initializers have created pasta.
            Dados.NFeAutorizada(pasta, out chave);
        }

        // The call shape of the tax-reform events that take ref tpAmbcStatGravacao and one event field.
        private delegate string Evento(string siglaWS, ref int tpAmbcStatGravacao, string nomeCertificado, string versao, int tpAutor, string CNPJCPFAutor, string cOrgaoAutor, string chaveNFe,
            string dhEvento, int nSeqEvento, string verAplic, string campo, string pathXMLRetEvento, out string msgGravacao, out string nProt, out string dProt, out string msgDados,
            out string msgRetWS, out int cStat, out string msgResult, string proxy, string usuario, string senha, string licenca);

        // The author: the emitter for tpAutor 1, the recipient otherwise.
        private static string Autor(int tpAutor) => tpAutor == 1 ? Dados.CnpjEmitente : Dados.CnpjDestinatario;

        // Checks a registered event: 135, the procEventoNFe returned and saved (status 0) with the request's fields.
        private string Conferir(string xml, int cStat, string nProt, int gravacao, string msgGravacao, string arquivo, int tpAutor, string tpEvento, string descEvento, string campo)
        {
            Assert.Equal(135, cStat);
            Assert.Equal(0, gravacao);
            Assert.Equal("Arquivo salvo com sucesso.", msgGravacao);
            Assert.Equal(xml, File.ReadAllText(arquivo));
            // The protocol is "291" followed by twelve digits, fifteen in all.
            Assert.Matches(@"^291\d{12}$", nProt);
            Assert.StartsWith("<?xml version=\"1.0\" encoding=\"UTF-8\"?><procEventoNFe versao=\"1.00\"", xml);
            // Fixed fields in schema order: organ 91, environment 2, the author's CNPJ, the key,
            // the exact dh string and sequence 1, then detEvento with author organ 35, tpAutor and
            // verAplic. campo is appended raw as the last child, so builder output must arrive
            // unchanged, whitespace included.
            Assert.Contains("<cOrgao>91</cOrgao><tpAmb>2</tpAmb><CNPJ>" + Autor(tpAutor) + "</CNPJ><chNFe>" + chave + "</chNFe><dhEvento>" + dh + "</dhEvento>"
                + "<tpEvento>" + tpEvento + "</tpEvento><nSeqEvento>1</nSeqEvento><verEvento>1.00</verEvento><detEvento versao=\"1.00\"><descEvento>" + descEvento
                + "</descEvento><cOrgaoAutor>35</cOrgaoAutor><tpAutor>" + tpAutor + "</tpAutor><verAplic>App1.0</verAplic>" + campo + "</detEvento>", xml);
            // The registered protocol closes the retEvento, right before the end of the document.
            Assert.Contains("<nProt>" + nProt + "</nProt></infEvento></retEvento></procEventoNFe>", xml);
            return nProt;
        }

        // Sends an event of the common shape (with a save path) and checks it was registered with campo (or
        // detalhe, for a single field) in its detEvento; returns nProt.
        private string Registrar(Evento evento, int tpAutor, string tpEvento, string descEvento, string campo, string detalhe = null)
        {
            // Goes in as environment 2 and comes back through the ref as the save status: 0 after
            // a successful save, -1 when the folder is missing.
            int ambiente = 2;
            string arquivo = Path.Combine(pasta, tpEvento + ".xml");
            string xml = evento("SVRS", ref ambiente, Dados.Certificado, "1.00", tpAutor, Autor(tpAutor), "35", chave, dh, 1, "App1.0", campo, arquivo,
                out string msgGravacao, out string nProt, out _, out _, out _, out int cStat, out _, "", "", "", "");
            // For single-value events campo is the raw value sent ("1") and detalhe the element it
            // must become ("<indAceitacao>1</indAceitacao>"); otherwise campo itself is expected.
            return Conferir(xml, cStat, nProt, ambiente, msgGravacao, arquivo, tpAutor, tpEvento, descEvento, detalhe ?? campo);
        }

        // An event of the common shape the code's own checks stop: "" and cStat 0, nothing sent; returns msgResult.
        private string Recusar(Evento evento, string campo, string chaveNFe = null, int ambiente = 2, string versao = "1.00", string sigla = "SVRS", string arquivo = "x.xml")
        {
            // The author here is always the recipient. A non-empty file name is put under pasta,
            // while "" passes through, so the empty-path case is also covered.
            string xml = evento(sigla, ref ambiente, Dados.Certificado, versao, 2, Dados.CnpjDestinatario, "35", chaveNFe ?? chave, dh, 1, "App1.0", campo, arquivo == "" ? "" : Path.Combine(pasta, arquivo),
                out _, out string nProt, out _, out string dados, out _, out int cStat, out string msg, "", "", "", "");
            // One concatenation asserts that the XML, the protocol and the request data are all
            // empty.
            Assert.Equal("", xml + nProt + dados);
            Assert.Equal(0, cStat);
            return msg;
        }

        [Fact]
        public void NFeInformarPagtoEv_registra_a_quitacao()
        {
            string arquivo = Path.Combine(pasta, "pagto.xml");
            // This event has no campo parameter, takes the environment by value and returns the
            // save status separately. The author CNPJ is passed with punctuation while Conferir
            // expects Dados.CnpjEmitente in the CNPJ element, and the fixed indQuitacao 1 is
            // checked.
            string xml = dll.NFeInformarPagtoEv("SVRS", 2, Dados.Certificado, "1.00", 1, "11.222.333/0001-81", "35", chave, dh, 1, "App1.0", arquivo, out string msgGravacao, out int gravacao,
                out string nProt, out string dProt, out _, out _, out int cStat, out _, "", "", "", "");
            Conferir(xml, cStat, nProt, gravacao, msgGravacao, arquivo, 1, "112110", "Informação de efetivo pagamento integral para liberar crédito presumido do adquirente", "<indQuitacao>1</indQuitacao>");
            // dProt must equal the registration time inside the returned event.
            Assert.Contains("<dhRegEvento>" + dProt + "</dhRegEvento>", xml);

            // A blank version gives an empty XML and the version message.
            Assert.Equal("", dll.NFeInformarPagtoEv("SVRS", 2, Dados.Certificado, "", 1, Dados.CnpjEmitente, "35", chave, dh, 1, "App1.0", arquivo, out _, out gravacao, out nProt, out _,
                out _, out _, out cStat, out string msg, "", "", "", ""));
            Assert.Equal("NFeInformarPagtoEv: parâmetro 'versão' é obrigatório.", msg);
        }

        [Fact]
        public void NFeSolicitarApropCredPresumidoEv_com_dois_itens_de_NFeGerargCredPres()
        {
            // The first item fills only the IBS group, the second only CBS. The builders write
            // indented XML, so whitespace is stripped before comparing, while Registrar passes the
            // raw text and expects it unchanged in detEvento. Decimals come out with a point, as
            // in "2.5".
            string itens = dll.NFeGerargCredPres(1, 100, "01", 2.5, 2.5, "", 0, 0) + dll.NFeGerargCredPres(2, 50, "", 0, 0, "02", 1.5, 0.75);
            Assert.Equal("<gCredPres><nItem>1</nItem><vBC>100</vBC><gIBS><cCredPres>01</cCredPres><pCredPres>2.5</pCredPres><vCredPres>2.5</vCredPres></gIBS></gCredPres>"
                + "<gCredPres><nItem>2</nItem><vBC>50</vBC><gCBS><cCredPres>02</cCredPres><pCredPres>1.5</pCredPres><vCredPres>0.75</vCredPres></gCBS></gCredPres>",
                itens.Replace("\r", "").Replace("\n", "").Replace("  ", ""));
            Registrar(dll.NFeSolicitarApropCredPresumidoEv, 2, "211110", "Solicitação de Apropriação de crédito presumido", itens);
            // An empty WS sigla is refused before sending.
            Assert.StartsWith("NFeSolicitarApropCredPresumidoEv: a sigla do WS", Recusar(dll.NFeSolicitarApropCredPresumidoEv, itens, sigla: ""));
        }

        [Fact]
        public void NFeDestinarConsumoPessoalEv_com_NFeGerargConsumo()
        {
            // The builder embeds the referenced NF-e key in refNF and the unit in uConsumo.
            string g = dll.NFeGerargConsumo(1, 10.5, 3, 2, "UN", chave, 1);
            Assert.Contains("<uConsumo>UN</uConsumo>", g);
            Assert.Contains("<refNF>" + chave + "</refNF>", g);
            Registrar(dll.NFeDestinarConsumoPessoalEv, 2, "211120", "Destinação de item para consumo pessoal", g);
            // Environment 3 is refused.
            Assert.Equal("NFeDestinarConsumoPessoalEv: o código de tipo de ambiente não é válida.", Recusar(dll.NFeDestinarConsumoPessoalEv, g, ambiente: 3));
        }

        [Fact]
        public void NFeInfPerecimentoPerdaRouboFurtoFOBEv_com_NFeGerargPerecimentoFOB()
        {
            string g = dll.NFeGerargPerecimentoFOB(1, 10.5, 3, 2, "UN");
            Assert.Contains("<qPerecimento>2</qPerecimento>", g);
            Registrar(dll.NFeInfPerecimentoPerdaRouboFurtoFOBEv, 2, "211124", "Perecimento, perda, roubo ou furto durante o transporte contratado pelo adquirente", g);
            // A 43-character key is refused.
            Assert.Equal("NFeInfPerecimentoPerdaRouboFurtoFOBEv: a chave da NF-e está em branco, ou não possui 44 caracteres.",
                Recusar(dll.NFeInfPerecimentoPerdaRouboFurtoFOBEv, g, chave.Substring(1)));
        }

        [Fact]
        public void NFeInfPerecimentoPerdaRouboFurtoCIFEv_com_NFeGerargPerecimentoCIF()
        {
            // Each value shows up as passed: item values 10.5 and 3, then quantity, unit and the
            // stock-control amounts 1.25 and 0.75.
            string g = dll.NFeGerargPerecimentoCIF(1, 10.5, 3, 2, "UN", 1.25, 0.75);
            Assert.Equal("<gPerecimento><nItem>1</nItem><vIBS>10.5</vIBS><vCBS>3</vCBS><gControleEstoque><qPerecimento>2</qPerecimento><uPerecimento>UN</uPerecimento>"
                + "<vIBS>1.25</vIBS><vCBS>0.75</vCBS></gControleEstoque></gPerecimento>", g.Replace("\r", "").Replace("\n", "").Replace("  ", ""));
            // The CIF variant is sent by the emitter (tpAutor 1), so Conferir expects
            // Dados.CnpjEmitente as the author.
            Registrar(dll.NFeInfPerecimentoPerdaRouboFurtoCIFEv, 1, "112130", "Perecimento, perda, roubo ou furto durante o transporte contratado pelo fornecedor", g);
            // A version made only of spaces counts as blank.
            Assert.Equal("NFeInfPerecimentoPerdaRouboFurtoCIFEv: parâmetro 'versão' é obrigatório.", Recusar(dll.NFeInfPerecimentoPerdaRouboFurtoCIFEv, g, versao: "  "));
        }

        [Fact]
        public void NFeAceitarDebitoEv_registra_o_aceite()
        {
            Registrar(dll.NFeAceitarDebitoEv, 2, "211128", "Aceite de débito na apuração por emissão de nota de crédito", "1", "<indAceitacao>1</indAceitacao>");
        }

        [Fact]
        public void NFeImobilizarItemEv_com_NFeGerargImobilizacao()
        {
            string g = dll.NFeGerargImobilizacao(1, 10.5, 3, 2, "UN");
            Assert.Contains("<uImobilizado>UN</uImobilizado>", g);
            Registrar(dll.NFeImobilizarItemEv, 2, "211130", "Imobilização de Item", g);
            // An empty key is refused.
            Assert.Equal("NFeImobilizarItemEv: a chave da NF-e está em branco, ou não possui 44 caracteres.", Recusar(dll.NFeImobilizarItemEv, g, ""));
        }

        [Fact]
        public void NFeSolicitarApropCredCombivelEv_com_NFeGerargConsumoComb()
        {
            string g = dll.NFeGerargConsumoComb(1, 10.5, 3, 2, "L");
            Assert.Contains("<qComb>2</qComb>", g);
            Registrar(dll.NFeSolicitarApropCredCombivelEv, 2, "211140", "Solicitação de Apropriação de Crédito de Combustível", g);
            // A sigla made only of spaces is refused like an empty one.
            Assert.StartsWith("NFeSolicitarApropCredCombustivelEv: a sigla do WS", Recusar(dll.NFeSolicitarApropCredCombivelEv, g, sigla: "  "));
        }

        [Fact]
        public void NFeSolicitarApropCredBensServAdquirenteEv_com_NFeGerargCredito()
        {
            string g = dll.NFeGerargCredito(1, 10.5, 3);
            // NFeGerargCredito takes no quantity or unit; the CBS credit of 3 is checked.
            Assert.Contains("<vCredCBS>3</vCredCBS>", g);
            Registrar(dll.NFeSolicitarApropCredBensServAdquirenteEv, 2, "211150", "Solicitação de Apropriação de Crédito para bens e serviços que dependem de atividade do adquirente", g);
            // Environment 0 is refused as well.
            Assert.Equal("NFeSolicitarApropCredBensServAdquirenteEv: o código de tipo de ambiente não é válida.", Recusar(dll.NFeSolicitarApropCredBensServAdquirenteEv, g, ambiente: 0));
        }

        [Fact]
        public void NFeManifestarPedTransCredIBSEv_e_CBSEv_registram_a_manifestacao()
        {
            // The same manifestation shape takes "1" for IBS and "0" for CBS, and both become
            // indAceitacao.
            Registrar(dll.NFeManifestarPedTransCredIBSEv, 2, "212110", "Manifestação sobre Pedido de Transferência de Crédito de IBS em Operações de Sucessão", "1", "<indAceitacao>1</indAceitacao>");
            Registrar(dll.NFeManifestarPedTransCredCBSEv, 2, "212120", "Manifestação sobre Pedido de Transferência de Crédito de CBS em Operações de Sucessão", "0", "<indAceitacao>0</indAceitacao>");
        }

        [Fact]
        public void NFeInformarNaoOcorrFornecPgtoAntecipadoEv_com_NFeGerargItemNaoFornecido()
        {
            string g = dll.NFeGerargItemNaoFornecido(1, 10.5, 3, 2, "UN");
            Assert.Contains("<qNaoFornecida>2</qNaoFornecida>", g);
            // This event is sent by the emitter, tpAutor 1.
            Registrar(dll.NFeInformarNaoOcorrFornecPgtoAntecipadoEv, 1, "112140", "Fornecimento não realizado com pagamento antecipado", g);
            Assert.Equal("NFeInformarNaoOcorrFornecPgtoAntecipadoEv: parâmetro 'versão' é obrigatório.", Recusar(dll.NFeInformarNaoOcorrFornecPgtoAntecipadoEv, g, versao: ""));
        }

        [Fact]
        public void NFeImportarALC_ZFMNaoConvertidaIsencaoEv_com_NFeGerargConsumoZFM()
        {
            string g = dll.NFeGerargConsumoZFM(1, 10.5, 3, 2, "UN");
            // The ZFM builder puts the quantity in qtde.
            Assert.Contains("<qtde>2</qtde>", g);
            Registrar(dll.NFeImportarALC_ZFMNaoConvertidaIsencaoEv, 1, "112120", "Importação em ALC/ZFM não convertida em isenção", g);
            // A 45-character key is refused.
            Assert.Equal("NFeImportarALC_ZFMNaoConvertidaIsencaoEv: a chave da NF-e está em branco, ou não possui 44 caracteres.",
                Recusar(dll.NFeImportarALC_ZFMNaoConvertidaIsencaoEv, g, chave + "0"));
        }

        // Cancels the event tpEventoAut with protocol nProtEvento (author: the recipient); gives cStat, nProt and the save status.
        private string Cancelar(string tpEventoAut, string nProtEvento, string arquivo, out int cStat, out string nProt, out int gravacao, out string msg, out string msgGravacao, string chaveNFe = null)
        {
            // The fifth argument is the author type: cStat goes in as 2 (the recipient) and comes
            // back as the status. In the same way, gravacao goes in as environment 2 and comes
            // back as the save status.
            gravacao = 2;
            cStat = 2;
            return dll.NFeCancelarEventoEv("SVRS", ref gravacao, Dados.Certificado, "1.00", ref cStat, Dados.CnpjDestinatario, "35", chaveNFe ?? chave, dh, 1, "App1.0", tpEventoAut, nProtEvento,
                arquivo, out msgGravacao, out nProt, out _, out _, out _, out msg, "", "", "", "");
        }

        [Fact]
        public void NFeCancelarEventoEv_cancela_um_evento_pelo_protocolo()
        {
            // Registers an imobilization first, so a real protocol exists to cancel.
            string protocolo = Registrar(dll.NFeImobilizarItemEv, 2, "211130", "Imobilização de Item", dll.NFeGerargImobilizacao(1, 10.5, 3, 2, "UN"));
            string arquivo = Path.Combine(pasta, "canc.xml");
            string xml = Cancelar("211130", protocolo, arquivo, out int cStat, out string nProt, out int gravacao, out _, out string msgGravacao);
            // Cancellation is event 110001, sent by the recipient, carrying the cancelled type and
            // protocol in detEvento.
            Conferir(xml, cStat, nProt, gravacao, msgGravacao, arquivo, 2, "110001", "Cancelamento de Evento", "<tpEventoAut>211130</tpEventoAut><nProtEvento>" + protocolo + "</nProtEvento>");

            // A 43-character key with an empty path is refused before sending: empty result and
            // cStat 0.
            Assert.Equal("", Cancelar("211130", protocolo, "", out cStat, out _, out _, out string msg, out _, chave.Substring(1)));
            Assert.Equal(0, cStat);
            Assert.Equal("NFeCancelarEventoEv: a chave da NF-e está em branco, ou não possui 44 caracteres.", msg);
        }

        [Fact]
        public void NFeCancelarEventoEv_com_protocolo_ou_tipo_errado_e_recusado()
        {
            string protocolo = Registrar(dll.NFeAceitarDebitoEv, 2, "211128", "Aceite de débito na apuração por emissão de nota de crédito", "1", "<indAceitacao>1</indAceitacao>");
            // errado changes only the last protocol digit, wrapping '9' to '0'. The two cases pair
            // the wrong protocol with the right type, and the right protocol with the wrong type
            // (211130 instead of the registered 211128).
            string arquivo = Path.Combine(pasta, "canc.xml"), errado = protocolo.Substring(0, 14) + (protocolo[14] == '9' ? '0' : (char)(protocolo[14] + 1));
            foreach (string[] caso in new[] { new[] { "211128", errado }, new[] { "211130", protocolo } })
            {
                Assert.Equal("", Cancelar(caso[0], caso[1], arquivo, out int cStat, out string nProt, out int gravacao, out string msg, out string msgGravacao));
                // Both are rejected by the service with 650. They return no XML, protocol or save
                // message, and write no file.
                Assert.Equal(650, cStat);
                Assert.StartsWith("Rejeição: Evento a ser cancelado não localizado para a NF-e", msg);
                Assert.Equal("", nProt + msgGravacao);
                Assert.False(File.Exists(arquivo));
            }
        }

        [Fact]
        public void NFeAtualizarDtPrevEntregaEV_registra_a_nova_data()
        {
            string arquivo = Path.Combine(pasta, "prev.xml");
            // This call takes the environment by value and gives cStat and then the save status as
            // outputs. No save message is read here, so Conferir receives the expected text
            // directly.
            string xml = dll.NFeAtualizarDtPrevEntregaEV("SVRS", 2, Dados.Certificado, "1.00", 1, Dados.CnpjEmitente, "35", chave, dh, 1, "App1.0", "2026-12-20", arquivo, out string nProt,
                out _, out _, out _, out int cStat, out int gravacao, out _, "", "", "", "");
            Conferir(xml, cStat, nProt, gravacao, "Arquivo salvo com sucesso.", arquivo, 1, "112150", "Atualização da Data de Previsão de Entrega", "<dPrevEntrega>2026-12-20</dPrevEntrega>");

            // Environment 3 is refused.
            Assert.Equal("", dll.NFeAtualizarDtPrevEntregaEV("SVRS", 3, Dados.Certificado, "1.00", 1, Dados.CnpjEmitente, "35", chave, dh, 2, "App1.0", "2026-12-20", arquivo, out nProt,
                out _, out _, out _, out cStat, out gravacao, out string msg, "", "", "", ""));
            Assert.Equal("NFeAtualizarDtPrevEntregaEV: o código de tipo de ambiente não é válida.", msg);
        }

        [Fact]
        public void IndAceitacao_invalido_e_recusado_com_qualquer_caminho()
        {
            // Invalid indicators "2", " 1" with a leading space, and "S" are refused with the same
            // text whatever the path: a plain name, one in a missing folder, a non-.xml name or
            // empty.
            string mensagem = " o indicador de concordância não é válida. Informe 0-Não aceite ou 1-Aceite.";
            foreach (string arquivo in new[] { "aceite.xml", "nao-existe/aceite.xml", "aceite.txt", "" })
            {
                Assert.Equal("NFeAceitarDebitoEv:" + mensagem, Recusar(dll.NFeAceitarDebitoEv, "2", arquivo: arquivo));
                Assert.Equal("NFeManifestarPedTransCredIBSEv:" + mensagem, Recusar(dll.NFeManifestarPedTransCredIBSEv, " 1", arquivo: arquivo));
                Assert.Equal("NFeManifestarPedTransCredCBSEv:" + mensagem, Recusar(dll.NFeManifestarPedTransCredCBSEv, "S", arquivo: arquivo));
            }
        }

        [Fact]
        public void Caminho_em_pasta_inexistente_envia_e_informa_a_falha_da_gravacao()
        {
            // A save path in a missing folder does not stop the event. It is registered (135, with
            // nProt in the XML), but ambiente returns -1, a save message is given and no file
            // exists.
            int ambiente = 2;
            string arquivo = Path.Combine(pasta, "nao-existe", "comb.xml");
            string xml = dll.NFeSolicitarApropCredCombivelEv("SVRS", ref ambiente, Dados.Certificado, "1.00", 2, Dados.CnpjDestinatario, "35", chave, dh, 1, "App1.0",
                dll.NFeGerargConsumoComb(1, 10.5, 3, 2, "L"), arquivo, out string msgGravacao, out string nProt, out _, out _, out _, out int cStat, out _, "", "", "", "");
            Assert.Equal(135, cStat);
            Assert.Contains("<nProt>" + nProt + "</nProt>", xml);
            Assert.Equal(-1, ambiente);
            Assert.NotEqual("", msgGravacao);
            Assert.False(File.Exists(arquivo));
        }
    }
}
