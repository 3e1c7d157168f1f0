/*
 * Drives the GNRE calls of NFeDLL in ambiente 2: lotes are written as TLote_GNRE 2.00 files, sent
 * with EnviarGNRE for a recibo, and that recibo is then read back with BuscarGNRE, whose text
 * output has one line per guia. Rejected lotes, an unknown recibo and UF or receita lookups
 * through ConsultarConfigGNRE are checked by cStat and message. Calls that get a reply return true
 * even when the reply is a rejection; in these tests the false returns come from the licence check
 * in ambiente 1.
 */
using System.IO;
using System.Linq;
using NFe_DLL.Dll;
using Xunit;

namespace Garlerex.Tests
{
    public class GnreTests
    {
        /// <summary>A TLote_GNRE 2.00 file, one guia per "UF|receita|valor".</summary>
        private static string NovoLote(params string[] guias)
        {
            // Each guia string is split on '|' into UF, receita and valor, and the valor fills
            // both the item and valorGNRE; an empty segment gives an empty element, which the
            // rejection test uses, while a string with fewer than two '|' would throw on the
            // index.
            string xml = "<TLote_GNRE xmlns=\"http://www.gnre.pe.gov.br\" versao=\"2.00\"><guias>" + string.Concat(guias.Select(g => g.Split('|')).Select(g =>
                "<TDadosGNRE versao=\"2.00\"><ufFavorecida>" + g[0] + "</ufFavorecida><tipoGnre>0</tipoGnre><contribuinteEmitente><identificacao><CNPJ>" + Dados.CnpjEmitente +
                "</CNPJ></identificacao></contribuinteEmitente><itensGNRE><item><receita>" + g[1] + "</receita><valor tipo=\"11\">" + g[2] +
                "</valor></item></itensGNRE><valorGNRE>" + g[2] + "</valorGNRE></TDadosGNRE>")) + "</guias></TLote_GNRE>";
            // The path of the written file is what EnviarGNRE takes as the lote.
            string arquivo = Path.Combine(Dados.NovaPasta(), "lote.xml");
            File.WriteAllText(arquivo, xml);
            return arquivo;
        }

        /// <summary>
        /// Asserts a true return before handing back cStat, so callers can check rejections such as
        /// 101 that still come back as true; version 2.00 matches the versao the lote files carry.
        /// </summary>
        private static int Enviar(string lote, out string nroRecibo, out string msg)
        {
            INFeDLL dll = new NFeDLL();
            Assert.True(dll.EnviarGNRE(2, Dados.Certificado, lote, "2.00", "", out _, out _, out msg, out int cStat, out nroRecibo, out _, out _, "", "", ""));
            return cStat;
        }

        [Fact]
        public void EnviarGNRE_recebe_o_lote_e_da_recibo()
        {
            INFeDLL dll = new NFeDLL();
            Assert.True(dll.EnviarGNRE(2, Dados.Certificado, NovoLote("SP|100099|150.00", "MG|100048|20.5"), "2.00", "", out string msgDados, out string msgRetWS,
                out string msg, out int cStat, out string nroRecibo, out string dhRecibo, out string tEstProc, "", "", ""));
            Assert.Equal(100, cStat);
            Assert.Equal("Lote recebido com sucesso", msg);
            // The recibo is exactly ten digits and dhRecibo has the form yyyy-MM-dd HH:mm:ss.
            Assert.Matches("^\\d{10}$", nroRecibo);
            Assert.Matches("^\\d{4}-\\d\\d-\\d\\d \\d\\d:\\d\\d:\\d\\d$", dhRecibo);
            Assert.Equal("0", tEstProc);
            Assert.Contains("<TLote_GNRE", msgDados);
            // msgDados holds the sent lote and msgRetWS the reply, which repeats the recibo as
            // <numero>.
            Assert.Contains("<numero>" + nroRecibo + "</numero>", msgRetWS);
        }

        [Fact]
        public void BuscarGNRE_grava_o_resultado_do_lote_uma_guia_por_linha()
        {
            Assert.Equal(100, Enviar(NovoLote("SP|100099|150.00", "RJ|100048|20.5"), out string nroRecibo, out _));
            INFeDLL dll = new NFeDLL();
            string arquivo = Path.Combine(Dados.NovaPasta(), "ret.xml");
            // The last argument names a file that receives the raw reply; the assert further down
            // compares it with msgRetWS.
            Assert.True(dll.BuscarGNRE(2, Dados.Certificado, "2.00", "", out string msgDados, out string msgRetWS, out string texto, nroRecibo,
                out int cStat, out string msg, "", "", "", "", arquivo));
            Assert.Equal(402, cStat);
            Assert.Equal("Lote processado", msg);
            Assert.Contains("<numeroRecibo>" + nroRecibo + "</numeroRecibo>", msgDados);
            // Lines are split on '\n' and stripped of '\r', so the check holds with either line
            // ending.
            string[] linhas = texto.Split('\n').Select(l => l.TrimEnd('\r')).ToArray();
            Assert.Equal(2, linhas.Length);
            // Each line is guia index, UF, receita and valor with two decimals, then a 16-digit
            // number; for the accepted SP guia that gives 0|SP|100099|150.00| followed by the
            // number.
            Assert.Matches("^0\\|SP\\|100099\\|150\\.00\\|\\d{16}$", linhas[0]);
            // The RJ guia with receita 100048 ends in an empty field instead of the number, and
            // its 20.5 comes back as 20.50.
            Assert.Equal("1|RJ|100048|20.50|", linhas[1]);
            Assert.Equal(msgRetWS, File.ReadAllText(arquivo));
            Assert.Contains("<descricao>Receita 100048 não configurada para a UF RJ</descricao>", msgRetWS);

            // the control numbers run on: a later batch gets the next ones
            Enviar(NovoLote("SP|100102|1.00"), out string outroRecibo, out _);
            // Field 4 of the first line is that guia's 16-digit number; compared as long, the
            // later lote's number must be the larger.
            dll.BuscarGNRE(2, Dados.Certificado, "2.00", "", out _, out _, out string outroTexto, outroRecibo, out cStat, out msg, "", "", "", "");
            Assert.True(long.Parse(outroTexto.Split('|')[4]) > long.Parse(linhas[0].Split('|')[4]));
        }

        [Fact]
        public void BuscarGNRE_recusa_recibo_desconhecido()
        {
            INFeDLL dll = new NFeDLL();
            // An unknown recibo still returns true; the failure shows in cStat 405, an empty texto
            // and a TResultLote_GNRE reply.
            Assert.True(dll.BuscarGNRE(2, Dados.Certificado, "2.00", "", out _, out string msgRetWS, out string texto, "9999999999",
                out int cStat, out string msg, "", "", "", ""));
            Assert.Equal(405, cStat);
            Assert.Equal("Recibo não localizado: 9999999999", msg);
            Assert.Equal("", texto);
            Assert.StartsWith("<TResultLote_GNRE", msgRetWS);
        }

        [Fact]
        public void EnviarGNRE_rejeita_lote_invalido_e_certificado_ausente()
        {
            string pasta = Dados.NovaPasta();
            // This lote has an empty <guias/> and no namespace; it is the fourth case below.
            File.WriteAllText(Path.Combine(pasta, "sem-guia.xml"), "<TLote_GNRE versao=\"2.00\"><guias/><identificacao><CNPJ>1</CNPJ></identificacao></TLote_GNRE>");
            // The three NovoLote cases leave out valor, UF and receita in turn; each of the four
            // must be refused with 101, a "Lote rejeitado: " message and no recibo.
            foreach (string lote in new[] { NovoLote("SP|100099|"), NovoLote("|100099|1.00"), NovoLote("SP||1.00"), Path.Combine(pasta, "sem-guia.xml") })
            {
                Assert.Equal(101, Enviar(lote, out string nroRecibo, out string msg));
                Assert.StartsWith("Lote rejeitado: ", msg);
                Assert.Equal("", nroRecibo);
            }

            INFeDLL dll = new NFeDLL();
            // The lote file says 2.00 but 1.00 is passed, so the mismatch message names the
            // informed version.
            Assert.True(dll.EnviarGNRE(2, Dados.Certificado, NovoLote("SP|100099|1.00"), "1.00", "", out _, out _, out string m, out int cStat, out _, out _, out _, "", "", ""));
            Assert.Equal("Lote rejeitado: a versão do lote difere da versão informada (1.00).", m);
            // The certificate string points at nada.pfx, which this test never writes, so the call
            // returns true with cStat 5403 and no recibo.
            Assert.True(dll.EnviarGNRE(2, "ARQUIVO|" + Path.Combine(pasta, "nada.pfx") + "|1", NovoLote("SP|100099|1.00"), "2.00", "", out _, out _, out m, out cStat, out string recibo, out _, out _, "", "", ""));
            Assert.Equal(5403, cStat);
            Assert.Equal("", recibo);
        }

        [Fact]
        public void ConsultarConfigGNRE_grava_a_configuracao_da_UF()
        {
            INFeDLL dll = new NFeDLL();
            string arquivo = Path.Combine(Dados.NovaPasta(), "config.xml");
            // The final argument receives the reply, which must equal msgRetWS; the request
            // carries the uf and receita sent.
            Assert.True(dll.ConsultarConfigGNRE(2, Dados.Certificado, "1.00", "", out string msgDados, out string msgRetWS, "SP", "100099", out int cStat, out string msg, "", "", "", arquivo));
            Assert.Equal(450, cStat);
            Assert.Contains("<uf>SP</uf><receita>100099</receita>", msgDados);
            Assert.Contains("<receita codigo=\"100099\" descricao=\"ICMS Substituição Tributária por Operação\"><exigeDocumentoOrigem>S</exigeDocumentoOrigem>", msgRetWS);
            Assert.Equal(msgRetWS, File.ReadAllText(arquivo));
        }

        [Fact]
        public void ConsultarConfigGNRE_UF_ou_receita_sem_configuracao()
        {
            INFeDLL dll = new NFeDLL();
            // AM has no configuration, so 451 comes back with no <receitas> block; SP is known but
            // not with receita 100048, which gives 452.
            Assert.True(dll.ConsultarConfigGNRE(2, Dados.Certificado, "1.00", "", out _, out string msgRetWS, "AM", "100099", out int cStat, out string msg, "", "", ""));
            Assert.Equal(451, cStat);
            Assert.Equal("UF sem configuração no portal: AM", msg);
            Assert.DoesNotContain("<receitas>", msgRetWS);
            Assert.True(dll.ConsultarConfigGNRE(2, Dados.Certificado, "1.00", "", out _, out msgRetWS, "SP", "100048", out cStat, out msg, "", "", ""));
            Assert.Equal(452, cStat);
            Assert.Equal("Receita 100048 não configurada para a UF SP", msg);
        }

        [Fact]
        public void Ambiente_1_recusado_pela_licenca()
        {
            INFeDLL dll = new NFeDLL();
            // Ambiente 1 needs a licence: with no key, EnviarGNRE and BuscarGNRE both fail with
            // -99 and the key message; once ConsultarConfigGNRE gets the key CHAVE, the missing
            // licensee CNPJ/CPF is reported instead.
            Assert.False(dll.EnviarGNRE(1, Dados.Certificado, NovoLote("SP|100099|1.00"), "2.00", "", out _, out _, out string msg, out int cStat, out _, out _, out _, "", "", ""));
            Assert.Equal(-99, cStat);
            Assert.Equal("a chave da licença não foi informada.", msg);
            Assert.False(dll.BuscarGNRE(1, Dados.Certificado, "2.00", "", out _, out _, out _, "1", out cStat, out msg, "", "", "", Dados.CnpjEmitente));
            Assert.Equal(-99, cStat);
            Assert.Equal("a chave da licença não foi informada.", msg);
            Assert.False(dll.ConsultarConfigGNRE(1, Dados.Certificado, "1.00", "CHAVE", out _, out _, "SP", "100099", out cStat, out msg, "", "", ""));
            Assert.Equal(-99, cStat);
            Assert.Equal("o CNPJ/CPF do licenciado não é válido ou não foi informado.", msg);
        }
    }
}
