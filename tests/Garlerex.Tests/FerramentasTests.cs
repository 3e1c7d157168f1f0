/*
 * Checks four helpers on their own: CNPJ check digits through NFeDLL, version data read from the
 * library's own assembly file, tag lookup by parent in ManipulaXML, and the licence rule for
 * ambiente 2 versus ambiente 1.
 */
using System.IO;
using NFe_DLL.Dll;
using NFeGarlerex.Ferramentas;
using Xunit;

namespace Garlerex.Tests
{
    public class FerramentasTests
    {
        [Fact]
        public void ValidarCNPJ_confere_os_digitos_tambem_do_cnpj_alfanumerico()
        {
            INFeDLL dll = new NFeDLL();
            Assert.True(dll.ValidarCNPJ("11.222.333/0001-81"));
            // Only the final check digit changes from 1 to 2 against the line above, so this
            // isolates the digit check; the dots, slash and dash are accepted in the input.
            Assert.False(dll.ValidarCNPJ("11.222.333/0001-82"));
            Assert.True(dll.ValidarCNPJ("12ABC34501DE35"));
        }

        [Fact]
        public void PegarInfoArquivo_le_a_dll_e_avisa_arquivo_ausente()
        {
            INFeDLL dll = new NFeDLL();
            string arquivo = typeof(NFeDLL).Assembly.Location;
            // Pins the file under test to Garlerex.dll, the assembly that holds NFeDLL, so the
            // success path reads a file that exists.
            Assert.EndsWith("Garlerex.dll", arquivo);
            Assert.True(dll.PegarInfoArquivo(ref arquivo, out string versao, out string data, out string alteracao, out string msg));
            Assert.Equal("Consulta realizada com sucesso.", msg);
            Assert.NotEqual("", data);

            // Nothing in this test writes naoexiste.dll, so the lookup must fail; only the message
            // prefix is fixed.
            string ausente = Path.Combine(Dados.NovaPasta(), "naoexiste.dll");
            Assert.False(dll.PegarInfoArquivo(ref ausente, out versao, out data, out alteracao, out msg));
            Assert.StartsWith("Arquivo não localizado.", msg);
        }

        [Fact]
        public void BuscaConteudoTag_passa_pela_tag_vazia_de_outro_pai()
        {
            // The empty <CNPJ/> under dest comes first in document order; the expected value shows
            // that the search skips it and returns the CNPJ whose parent is emit.
            Assert.Equal(Dados.CnpjEmitente, ManipulaXML.BuscaConteudoTag("<NFe><dest><CNPJ/></dest><emit><CNPJ>" + Dados.CnpjEmitente + "</CNPJ></emit></NFe>", "CNPJ", "emit"));
        }

        [Fact]
        public void Licenca_passa_em_homologacao_e_recusa_producao_sem_servico()
        {
            // Ambiente 2 with an empty key passes with cStat 0; with ambiente 1 and any key, the
            // next call must fail with -99.
            Assert.True(ValidaLicenca.ValidarLicenca("", 2, ValidaLicenca.Produto.NFeLibrary, out string msg, out int cStat, true, Dados.CnpjEmitente));
            Assert.Equal(0, cStat);

            Assert.False(ValidaLicenca.ValidarLicenca("CHAVE-QUALQUER", 1, ValidaLicenca.Produto.NFeLibrary, out msg, out cStat, true, Dados.CnpjEmitente));
            Assert.Equal(-99, cStat);
            Assert.StartsWith("Erro ao consultar a licença.", msg);
        }
    }
}
