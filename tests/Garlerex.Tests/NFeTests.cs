/*
 * Runs the NF-e calls of NFeDLL for SP in ambiente 2 and checks cStat, messages and the XML files
 * they write. A typical path builds a note with Dados.NovaNFe and sends it with NFeEnviar,
 * synchronous by default or asynchronous with a recibo for NFeBuscarLoteV3. The authorized note
 * then feeds ConsultarNFe, ConsultarCadastro, InutilizarNroNF and CriarProcNFe. Several checks
 * depend on an earlier call in the same test: the duplicate, the cadastro and the used-number
 * cases all need a note authorized first.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using NFe_DLL.Dll;
using Xunit;

namespace Garlerex.Tests
{
    public class NFeTests
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, so this NFeDLL is not shared between
        /// tests.
        /// </summary>
        private readonly INFeDLL dll = new NFeDLL();

        /// <summary>
        /// Returns only cStat and passes retorno and msg out; assincrono false gives the
        /// synchronous path, and autorizado names the file for the nfeProc.
        /// </summary>
        private int Enviar(string arquivo, string autorizado, out string retorno, out string msg, bool assincrono = false)
        {
            retorno = dll.NFeEnviar("SP", arquivo, "4.00", out _, out _, out int cStat, out msg, out _, out _, out _, "", "", "", "", autorizado, Dados.Certificado, assincrono);
            return cStat;
        }

        /// <summary>
        /// Builds the Param XML that InutilizarNroNF takes by ref and rewrites with its result, so
        /// the returned string is the reply that callers search for cStat; aposDeclaracao goes
        /// between the XML declaration and &lt;Param&gt;, which lets a test put a newline there.
        /// </summary>
        private string Inutilizar(string pasta, string serie, long inicio, long fim, string aposDeclaracao = "")
        {
            string parametros = "<?xml version=\"1.0\" encoding=\"utf-8\"?>" + aposDeclaracao + "<Param><siglaWS>SP</siglaWS><tipoAmbiente>2</tipoAmbiente><nomeCertificado>" + Dados.Certificado
                + "</nomeCertificado><cdEstado>35</cdEstado><ano>26</ano><cnpj>" + Dados.CnpjEmitente + "</cnpj><modelo>55</modelo><serie>" + serie + "</serie><nrNFIni>" + inicio
                + "</nrNFIni><nrNFFim>" + fim + "</nrNFFim><justificativa>Falha na sequencia de numeracao</justificativa><diretorioXML>" + pasta + "/</diretorioXML><versao>4.00</versao></Param>";
            Assert.True(dll.InutilizarNroNF(ref parametros));
            return parametros;
        }

        [Fact]
        public void NFeEnviar_sincrono_grava_o_nfeProc_no_autorizado_e_na_entrada()
        {
            string pasta = Dados.NovaPasta(), arquivo = Dados.NovaNFe(pasta, out string chave), autorizado = Path.Combine(pasta, "aut.xml");
            string retorno = dll.NFeEnviar("SP", arquivo, "4.00", out string dados, out _, out int cStat, out string msg, out _, out string dh, out string tMed, "", "", "", "", autorizado, Dados.Certificado);

            Assert.Equal(100, cStat);
            Assert.Equal("Autorizado o uso da NF-e", msg);
            // indSinc 1 in the sent message marks the synchronous request made by the default
            // call.
            Assert.Contains("<indSinc>1</indSinc>", dados);
            Assert.Equal(retorno, File.ReadAllText(autorizado));
            Assert.StartsWith("<?xml version=\"1.0\" encoding=\"UTF-8\"?><nfeProc", retorno);
            // dh is escaped so its characters match literally; nProt must be 135, then the
            // two-digit current year, then ten digits.
            Assert.Matches("<chNFe>" + chave + "</chNFe><dhRecbto>" + Regex.Escape(dh) + "</dhRecbto><nProt>135" + DateTime.Now.ToString("yy") + @"\d{10}</nProt>", retorno);
            Assert.Equal(retorno, tMed);
            // Besides aut.xml and tMed, the input file itself is overwritten with the nfeProc.
            Assert.Equal(retorno, File.ReadAllText(arquivo));
            Assert.Contains("<Signature", Dados.NFeDoProc(retorno));

            // An empty sArquivoAutorizado makes NFeEnviar return the word Erro, and the message
            // shows the empty value between the parentheses.
            Enviar(arquivo, "", out retorno, out msg);
            Assert.Equal("Erro", retorno);
            Assert.Equal("NFeEnviar: o caminho informado no parâmetro 'sArquivoAutorizado' não é válido! ()", msg);
        }

        [Fact]
        public void NFeEnviar_assincrono_da_o_recibo_que_NFeBuscarLoteV3_confere()
        {
            string pasta = Dados.NovaPasta(), arquivo = Dados.NovaNFe(pasta, out string chave);
            // In asynchronous mode the call returns the signed NF-e, writes it over the input file
            // and gives cStat 103 and a 15-digit recibo starting with 35; no nfeProc is written to
            // aut.xml yet.
            string assinada = dll.NFeEnviar("SP", arquivo, "4.00", out _, out _, out int cStat, out _, out string recibo, out _, out _, "", "", "", "", Path.Combine(pasta, "aut.xml"), Dados.Certificado, true);
            Assert.Equal(103, cStat);
            Assert.Matches(@"^35\d{13}$", recibo);
            Assert.Equal(assinada, File.ReadAllText(arquivo));
            Assert.False(File.Exists(Path.Combine(pasta, "aut.xml")));

            // The last argument is the signed file; the reply must carry digVal equal to that
            // file's DigestValue, next to cStat 100.
            string retorno = dll.NFeBuscarLoteV3("SP", 2, Dados.Certificado, "4.00", out string dados, out cStat, out _, recibo, out _, out _, "", "", "", arquivo);
            Assert.Equal(104, cStat);
            Assert.Contains("<nRec>" + recibo + "</nRec>", dados);
            string digest = Regex.Match(assinada, "<DigestValue>(.*?)</DigestValue>").Groups[1].Value;
            Assert.Contains("<chNFe>" + chave + "</chNFe>", retorno);
            Assert.Contains("<digVal>" + digest + "</digVal><cStat>100</cStat>", retorno);

            // With the digest in the file changed to AAAA, the lookup returns an empty string and
            // cStat -98 instead of the protocol.
            File.WriteAllText(arquivo, assinada.Replace(digest, "AAAA"));
            Assert.Equal("", dll.NFeBuscarLoteV3("SP", 2, Dados.Certificado, "4.00", out _, out cStat, out string msg, recibo, out _, out _, "", "", "", arquivo));
            Assert.Equal(-98, cStat);

            // A well-formed recibo that was never issued gives 106, with the reason in the reply.
            retorno = dll.NFeBuscarLoteV3("SP", 2, Dados.Certificado, "4.00", out _, out cStat, out msg, "350000000000000", out _, out _, "", "", "", arquivo);
            Assert.Equal(106, cStat);
            Assert.Contains("<cStat>106</cStat><xMotivo>Lote não localizado</xMotivo>", retorno);
        }

        [Fact]
        public void Autorizador_recusa_assinatura_alterada_digito_errado_e_duplicidade()
        {
            string pasta = Dados.NovaPasta(), autorizado = Path.Combine(pasta, "aut.xml");
            string primeira = Dados.NovaNFe(pasta, out _);
            Assert.Equal(100, Enviar(primeira, autorizado, out string proc, out _));
            // The input is replaced by the NF-e taken back out of the nfeProc, so the resend is
            // the same signed note and must hit the duplicate check (204), with no dup.xml
            // written.
            File.WriteAllText(primeira, Dados.NFeDoProc(proc));

            Assert.Equal(204, Enviar(primeira, Path.Combine(pasta, "dup.xml"), out string retorno, out string msg));
            Assert.Equal("", retorno);
            Assert.StartsWith("Rejeição: Duplicidade de NF-e [nRec:", msg);
            Assert.False(File.Exists(Path.Combine(pasta, "dup.xml")));

            string alterada = Path.Combine(pasta, "alterada.xml");
            // Changing vNF after signing keeps the old signature, so the authorizer answers 297.
            File.WriteAllText(alterada, File.ReadAllText(primeira).Replace("<vNF>25.00</vNF>", "<vNF>26.00</vNF>"));
            Assert.Equal(297, Enviar(alterada, Path.Combine(pasta, "x.xml"), out retorno, out msg));
            Assert.Equal("Rejeição: Assinatura difere do calculado", msg);

            // The last character of the 44-character key is bumped by one, with 9 wrapping to 0
            // (…5 becomes …6), and every copy of the key in the file is replaced, so only the
            // check digit is wrong and 236 is expected.
            string arquivo = Dados.NovaNFe(pasta, out string chave), errada = chave.Substring(0, 43) + (chave[43] == '9' ? '0' : (char)(chave[43] + 1));
            File.WriteAllText(arquivo, File.ReadAllText(arquivo).Replace(chave, errada));
            Assert.Equal(236, Enviar(arquivo, Path.Combine(pasta, "x.xml"), out retorno, out msg));
            Assert.Equal("", retorno);
        }

        [Fact]
        public void ConsultarNFe_responde_100_217_e_252()
        {
            Dados.NFeAutorizada(Dados.NovaPasta(), out string chave);
            Assert.True(dll.ConsultarNFe("SP", 2, Dados.Certificado, "4.00", out int cStat, out string dados, out string retorno, out _, chave, "", "", ""));
            Assert.Equal(100, cStat);
            Assert.Contains("<chNFe>" + chave + "</chNFe></consSitNFe>", dados);
            Assert.Contains("<protNFe", retorno);

            // This gives 43 characters; Dados.DigitoChave supplies the 44th, so the expected 217
            // comes from the note being unknown rather than from a bad digit.
            string desconhecida = "3526121122233300018155001999999999" + "199999999";
            dll.ConsultarNFe("SP", 2, Dados.Certificado, "4.00", out cStat, out _, out _, out string msg, desconhecida + Dados.DigitoChave(desconhecida), "", "", "");
            Assert.Equal(217, cStat);
            Assert.Equal("Rejeição: NF-e não consta na base de dados da SEFAZ", msg);

            // The same authorized key asked in ambiente 1 instead of 2 gives 252.
            dll.ConsultarNFe("SP", 1, Dados.Certificado, "4.00", out cStat, out _, out _, out _, chave, "", "", "");
            Assert.Equal(252, cStat);
        }

        [Fact]
        public void ConsultarStatus_responde_107_para_a_UF()
        {
            Assert.True(dll.ConsultarStatus("SVRS", "RS", 2, Dados.Certificado, "4.00", out int cStat, out string dados, out string retorno, out string msg, "", "", ""));
            Assert.Equal(107, cStat);
            Assert.Equal("Serviço em Operação", msg);
            Assert.Contains("<cUF>43</cUF>", dados);
            Assert.Contains("<tMed>1</tMed>", retorno);
        }

        [Fact]
        public void ConsultarCadastro_conhece_os_emitentes_autorizados()
        {
            // A note is authorized first so that its emitter is known to ConsultarCadastro; the
            // punctuated CNPJ in the call below is accepted.
            Dados.NFeAutorizada(Dados.NovaPasta(), out _);
            Assert.True(dll.ConsultarCadastro("SP", 2, 1, "11.222.333/0001-81", Dados.Certificado, "2.00", out int cStat, out _, out string retorno, out _, "", "", ""));
            Assert.Equal(111, cStat);
            Assert.Contains("<infCad><IE>111222333444</IE><CNPJ>" + Dados.CnpjEmitente + "</CNPJ><UF>SP</UF><cSit>1</cSit>", retorno);
            Assert.Contains("<xNome>EMPRESA TESTE LTDA</xNome>", retorno);

            // Type 0 queries by IE instead, using the IE the previous reply returned; the
            // destinatário's CNPJ, which is no emitter here, gives 259.
            dll.ConsultarCadastro("SP", 2, 0, "111222333444", Dados.Certificado, "2.00", out cStat, out _, out _, out _, "", "", "");
            Assert.Equal(111, cStat);
            dll.ConsultarCadastro("SP", 2, 1, Dados.CnpjDestinatario, Dados.Certificado, "2.00", out cStat, out _, out _, out _, "", "", "");
            Assert.Equal(259, cStat);
        }

        [Fact]
        public void InutilizarNroNF_grava_o_procInutNFe_e_recusa_faixa_inutilizada_ou_usada()
        {
            string pasta = Dados.NovaPasta();
            string parametros = Inutilizar(pasta, "9", 100, 109);
            Assert.Contains("<cStat>102</cStat>", parametros);
            Assert.Contains("<statusGravacao>0</statusGravacao>", parametros);
            // The file name joins ano, CNPJ, modelo, the unpadded serie and both ends padded to
            // nine digits: 26 + CNPJ + 55 + 9 + 000000100 + 000000109 + -inu.xml.
            string procInut = File.ReadAllText(Path.Combine(pasta, "26" + Dados.CnpjEmitente + "559000000100000000109-inu.xml"));
            Assert.StartsWith("<?xml version=\"1.0\" encoding=\"UTF-8\"?><procInutNFe versao=\"4.00\"", procInut);
            // The Id puts cdEstado 35 in front and pads the serie to three digits, 009.
            Assert.Contains("<infInut Id=\"ID3526" + Dados.CnpjEmitente + "55009000000100000000109\">", procInut);
            Assert.Matches(@"<cStat>102</cStat>.*<nProt>135\d{12}</nProt></infInut></retInutNFe></procInutNFe>$", procInut);

            // 105 to 120 overlaps the 100 to 109 range just used, so 256 is expected; the next
            // call shows that a disjoint range still passes with a newline after the XML
            // declaration.
            Assert.Contains("<cStat>256</cStat>", Inutilizar(pasta, "9", 105, 120));
            Assert.Contains("<cStat>102</cStat>", Inutilizar(pasta, "9", 200, 209, "\n"));
            Dados.NFeAutorizada(pasta, out string chave);
            // Characters 25 to 33 of the key are the note's number, which is then refused with 241
            // as a range to void in serie 1.
            long numero = long.Parse(chave.Substring(25, 9));
            Assert.Contains("<cStat>241</cStat>", Inutilizar(pasta, "1", numero, numero));
        }

        [Fact]
        public void CriarProcNFe_monta_o_nfeProc_da_NFe_autorizada()
        {
            string pasta = Dados.NovaPasta(), nfeProc = Dados.NFeAutorizada(pasta, out _), assinada = Path.Combine(pasta, "assinada.xml");
            string proc = Path.Combine(pasta, "proc.xml");
            File.WriteAllText(assinada, Dados.NFeDoProc(File.ReadAllText(nfeProc)));
            // cStat 6201 and gravacao 0 come with a proc.xml equal, as a string, both to the
            // nfeProc from the authorization and to retorno, which carries the returned protocolo
            // as nProt.
            Assert.True(dll.CriarProcNFe(assinada, out string protocolo, out _, out int cStat, Dados.Certificado, out _, out _, out int gravacao, "", "", "", proc, "", out string retorno));
            Assert.Equal(6201, cStat);
            Assert.Equal(0, gravacao);
            Assert.Equal(File.ReadAllText(nfeProc), File.ReadAllText(proc));
            Assert.Equal(retorno, File.ReadAllText(proc));
            Assert.Contains("<nProt>" + protocolo + "</nProt>", retorno);

            string semUF = Path.Combine(pasta, "semuf.xml");
            // Removing <UF>SP</UF> before the CEP leaves the emitter with no UF, which the call
            // reports in its message.
            File.WriteAllText(semUF, File.ReadAllText(assinada).Replace("<UF>SP</UF><CEP>01001000", "<CEP>01001000"));
            Assert.False(dll.CriarProcNFe(semUF, out _, out _, out cStat, Dados.Certificado, out string msg, out _, out _, "", "", "", proc, "", out _));
            Assert.Equal("NFeCriaProcNFe: Não foi possível localizar a UF do emitente no arquivo!", msg);
        }
    }
}
