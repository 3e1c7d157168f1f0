using System;
using System.IO;
using System.Text.RegularExpressions;
using NFe_DLL.Dll;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Garlerex.Tests
{
    /// <summary>Test data shared by the tests: the test certificate, the test NF-e and scratch folders.</summary>
    internal static class Dados
    {
        internal static readonly string Pasta = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");
        internal static readonly string Pfx = Path.Combine(Pasta, "certificado-teste.pfx");
        internal static readonly string Certificado = "ARQUIVO|" + Pfx + "|1234";
        internal const string CnpjEmitente = "11222333000181";
        internal const string CnpjDestinatario = "11444777000161";

        private static int numero = Environment.TickCount & 0xFFFFF;

        /// <summary>A new empty folder for one test.</summary>
        internal static string NovaPasta()
        {
            string pasta = Path.Combine(Path.GetTempPath(), "garlerex-testes", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(pasta);
            return pasta;
        }

        /// <summary>Writes the test NF-e with a number of its own (and its access key) into pasta.</summary>
        internal static string NovaNFe(string pasta, out string chave, string modelo = "55")
        {
            int nNF = ++numero;
            string xml = File.ReadAllText(Path.Combine(Pasta, "nfe-teste.xml"));
            string k43 = "352612" + CnpjEmitente + modelo + "001" + nNF.ToString("D9") + "1" + nNF.ToString("D8");
            chave = k43 + DigitoChave(k43);
            xml = Regex.Replace(xml, "Id=\"NFe\\d{44}\"", "Id=\"NFe" + chave + "\"");
            xml = xml.Replace("<cNF>00000001</cNF>", "<cNF>" + nNF.ToString("D8") + "</cNF>")
                     .Replace("<mod>55</mod>", "<mod>" + modelo + "</mod>")
                     .Replace("<nNF>1</nNF>", "<nNF>" + nNF + "</nNF>");
            xml = Regex.Replace(xml, "<cDV>\\d</cDV>", "<cDV>" + chave.Substring(43) + "</cDV>");
            string arquivo = Path.Combine(pasta, "nfe-" + nNF + ".xml");
            File.WriteAllText(arquivo, xml);
            return arquivo;
        }

        /// <summary>
        /// Authorises a fresh test NF-e (in pasta) through NFeEnviar, synchronous, tpAmb 2: gives back its
        /// key and the path of the nfeProc written; the NF-e file beside it ("nfe-*.xml") then holds the nfeProc too.
        /// </summary>
        internal static string NFeAutorizada(string pasta, out string chave)
        {
            string arquivo = NovaNFe(pasta, out chave), nfeProc = Path.Combine(pasta, chave + "-procNFe.xml");
            INFeDLL dll = new NFeDLL();
            dll.NFeEnviar("SP", arquivo, "4.00", out _, out _, out int cStat, out string msg, out _, out _, out _, "", "", "", "", nfeProc, Certificado);
            if (cStat != 100)
                throw new InvalidOperationException("NFeEnviar: " + cStat + " " + msg);
            return nfeProc;
        }

        /// <summary>The signed NF-e inside an nfeProc, as it was sent.</summary>
        internal static string NFeDoProc(string nfeProc) => Regex.Match(nfeProc, "<NFe .*</NFe>", RegexOptions.Singleline).Value;

        /// <summary>The access key's mod-11 check digit (weights 2..9 from the right).</summary>
        internal static string DigitoChave(string k43)
        {
            int soma = 0, peso = 2;
            for (int i = k43.Length - 1; i >= 0; i--)
            {
                soma += (k43[i] - '0') * peso;
                peso = peso == 9 ? 2 : peso + 1;
            }
            int resto = soma % 11;
            return resto < 2 ? "0" : (11 - resto).ToString();
        }
    }
}
